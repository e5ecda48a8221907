using IXVEVO.CommonTools.CSI;
using IXVEVO.InstallTools.CSI;

namespace IXVEVO.InstallManager.CSI
{
    class ClientMain
    {
        static void Main() {}

    }
}

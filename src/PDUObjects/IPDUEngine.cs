using System.Collections.Generic;
using IXVEVO.CommonTools.CSI;

namespace IXVEVO.PDUObjects.CSI
{
    /// <summary>
    /// A PDU engine: a plug-in that installs a set of PDUs (print drivers and software).
    /// </summary>
    public interface IPDUEngine
    {
        string PDUEngineName { get; set; }
        string PDUTypeID { get; set; }
        string DateCode { get; set; }
        List<PDU> PDUList { get; }
        List<string> InstalledPDUs { get; }
        int NumStepsPrepareToInstall { get; }
        int NumStepsInstall { get; }
        int NumStepsCleanup { get; }
        int NumStepsUninstall { get; }
        ReturnStatusType ActivatePDUsForThisEngine();
    }
}

using IXVEVO.CommonTools.CSI;
using Xunit;

namespace IXVEVO.InstallManager.CSI.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void FailureIsFail()
        {
            Assert.Equal(ReturnStatusType.Fail, ReturnStatusType.Failure);
        }
    }
}

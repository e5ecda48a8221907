using System;
using IXVEVO.CommonTools.CSI;
using Xunit;

namespace IXVEVO.InstallManager.CSI.Tests
{
    public class JobFlowTests
    {
        [Fact]
        public void InitializeSucceeds()
        {
            using (InstallSetup setup = new InstallSetup())
            {
                Assert.Equal(ReturnStatusType.Success, setup.Manager.Initialize());
            }
        }
    }
}

using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using IXVEVO.CommonTools.CSI;
using Xunit;

namespace IXVEVO.InstallManager.CSI.Tests
{
    /// <summary>
    /// The outside processes: the DIFx service marshaller and the WSD tools. One class, so that its tests (which set the
    /// stand-ins' environment variables) run one after the other.
    /// </summary>
    public class OutsideProcessTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets a fresh folder.
        /// </summary>
        private readonly string m_folder = Path.Combine(Path.GetTempPath(), "OutsideProcessTests_" + Guid.NewGuid().ToString("N"));

        public OutsideProcessTests()
        {
            Directory.CreateDirectory(m_folder);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("IXVEVO_DRIVER_STORE", null);
            Environment.SetEnvironmentVariable("IXVEVO_STUB_STATE", null);
            Directory.Delete(m_folder, true);
        }

        [Fact]
        public void MarshallerRunsTheDriverPackageOperationsOnTheDriverStore()
        {
            Environment.SetEnvironmentVariable("IXVEVO_DRIVER_STORE", Path.Combine(m_folder, "store"));
            string package = Directory.CreateDirectory(Path.Combine(m_folder, "package")).FullName;
            string inf = Path.Combine(package, "hpprinter.inf");
            File.WriteAllText(inf, "[Version]");
            File.WriteAllText(Path.Combine(package, "hpprinter.cat"), "catalog");
            DIFxServiceMarshaller service = new DIFxServiceMarshaller();

            // No path before the preinstall.
            Assert.Equal("", service.DIFxServiceDriverPackageGetPath(inf));
            Assert.Equal(0, service.DIFxServiceDriverPackagePreInstall(inf));
            string stored = service.DIFxServiceDriverPackageGetPath(inf);
            Assert.StartsWith(Path.Combine(m_folder, "store"), stored);
            // The catalog is stored next to the stored inf.
            Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(stored), "hpprinter.cat")));
            Assert.Equal(0, service.DIFxServiceDriverPackageUninstall(inf));
            Assert.Equal("", service.DIFxServiceDriverPackageGetPath(inf));
            // A second uninstall of the same package returns a nonzero result.
            Assert.NotEqual(0, service.DIFxServiceDriverPackageUninstall(inf));
            // A missing inf returns 2, not 0.
            Assert.Equal(2, service.DIFxServiceDriverPackagePreInstall(Path.Combine(package, "missing.inf")));
        }

        [Fact]
        public void ProcessManagerStartsTheMarshallerAndStopsIt()
        {
            ServiceMarshallerProcessManager manager = new ServiceMarshallerProcessManager(new Logger(m_folder));

            Assert.True(manager.StartService("Global\\jalrevioInstallerSMEvent"));
            Assert.True(manager.IsRunning());
            manager.ReportChannelOk();
            manager.ShutDownService();
            Stopwatch watch = Stopwatch.StartNew();
            // This waits for "ServiceStopped" but does not fail on its own; the IsRunning assert
            // below does.
            while (!Log().Contains("ServiceStopped") && watch.Elapsed < TimeSpan.FromSeconds(30))
            {
                Thread.Sleep(200);
            }

            Assert.False(manager.IsRunning());
            // The marshaller's own output reached the log: it had opened its service.
            Assert.Contains("DIFxService open at net.pipe://localhost/DIFxService", Log());
        }

        [Fact]
        public void InstallWSDTurnsOnDiscoveryAndCreatesTheWSDPort()
        {
            Environment.SetEnvironmentVariable("IXVEVO_STUB_STATE", m_folder);
            InstallWSD wsd = new InstallWSD(new Logger(m_folder));
            string portName = null;

            Assert.False(wsd.IsNetworkEnabled());
            Assert.True(wsd.EnableDiscovery());
            Assert.True(wsd.IsNetworkEnabled());
            Assert.True(wsd.InstallDeviceSharingOff("192.168.1.20", "00:11:22:33:44:55", "{guid}", ref portName));
            // The whole output after "WSD" is the port name: it must be the port the tool recorded, with nothing after it.
            Assert.Equal(File.ReadAllText(Path.Combine(m_folder, "WSDPorts.txt")).Split('\t')[0], portName);
            // An address that is not an IP fails, and no port is created for it.
            Assert.False(wsd.InstallDeviceSharingOff("not-an-ip", "00:11:22:33:44:55", "{guid}", ref portName));
        }

        /// <summary>
        /// The log so far, read while the logger may still be writing it.
        /// </summary>
        private string Log()
        {
            return InstallSetup.ReadLog(m_folder);
        }
    }
}

/*
 * Drives ConnectionManager against a device data XML written into a per-test temporary folder. It
 * covers network discovery, text checks of IPv4, IPv6, host name and hardware addresses, and
 * building an IP print path. The constructor writes the file, initializes the manager, sets one
 * model and starts it, asserting Success at each step. Dispose shuts the manager down before
 * deleting the folder. Discovery runs asynchronously: Discover subscribes to the completion event,
 * waits up to ten seconds, then reads the discovered devices.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using IXVEVO.CommonTools.CSI;
using IXVEVO.ConnectManager.CSI;
using IXVEVO.DeviceCommunication.CSI;
using IXVEVO.InstallConfig.CSI;
using Xunit;

namespace IXVEVO.InstallManager.CSI.Tests
{
    /// <summary>
    /// The rules InstallManager rests on through the connection manager: discovery, address checks, IP print path.
    /// </summary>
    public class ConnectionTests : IDisposable
    {
        /// <summary>
        /// The PC's radio is on and its active SSID is Home. NPI1 (wired) and NPI2 (wireless on
        /// Home) share the searched model. NPI3 shares the model too but is wireless with no SSID.
        /// NPI4 is another model. Automatic search is expected to find only NPI1 and NPI2.
        /// </summary>
        private const string Data =
            "<DeviceData><Pc ActiveSsid='Home' RadioOn='true' />" +
            "<Printer Model='HP DeskJet 1000 J110 series' IPv4='10.0.0.5' HostName='NPI1' Mac='00:11:22:33:44:01' Ethernet='true' />" +
            "<Printer Model='HP DeskJet 1000 J110 series' IPv4='10.0.0.6' HostName='NPI2' Mac='00:11:22:33:44:02' Wireless='true' Ssid='Home' />" +
            "<Printer Model='HP DeskJet 1000 J110 series' IPv4='10.0.0.8' HostName='NPI3' Mac='00:11:22:33:44:03' Wireless='true' />" +
            "<Printer Model='HP LaserJet P1102' IPv4='10.0.0.7' HostName='NPI4' Mac='00:11:22:33:44:04' Ethernet='true' />" +
            "<Network Ssid='Home' Encryption='WPA2' Key='k' /></DeviceData>";

        private readonly string m_folder = Path.Combine(Path.GetTempPath(), "ConnectionTests_" + Guid.NewGuid().ToString("N"));
        private readonly ConnectionManager m_cm;

        public ConnectionTests()
        {
            Directory.CreateDirectory(m_folder);
            File.WriteAllText(Path.Combine(m_folder, "DeviceData.xml"), Data);
            // The config here returns an empty connection list and null or false for everything
            // else.
            m_cm = new ConnectionManager(new NullLogger(), new Config(), Path.Combine(m_folder, "DeviceData.xml"));
            Assert.Equal(ReturnStatusType.Success, m_cm.Initialize());
            // Set after Initialize and before Startup; the model name is a part of the printers'
            // full model text, which is what the searches below use.
            m_cm.Models = new List<ModelInfoData> { new ModelInfoData { DeviceModelName = "DeskJet 1000 J110", UsbID = "03F0&7C11" } };
            Assert.Equal(ReturnStatusType.Success, m_cm.Startup(SdiSdkLoggingLevel.NoLogging));
        }

        public void Dispose()
        {
            // Shutdown runs before the folder is deleted, because the manager was given the data
            // file inside it.
            m_cm.Shutdown();
            Directory.Delete(m_folder, true);
        }

        [Fact]
        public void DiscoveryCompletesWithThePrintersOnTheNetworkThatMatchModelAndInput()
        {
            // Automatic search gives NPI1 and NPI2 in file order. A dashed hardware address still
            // matches NPI2's colon form. NPI4's address, another model, ends with Fail and nothing
            // found.
            Assert.Equal(new[] { "NPI1", "NPI2" }, Discover("DeskJet 1000 J110", string.Empty, DeviceDiscoveryType.Automatic, ReturnStatusType.Success));
            Assert.Equal(new[] { "NPI2" }, Discover("DeskJet 1000 J110", "00-11-22-33-44-02", DeviceDiscoveryType.HardwareAddress, ReturnStatusType.Success));
            Assert.Empty(Discover("DeskJet 1000 J110", "10.0.0.7", DeviceDiscoveryType.IPAddress, ReturnStatusType.Fail));
        }

        [Fact]
        public void AddressesAreValidatedByTheirText()
        {
            Assert.True(m_cm.IsValidIPAddress("192.168.0.255"));
            // Checks go by text alone: 256 exceeds an octet, three parts are too few, and letters
            // are rejected.
            Assert.False(m_cm.IsValidIPAddress("192.168.0.256") || m_cm.IsValidIPAddress("1.2.3") || m_cm.IsValidIPAddress("a.b.c.d"));
            Assert.True(m_cm.IsValidIPv6Address("fe80::21a:2bff:fe3c:4d5e") && m_cm.IsValidIPv6Address("::1"));
            // IPv6 accepts compressed forms like ::1 but rejects IPv4 text, a second :: and
            // non-hex digits.
            Assert.False(m_cm.IsValidIPv6Address("10.0.0.1") || m_cm.IsValidIPv6Address("fe80::1::2") || m_cm.IsValidIPv6Address("gggg::1"));
            Assert.True(m_cm.IsValidIPHostname("NPI3C4D5E") && m_cm.IsValidIPHostname("printer-1.home.local"));
            // Host names reject a leading hyphen, underscores, empty labels and a 64-character
            // label.
            Assert.False(m_cm.IsValidIPHostname("-printer") || m_cm.IsValidIPHostname("bad_host") || m_cm.IsValidIPHostname("a..b") || m_cm.IsValidIPHostname(new string('a', 64)));
            Assert.True(m_cm.IsValidMACAddress("00:1A:2B:3C:4D:5E") && m_cm.IsValidMACAddress("00-1a-2b-3c-4d-5e") && m_cm.IsValidMACAddress("001A2B3C4D5E"));
            // Hardware addresses may use colons, dashes or no separator in either case, but they
            // need six bytes, a single separator kind and hex digits.
            Assert.False(m_cm.IsValidMACAddress("00:1A:2B:3C:4D") || m_cm.IsValidMACAddress("00:1A-2B:3C:4D:5E") || m_cm.IsValidMACAddress("00:1A:2B:3C:4D:5G"));
        }

        [Fact]
        public void IPPrintPathIsBuiltOnlyForAPrinterOnTheNetwork()
        {
            // Given only the host name of a discovered printer, the port is named IP_ plus its
            // IPv4 address and points at that address.
            Assert.Equal(ReturnStatusType.Success, m_cm.BuildIPPrintPath(new Installer_NetworkPrinter { HostName = "NPI1" }));
            Assert.Equal("IP_10.0.0.5", m_cm.CurrentNetworkPrinterPort.PortName);
            Assert.Equal("10.0.0.5", m_cm.CurrentNetworkPrinterPort.HostNameOrIPAddress);
            // NPI3 fails even with its IP given, just as discovery leaves it out.
            Assert.Equal(ReturnStatusType.Fail, m_cm.BuildIPPrintPath(new Installer_NetworkPrinter { HostName = "NPI3", IPv4Address = "10.0.0.8" }));
        }

        private string[] Discover(string search, string input, DeviceDiscoveryType type, ReturnStatusType expected)
        {
            // Starts at NA, so a handler that never ran shows up as a status mismatch.
            ReturnStatusType status = ReturnStatusType.NA;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                // Casts the event args to CompletionEventData and releases the wait.
                EventHandler handler = (s, e) => { status = ((CompletionEventData)e).Status; done.Set(); };
                m_cm.NetworkDeviceDiscoveryComplete += handler;
                // The call returns InProgress at once; the final status arrives only through the
                // event.
                Assert.Equal(ReturnStatusType.InProgress, m_cm.StartDeviceDiscovery(search, input, type));
                // The ten-second limit fails the test instead of letting it hang.
                Assert.True(done.Wait(TimeSpan.FromSeconds(10)));
                // Unsubscribing keeps a later Discover call from also running this handler.
                m_cm.NetworkDeviceDiscoveryComplete -= handler;
            }
            Assert.Equal(expected, status);
            Assert.True(m_cm.IsDeviceDiscoveryDone);
            // Host names are read only after completion, in the order the manager returns them.
            return m_cm.GetDiscoveredDevices().Select(d => d.HostName).ToArray();
        }

        /// <summary>
        /// Drops every log call.
        /// </summary>
        private class NullLogger : ILogger
        {
            public void LogInfo(string message, LogCat category) { }
            public void LogWarning(string message, LogCat category) { }
            public void LogError(string message, LogCat category) { }
            public void LogError(Exception exception, LogCat category) { }
            public void InstallReportInfo(string message) { }
            public void InstallReportError(string message) { }
            public void PerfReportTrace(string message, bool isEntry) { }
        }

        private class Config : IInstallerConfig
        {
            public InstallationInfoData InstallationInfo { get { return null; } }
            public ProductInformationData ProductInfo { get { return null; } }
            public List<PDUEngineItem> PDUEngineItems { get { return null; } }
            public List<NavigationPageItem> NavPageItems { get { return null; } }
            public List<SystemCheckClassificationType> SystemConditionItems { get { return null; } }
            public SystemCheckConditions SystemCheckConditions { get { return null; } }
            /// <summary>
            /// A new empty list on each read; every other member gives null or false.
            /// </summary>
            public List<ConnectionItem> ConnectionItems { get { return new List<ConnectionItem>(); } }
            public string ValidationErrorMessage { get { return null; } }
            public bool IsScanInstance { get { return false; } }
            public void UpdateLocStrings() { }
        }
    }
}

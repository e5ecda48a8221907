/*
 * Drives an InstallManager's device operations and checks each result against the device data its
 * setup loads. Most tests share one manager that the Initialized fixture builds and initializes
 * once for the class, so any handler or environment change a test makes is undone before it ends.
 * The wireless and Connections tests build InstallSetups of their own, because they alter the data
 * or the options at startup. Asynchronous operations run through Await, which subscribes to the
 * completion event before it starts the operation, waits for the event and returns its status.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using IXVEVO.CommonTools.CSI;
using IXVEVO.DeviceCommunication.CSI;
using Xunit;

namespace IXVEVO.InstallManager.CSI.Tests
{
    /// <summary>
    /// The device operations through the InstallManager as ClientMain composes it, over the shipped DeviceData.xml:
    /// network discovery, network print path, WSOW, PnP and smart install on one initialized InstallManager;
    /// wireless setup and the Connections option on InstallManagers of their own.
    /// </summary>
    public class DeviceTests : IClassFixture<DeviceTests.Initialized>
    {
        /// <summary>
        /// One InstallManager initialized for the tests of the class.
        /// </summary>
        public class Initialized : IDisposable
        {
            /// <summary>The InstallManager's setup.</summary>
            public InstallSetup Setup { get; private set; }

            /// <summary>
            /// An Assert failure here throws from the fixture constructor, so every test of the
            /// class fails instead of running on an uninitialized manager.
            /// </summary>
            public Initialized()
            {
                Setup = new InstallSetup();
                Assert.Equal(ReturnStatusType.Success, Setup.Manager.Initialize());
            }

            public void Dispose()
            {
                // xUnit calls this once, after the last test of the class, so the setup outlives
                // every test that uses the shared manager.
                Setup.Dispose();
            }
        }

        private readonly Initialized m_fixture;
        /// <summary>
        /// The same manager serves every test of the class, so state such as selected ports, locale
        /// or subscribed handlers carries from one test to the next.
        /// </summary>
        private readonly InstallManager m_manager;

        public DeviceTests(Initialized fixture)
        {
            m_fixture = fixture;
            m_manager = fixture.Setup.Manager;
        }

        [Fact]
        public void DiscoveryFindsTheProductsPrintersOnTheNetworkAndTheirAddresses()
        {
            // The filter is a pipe-separated list of model names. It is passed unchanged to
            // discovery and to SearchForMatchingDevice, so both see the same two models.
            string models = m_manager.NetworkModelFilter;
            Assert.Equal("DeskJet 1000 J110|DeskJet 2000 J210", models);
            // Stopping right after the start ends the run early, so the completion event reports
            // Canceled rather than Success.
            Assert.Equal(ReturnStatusType.Canceled, Await(h => m_manager.NetworkDeviceDiscoveryComplete += h, h => m_manager.NetworkDeviceDiscoveryComplete -= h, () =>
            {
                m_manager.StartNetworkDeviceDiscovery(models, string.Empty, DeviceDiscoveryType.Automatic);
                Assert.Equal(ReturnStatusType.Success, m_manager.StopNetworkDeviceDiscovery());
            }));
            // The second run is left to finish: the start call returns InProgress at once, and the
            // completion event later carries Success.
            Assert.Equal(ReturnStatusType.Success, Await(h => m_manager.NetworkDeviceDiscoveryComplete += h, h => m_manager.NetworkDeviceDiscoveryComplete -= h,
                () => Assert.Equal(ReturnStatusType.InProgress, m_manager.StartNetworkDeviceDiscovery(models, string.Empty, DeviceDiscoveryType.Automatic))));

            // The LaserJet is not the product's, the last DeskJet 1000 is on no network.
            Assert.Equal(new[] { "NPI3C4D5E", "NPI3C4D60", "NPI3C4D61" }, m_manager.GetDiscoveredNetworkDevices().Select(d => d.HostName));
            // The hardware address is given with hyphens and in lower case, and the match still
            // finds the device at 192.168.1.21.
            Assert.Equal("192.168.1.21", m_manager.SearchForMatchingDevice(1, new Installer_NetworkPrinter { HardwareAddress = "00-1a-2b-3c-4d-60" }, models).IPv4Address);
            // A host name that is not among the discovered devices gives null rather than an
            // error.
            Assert.Null(m_manager.SearchForMatchingDevice(1, new Installer_NetworkPrinter { HostName = "NPI5E6F70" }, models));
            Installer_NetworkPrinter printer = new Installer_NetworkPrinter { HostName = "NPI3C4D5E" };
            // The addresses are written into the printer object that is passed in, as one
            // semicolon-separated string.
            Assert.Equal(ReturnStatusType.Success, m_manager.GetIPv6Addresses(printer));
            Assert.Equal("fe80::21a:2bff:fe3c:4d5e;2001:db8::20", printer.IPv6Addresses);
            // The global IPv6 address maps back to the IPv4 address of the same printer.
            Assert.Equal("192.168.1.20", m_manager.GetIPV4FromIPv6("2001:db8::20"));
            // Each validator accepts its own form, with the MAC address written in colon form and
            // upper case.
            Assert.True(m_manager.IsValidIPAddress("192.168.1.20") && m_manager.IsValidIPv6Address("2001:db8::20")
                        && m_manager.IsValidIPHostname("NPI3C4D5E") && m_manager.IsValidMACAddress("00:1A:2B:3C:4D:5E"));
            // Each validator rejects the other address family, a host name with an underscore and
            // a MAC address of only three octets.
            Assert.False(m_manager.IsValidIPAddress("2001:db8::20") || m_manager.IsValidIPv6Address("192.168.1.20")
                         || m_manager.IsValidIPHostname("NPI_3C4D5E") || m_manager.IsValidMACAddress("00:1A:2B"));
        }

        [Fact]
        public void NetworkPrintPathAsksForDeviceSharingAndSetsThePrintersPort()
        {
            // The state folder lies inside the setup's folder. The test looks in it for the
            // NetworkDiscovery.txt file that shows discovery was turned on.
            string state = Directory.CreateDirectory(Path.Combine(m_fixture.Setup.Folder, "state")).FullName;
            // The environment variable is process-wide and other tests set it too, so its old
            // value is kept for the finally block.
            string previousState = Environment.GetEnvironmentVariable("IXVEVO_STUB_STATE");
            bool asked = false;
            // The handler answers the device-sharing question with yes by setting EnableDiscovery
            // to 1, and records that the question was asked.
            EventHandler answer = (s, e) => { asked = true; m_manager.EnableDiscovery = 1; };
            m_manager.GetEnableDiscoveryPermission += answer;
            Environment.SetEnvironmentVariable("IXVEVO_STUB_STATE", state);
            try
            {
                // Known by its IPv6 address only: the port is made on its IPv4 address.
                Assert.Equal(ReturnStatusType.Success, m_manager.BuildNetworkPrintPath(
                    new Installer_NetworkPrinter { IPv6Addresses = "2001:db8::20", HardwareAddress = "00:1A:2B:3C:4D:5E" }));
                // CurrentNetworkPrinterPort holds the port made by the last successful
                // BuildNetworkPrintPath.
                Installer_NetworkPrinterPort port = m_manager.CurrentNetworkPrinterPort;
                Assert.Equal("192.168.1.20", port.HostNameOrIPAddress);
                Assert.NotEmpty(port.PortName);
                // The yes to the device-sharing question turned the discovery on.
                Assert.Equal(asked, File.Exists(Path.Combine(state, "NetworkDiscovery.txt")));

                // A host name no device answers to makes the call fail. Assert.Same then shows
                // that the earlier port object stays current and is neither replaced nor cleared.
                Assert.Equal(ReturnStatusType.Fail, m_manager.BuildNetworkPrintPath(new Installer_NetworkPrinter { HostName = "NPI3C4D62" }));
                Assert.Same(port, m_manager.CurrentNetworkPrinterPort);
            }
            finally
            {
                Environment.SetEnvironmentVariable("IXVEVO_STUB_STATE", previousState);
                // The handler is removed so that later tests on the shared manager are not asked
                // the question.
                m_manager.GetEnableDiscoveryPermission -= answer;
            }
        }

        [Fact]
        public void WsowSetsUpTheWirelessPrinterOverItsAccessPoint()
        {
            // WsowApFound is read after the prerequisite check and holds the printer's setup
            // access point.
            Assert.True(m_manager.WsowPrerequisitesMet());
            Assert.Equal("HP-Setup-5E-DeskJet 1000", m_manager.WsowApFound.Ssid);
            // The PC counts as reconnected only after the WSOW run completes and listening stops.
            Assert.False(m_manager.IsPcReconnectedToNetwork());
            // ListenForWsowEvents returns Success at once, and WsowComplete follows later with the
            // run's status.
            Assert.Equal(ReturnStatusType.Success, Await(h => m_manager.WsowComplete += h, h => m_manager.WsowComplete -= h,
                () => Assert.Equal(ReturnStatusType.Success, m_manager.ListenForWsowEvents())));
            Assert.Equal(ReturnStatusType.Success, m_manager.StopListeningForWsowEvents());
            Assert.True(m_manager.IsPcReconnectedToNetwork());
            // The host name is the one discovery reports for 192.168.1.20.
            Assert.Equal("NPI3C4D5E", m_manager.WsowDeviceNetworkAttributes.HostName);
        }

        [Fact]
        public void PnPConnectsTheUsbPrinterOnceUnsuppressedAndSmartInstallDeviceIsSwitched()
        {
            // Handlers may run on another thread, so the events are queued in a BlockingCollection
            // and taken with timeouts in the order they were raised.
            BlockingCollection<string> events = new BlockingCollection<string>();
            EventHandler started = (s, e) => events.Add("start " + ((CompletionEventData)e).Status);
            EventHandler completed = (s, e) => events.Add("complete " + ((CompletionEventData)e).Status);
            m_manager.PnPConnectStart += started;
            m_manager.PnPConnectComplete += completed;
            string received;

            Assert.True(m_manager.IsSupportedDeviceConnectedOnUSB());
            // Before PnP has connected the printer there is no port to relock, so ReLockPort
            // fails.
            Assert.Equal(ReturnStatusType.Fail, m_manager.ReLockPort());
            // Suppression is set before listening starts, so the printer's arrival raises no event
            // yet.
            Assert.Equal(ReturnStatusType.Success, m_manager.SuppressPnPEvents());
            Assert.Equal(ReturnStatusType.Success, m_manager.ListenForPnPEvents());
            // With suppression on, nothing arrives within 500 ms; the test's cancellation token
            // ends the wait early if the run is aborted.
            Assert.False(events.TryTake(out received, 500, TestContext.Current.CancellationToken));
            // Unsuppressing releases the held connect: first a start with InProgress, then a
            // completion with Success, each taken within 10 s.
            Assert.Equal(ReturnStatusType.Success, m_manager.UnSuppressPnPEvents());
            Assert.Equal(new[] { "start InProgress", "complete Success" }, new[] { Take(events), Take(events) });
            Assert.Equal(ReturnStatusType.Success, m_manager.StopListeningForPnPEvents());
            // The handlers are removed so that later tests on the shared manager do not add to
            // this queue.
            m_manager.PnPConnectStart -= started;
            m_manager.PnPConnectComplete -= completed;
            Assert.True(m_manager.IsPnPComplete);

            // The connected printer's port is locked and its end point removed.
            Assert.Equal(ReturnStatusType.Success, m_manager.ReLockPort());
            Assert.Equal(ReturnStatusType.Success, m_manager.RemoveAllUSBEndPoints());
            // NoOp means there were no smart install print end points left to remove.
            Assert.Equal(ReturnStatusType.NoOp, m_manager.RemovePrintEndPointsForSmartInstall());

            // After DisconnectSmartInstallDevice the check with false reports no device.
            // SwitchConnectedSmartInstallDevice returns true, and the check with true still
            // reports none.
            Assert.True(m_manager.IsSmartInstallDeviceConnected(false));
            m_manager.DisconnectSmartInstallDevice();
            Assert.False(m_manager.IsSmartInstallDeviceConnected(false));
            Assert.True(m_manager.SwitchConnectedSmartInstallDevice());
            Assert.False(m_manager.IsSmartInstallDeviceConnected(true));
        }

        [Fact]
        public void WirelessSetupOfTheUsbPrinterFromThePcsNetwork()
        {
            // A uniquely named temporary copy of DeviceData.xml with every radio turned off lets
            // this test's own manager start with the radio off.
            string data = Path.Combine(Path.GetTempPath(), "DeviceTests_" + Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(data, File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DeviceData.xml"))
                .Replace("RadioOn=\"true\"", "RadioOn=\"false\""));
            try
            {
                // The /DeviceData option points only this setup's manager at the copy. The using
                // block disposes it before the finally block deletes the file.
                using (InstallSetup setup = new InstallSetup(null, "/DeviceData=" + data))
                {
                    InstallManager manager = setup.Manager;
                    Assert.Equal(ReturnStatusType.Success, manager.Initialize());
                    // With the radio off no Wi-Fi network is current. After TurnOnRadio the same
                    // call finds HomeNet.
                    manager.SetCurrentWiFiNetwork();
                    Assert.Null(manager.CurrentWiFiNetwork);
                    Assert.Equal(ReturnStatusType.Success, manager.TurnOnRadio());
                    manager.SetCurrentWiFiNetwork();
                    Assert.Equal("HomeNet", manager.CurrentWiFiNetwork.AccessPointSSID);
                    // No profile is returned until credential gathering is allowed; after that the
                    // profile carries the network's passphrase.
                    Assert.Null(manager.GetActiveWifiProfile());
                    manager.AllowWirelessCredentialGathering = true;
                    WiFiNetworkArchitecture profile = manager.GetActiveWifiProfile();
                    Assert.Equal("home-secret", profile.Passphrase);

                    // The printer on USB sees the networks in the air and joins the PC's with its passphrase.
                    Assert.Equal(new[] { "HomeNet", "Neighbour", "CoffeeShop" }, manager.GetDiscoveredWifiNetworks().Select(n => n.AccessPointSSID));
                    // Assert.Single also checks that exactly one network carries that SSID.
                    Assert.Equal("WPA2", Assert.Single(manager.GetWifiNetworksWithSSID("Neighbour")).AccessPointEncryptionType);
                    // A wrong passphrase makes the association fail and leaves the device
                    // unassociated.
                    Assert.Equal(ReturnStatusType.Fail, manager.AssociateWithANetwork(new WiFiNetworkArchitecture { AccessPointSSID = "HomeNet", Passphrase = "guess" }));
                    Assert.False(manager.IsDeviceAssociatedWithWifiNetwork);
                    Assert.Equal(ReturnStatusType.Success, manager.AssociateWithANetwork(profile));
                    Assert.True(manager.IsDeviceAssociatedWithWifiNetwork);
                    Assert.Equal("NPI3C4D62", manager.GetDeviceNetworkAttributes().HostName);
                    // The VSA codes are the model numbers that end the two entries of the network
                    // model filter.
                    Assert.Equal(new[] { "J110", "J210" }, manager.GetVSACodes().Select(c => c.Code));

                    // Profiles HomeNet, Office, Office, CoffeeShop: the given network goes, and so do both of a duplicate pair.
                    manager.SetupPCWifiProfileList(profile);
                    Assert.Equal(new[] { "CoffeeShop" }, manager.CachedPcWifiProfileList.Select(p => p.AccessPointSSID));
                }
            }
            finally
            {
                File.Delete(data);
            }
        }

        [Fact]
        public void ConnectionsOptionNarrowsTheConfigsConnections()
        {
            // The options are cumulative in this order: option i keeps the first i+1 connection
            // types. For example, "N" gives USB and WiredNetwork, and "W" gives all three.
            DeviceConnectionType[] configured = { DeviceConnectionType.USB, DeviceConnectionType.WiredNetwork, DeviceConnectionType.Wireless };
            string[] options = { "U", "N", "W" };
            for (int i = 0; i < options.Length; i++)
            {
                using (InstallSetup setup = new InstallSetup(null, "/Connections=" + options[i]))
                {
                    Assert.Equal(ReturnStatusType.Success, setup.Manager.Initialize());
                    Assert.Equal(configured.Take(i + 1), setup.Manager.ConnectionsSupported);
                    // Only "U" leaves USB as the sole connection.
                    Assert.Equal(i == 0, setup.Manager.HasOnlyUSBConnection);
                }
            }
        }

        /// <summary>
        /// Runs start and returns the status of the completion event it raises (waited for at most 20 s).
        /// </summary>
        private static ReturnStatusType Await(Action<EventHandler> subscribe, Action<EventHandler> unsubscribe, Action start)
        {
            // NA remains only if the event never fires, and in that case the Assert below fails
            // before it is returned.
            ReturnStatusType status = ReturnStatusType.NA;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                // The handler writes the status before it sets the event, so the waiting thread
                // reads the final value.
                EventHandler handler = (s, e) => { status = ((CompletionEventData)e).Status; done.Set(); };
                // Subscribing before start ensures that an event raised during start itself is not
                // missed.
                subscribe(handler);
                start();
                bool completed = done.Wait(TimeSpan.FromSeconds(20));
                // The handler is removed before the assert, so that even on a timeout it does not
                // stay attached to the shared manager.
                unsubscribe(handler);
                Assert.True(completed, "no completion event");
            }
            return status;
        }

        private static string Take(BlockingCollection<string> events)
        {
            string received;
            // Each event gets up to 10 seconds, and the test's cancellation token cuts the wait
            // short if the run is aborted.
            Assert.True(events.TryTake(out received, 10000, TestContext.Current.CancellationToken), "no PnP event");
            return received;
        }
    }
}

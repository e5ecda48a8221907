// Stand-in for the product's connection manager, which talks to the printers on the network and on USB
// (through the network SDK and Plug and Play) and to the PC's Wi-Fi radio and profiles. Those are devices
// these machines lack, so it answers from one small device data file (DeviceData.xml) standing for the
// network, the USB ports and the air, and from the calls made on it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using IXVEVO.CommonTools.CSI;
using IXVEVO.DeviceCommunication.CSI;
using IXVEVO.InstallConfig.CSI;

namespace IXVEVO.ConnectManager.CSI
{
    /// <summary>
    /// Finds printers on the network and on USB, builds their print paths and sets up their Wi-Fi,
    /// over the device data file.
    /// </summary>
    public class ConnectionManager : IConnectionManager
    {
        /// <summary>A printer of the data file: its network attributes and its connections.</summary>
        private class DataPrinter
        {
            public Installer_NetworkPrinter Net = new Installer_NetworkPrinter();
            public bool Wireless;
            public bool Ethernet;
            public bool DirectPrint;
            public string Ssid;
            public string WsowAp;

            public bool IsOnNetwork
            {
                get { return Ethernet || Ssid.Length > 0; }
            }
        }

        /// <summary>A device on a USB port of the data file.</summary>
        internal class UsbDevice
        {
            public string VidPid;
            public string Port;
            public string Mac;
            public bool SmartInstall;
        }

        private const int m_answerMs = 100;
        private readonly object m_lock = new object();
        private readonly ILogger m_logger;
        private readonly IInstallerConfig m_installerConfig;
        private readonly string m_deviceDataPath;
        private bool m_isLoaded;
        private bool m_isStarted;
        private List<DataPrinter> m_printers = new List<DataPrinter>();
        private List<UsbDevice> m_usbDevices = new List<UsbDevice>();
        private List<WiFiNetworkArchitecture> m_air = new List<WiFiNetworkArchitecture>();
        private List<WiFiNetworkArchitecture> m_profiles = new List<WiFiNetworkArchitecture>();
        private List<string> m_vsaCodes = new List<string>();
        private List<ModelInfoData> m_models = new List<ModelInfoData>();
        private List<DeviceConnectionType> m_connectionsSupported = new List<DeviceConnectionType>();
        private List<Installer_NetworkPrinter> m_discovered = new List<Installer_NetworkPrinter>();
        private readonly List<string> m_endPoints = new List<string>();
        private string m_pcSsid = string.Empty;
        private bool m_radioOn;
        private bool m_fireWall;
        private bool m_ipv4;
        private bool m_ipv6;
        private volatile bool m_discoveryRunning;
        private volatile bool m_stopDiscovery;
        private volatile int m_discoveryPercent;
        private volatile bool m_pnpListening;
        private volatile bool m_pnpSuppressed;
        private volatile int m_pnpPercent;
        private volatile bool m_wsowListening;
        private bool m_portLocked;
        private DataPrinter m_wsowDevice;

        /// <summary>
        /// A connection manager over the device data file at deviceDataPath; the supported connections
        /// come from the installer config.
        /// </summary>
        public ConnectionManager(ILogger logger, IInstallerConfig installerConfig, string deviceDataPath)
        {
            m_logger = logger;
            m_installerConfig = installerConfig;
            m_deviceDataPath = deviceDataPath;
        }

        /// <summary>The connections the product supports (from the config's ConnectionItems).</summary>
        public List<DeviceConnectionType> ConnectionsSupported
        {
            get { return m_connectionsSupported; }
        }

        /// <summary>The connection the user selected.</summary>
        public DeviceConnectionType CurrentConnection { get; set; }

        /// <summary>The network port the printer is installed on.</summary>
        public Installer_NetworkPrinterPort CurrentNetworkPrinterPort { get; set; }

        /// <summary>The USB port the printer is connected to.</summary>
        public string CurrentPrinterUSBPortName { get; set; }

        /// <summary>The product's models: their names filter the discovery, their USB ids the USB devices.</summary>
        public List<ModelInfoData> Models
        {
            set { m_models = value ?? new List<ModelInfoData>(); }
        }

        /// <summary>True when the PC's firewall is on.</summary>
        public bool IsFireWallEnabled
        {
            get { return m_fireWall; }
        }

        /// <summary>True when the PC has IPv4.</summary>
        public bool IsIPv4Available
        {
            get { return m_ipv4; }
        }

        /// <summary>True when the PC has IPv6.</summary>
        public bool IsIPv6Available
        {
            get { return m_ipv6; }
        }

        /// <summary>True when no device discovery is running.</summary>
        public bool IsDeviceDiscoveryDone
        {
            get { return !m_discoveryRunning; }
        }

        /// <summary>True when the device has a wireless radio.</summary>
        public bool DoesDeviceHaveWireless
        {
            get { return Locked(() => Device() != null && Device().Wireless); }
        }

        /// <summary>True when the device's Ethernet cable is connected.</summary>
        public bool IsEthernetCableConnected
        {
            get { return Locked(() => Device() != null && Device().Ethernet); }
        }

        /// <summary>True when the device is associated with a Wi-Fi network.</summary>
        public bool IsDeviceAssociatedWithWifiNetwork
        {
            get { return Locked(() => Device() != null && Device().Ssid.Length > 0); }
        }

        /// <summary>The progress of the USB device's Plug and Play connection.</summary>
        public int PnPPercentComplete
        {
            get { return m_pnpPercent; }
        }

        /// <summary>The progress of the device discovery.</summary>
        public int DeviceDiscoveryPercentComplete
        {
            get { return m_discoveryPercent; }
        }

        /// <summary>The SSID of the network the WSOW device is associated with.</summary>
        public string WsowApFoundSsid
        {
            get { return Locked(() => m_wsowDevice == null ? string.Empty : m_wsowDevice.Ssid); }
        }

        /// <summary>The setup access point the WSOW device opened (null until WsowPrerequisitesMet finds one).</summary>
        public WsowApInfo WsowApFound { get; private set; }

        /// <summary>The PC's Wi-Fi profile that WSOW gives the device.</summary>
        public WiFiNetworkArchitecture WsowPreqPcWifiNetwork { get; private set; }

        /// <summary>The device's network attributes after WSOW.</summary>
        public Installer_NetworkPrinter WsowDeviceNetworkAttributes { get; private set; }

        /// <summary>Raised per printer checked by the discovery and per WSOW step (StatusEventData).</summary>
        public event EventHandler StatusEvent;

        /// <summary>Raised when a supported USB device starts connecting (CompletionEventData).</summary>
        public event EventHandler PnPConnectStart;

        /// <summary>Raised when a supported USB device is connected (CompletionEventData).</summary>
        public event EventHandler PnPConnectComplete;

        /// <summary>Raised when the supported USB device goes away (CompletionEventData).</summary>
        public event EventHandler PnPDisconnect;

        /// <summary>Raised when the wireless setup over Wi-Fi ends (CompletionEventData).</summary>
        public event EventHandler WsowComplete;

        /// <summary>Raised when the device discovery ends (CompletionEventData).</summary>
        public event EventHandler NetworkDeviceDiscoveryComplete;

        /// <summary>
        /// Reads the device data file (once) and takes the supported connections from the config.
        /// Fail when the file cannot be read.
        /// </summary>
        public ReturnStatusType Initialize()
        {
            List<ConnectionItem> items = m_installerConfig.ConnectionItems ?? new List<ConnectionItem>();
            m_connectionsSupported = items.Select(i => i.ConnectionType).ToList();
            if (!m_isLoaded)
            {
                try
                {
                    Load(XDocument.Load(m_deviceDataPath).Root);
                    m_isLoaded = true;
                }
                catch (Exception ex)
                {
                    m_logger.LogError("Cannot read the device data " + m_deviceDataPath + ": " + ex.Message, LogCat.Device);
                    return ReturnStatusType.Fail;
                }
            }
            return ReturnStatusType.Success;
        }

        /// <summary>
        /// Starts the network side (needed by the discovery). Fail before Initialize.
        /// </summary>
        public ReturnStatusType Startup(SdiSdkLoggingLevel loggingLevel)
        {
            m_logger.LogInfo("Startup, network logging " + loggingLevel, LogCat.Network);
            m_isStarted = m_isLoaded;
            return m_isStarted ? ReturnStatusType.Success : ReturnStatusType.Fail;
        }

        /// <summary>
        /// Stops what runs and the network side.
        /// </summary>
        public void Shutdown()
        {
            Cancel();
            m_isStarted = false;
        }

        /// <summary>
        /// Stops the discovery and the listening for PnP and WSOW events.
        /// </summary>
        public void Cancel()
        {
            StopDeviceDiscovery();
            m_pnpListening = false;
            m_wsowListening = false;
        }

        /// <summary>
        /// Removes the USB end points and the network port this connection manager made.
        /// </summary>
        public ReturnStatusType Uninstall()
        {
            lock (m_lock)
            {
                m_endPoints.Clear();
            }
            CurrentNetworkPrinterPort = null;
            return ReturnStatusType.Success;
        }

        /// <summary>
        /// Holds back the PnP events until UnsuppressPnP.
        /// </summary>
        public ReturnStatusType SuppressPnP()
        {
            m_pnpSuppressed = true;
            return ReturnStatusType.Success;
        }

        /// <summary>
        /// Lets the PnP events through again.
        /// </summary>
        public ReturnStatusType UnsuppressPnP()
        {
            m_pnpSuppressed = false;
            return ReturnStatusType.Success;
        }

        /// <summary>
        /// Watches the USB ports (the data file, re-read) on a background thread: a supported device in printer
        /// mode fires PnPConnectStart then PnPConnectComplete and becomes CurrentPrinterUSBPortName; its going
        /// away fires PnPDisconnect.
        /// </summary>
        public ReturnStatusType ListenForPnPEvents()
        {
            if (!m_isLoaded)
            {
                return ReturnStatusType.Fail;
            }
            if (!m_pnpListening)
            {
                m_pnpListening = true;
                new Thread(ListenPnP) { IsBackground = true }.Start();
            }
            return ReturnStatusType.Success;
        }

        /// <summary>
        /// Stops watching the USB ports.
        /// </summary>
        public ReturnStatusType StopListeningForPnPEvents()
        {
            m_pnpListening = false;
            return ReturnStatusType.Success;
        }

        /// <summary>
        /// Runs the wireless setup over Wi-Fi on a background thread (after WsowPrerequisitesMet) and fires
        /// WsowComplete with its status. Fail when the prerequisites were not met.
        /// </summary>
        public ReturnStatusType ListenForWsowEvents()
        {
            if (WsowPreqPcWifiNetwork == null)
            {
                return ReturnStatusType.Fail;
            }
            m_wsowListening = true;
            new Thread(() =>
            {
                bool done = DoWirelessSetupOfWireless();
                if (m_wsowListening)
                {
                    Fire(WsowComplete, new CompletionEventData(StatusEventType.Global, done ? ReturnStatusType.Success : ReturnStatusType.Fail));
                }
            }) { IsBackground = true }.Start();
            return ReturnStatusType.Success;
        }

        /// <summary>
        /// Stops listening: WsowComplete no longer fires.
        /// </summary>
        public ReturnStatusType StopListeningForWsowEvents()
        {
            m_wsowListening = false;
            return ReturnStatusType.Success;
        }

        /// <summary>
        /// Searches the network on its own thread for the printers of the models in searchString ('|' separated;
        /// empty: Models) that inputString names (IP, host name or MAC, as discoveryType says; empty: all).
        /// Returns InProgress; NetworkDeviceDiscoveryComplete ends it with Success (found), Fail (none) or Canceled.
        /// </summary>
        public ReturnStatusType StartDeviceDiscovery(string searchString, string inputString, DeviceDiscoveryType discoveryType)
        {
            if (!m_isStarted || m_discoveryRunning)
            {
                return ReturnStatusType.Fail;
            }
            m_discoveryRunning = true;
            m_stopDiscovery = false;
            m_discoveryPercent = 0;
            new Thread(() => Discover(searchString, inputString, discoveryType)) { IsBackground = true }.Start();
            return ReturnStatusType.InProgress;
        }

        /// <summary>
        /// Stops a running discovery (it completes with Canceled). NoOp when none runs.
        /// </summary>
        public ReturnStatusType StopDeviceDiscovery()
        {
            if (!m_discoveryRunning)
            {
                return ReturnStatusType.NoOp;
            }
            m_stopDiscovery = true;
            return ReturnStatusType.Success;
        }

        /// <summary>
        /// The printers the last discovery found.
        /// </summary>
        public List<Installer_NetworkPrinter> GetDiscoveredDevices()
        {
            return Locked(() => new List<Installer_NetworkPrinter>(m_discovered));
        }

        /// <summary>
        /// Fills the device's IPv6Addresses from the network. Fail when it is not on the network.
        /// </summary>
        public ReturnStatusType GetIPv6Addresses(Installer_NetworkPrinter networkDevice)
        {
            DataPrinter printer = Locked(() => Find(networkDevice, true));
            if (printer == null)
            {
                return ReturnStatusType.Fail;
            }
            networkDevice.IPv6Addresses = printer.Net.IPv6Addresses;
            return ReturnStatusType.Success;
        }

        /// <summary>
        /// True for a dotted quad IPv4 address (four numbers 0-255).
        /// </summary>
        public bool IsValidIPAddress(string ipAddress)
        {
            string[] parts = (ipAddress ?? string.Empty).Split('.');
            int value;
            return parts.Length == 4 && parts.All(p => Regex.IsMatch(p, "^[0-9]{1,3}$") && int.TryParse(p, out value) && value <= 255);
        }

        /// <summary>
        /// True for an IPv6 address.
        /// </summary>
        public bool IsValidIPv6Address(string ipv6Address)
        {
            IPAddress address;
            return IPAddress.TryParse(ipv6Address ?? string.Empty, out address) && address.AddressFamily == AddressFamily.InterNetworkV6;
        }

        /// <summary>
        /// True for an RFC 1123 host name: labels of 1-63 letters, digits and inner hyphens, 253 characters
        /// at most, the last label not all digits.
        /// </summary>
        public bool IsValidIPHostname(string hostname)
        {
            string name = (hostname ?? string.Empty).TrimEnd('.');
            string label = "[A-Za-z0-9]([A-Za-z0-9-]{0,61}[A-Za-z0-9])?";
            return name.Length <= 253 && Regex.IsMatch(name, "^" + label + "(\\." + label + ")*$")
                && !Regex.IsMatch(name, "(^|\\.)[0-9]+$");
        }

        /// <summary>
        /// True for a MAC address: 12 hex digits, in pairs separated by all ':' or all '-', or none.
        /// </summary>
        public bool IsValidMACAddress(string macAddress)
        {
            return Regex.IsMatch(macAddress ?? string.Empty, "^[0-9A-Fa-f]{2}([:-]?)[0-9A-Fa-f]{2}(\\1[0-9A-Fa-f]{2}){4}$");
        }

        /// <summary>
        /// The IPv4 address of the printer that has one of the given IPv6 addresses (';' separated); empty if none.
        /// </summary>
        public string GetIPV4FromIPv6(string ipv6Address)
        {
            List<string> wanted = SplitList(ipv6Address);
            DataPrinter printer = Locked(() => m_printers.Find(p => p.IsOnNetwork && SplitList(p.Net.IPv6Addresses).Intersect(wanted).Any()));
            return printer == null ? string.Empty : printer.Net.IPv4Address;
        }

        /// <summary>
        /// Makes the standard TCP/IP port (IP_address) for a printer on the network and sets
        /// CurrentNetworkPrinterPort. Fail for a printer not on the network.
        /// </summary>
        public ReturnStatusType BuildIPPrintPath(Installer_NetworkPrinter networkDevice)
        {
            DataPrinter printer = Locked(() => Find(networkDevice, true));
            if (printer == null)
            {
                m_logger.LogError("Printer not on the network: " + networkDevice.HostName + " " + networkDevice.IPv4Address, LogCat.Network);
                return ReturnStatusType.Fail;
            }
            string address = printer.Net.IPv4Address.Length > 0 ? printer.Net.IPv4Address : SplitList(printer.Net.IPv6Addresses).FirstOrDefault();
            CurrentNetworkPrinterPort = new Installer_NetworkPrinterPort { PortName = "IP_" + address, HostNameOrIPAddress = address };
            return ReturnStatusType.Success;
        }

        /// <summary>
        /// True when the printer is in direct-print mode.
        /// </summary>
        public bool IsDeviceInDirectPrintMode(Installer_NetworkPrinter networkDevice)
        {
            return Locked(() => { DataPrinter p = Find(networkDevice, false); return p != null && p.DirectPrint; });
        }

        /// <summary>
        /// The printer as the network knows it, with its domain name; the given device when it is unknown.
        /// </summary>
        public Installer_NetworkPrinter RetrieveDomainNameFromDiscoveredDevice(Installer_NetworkPrinter networkDevice)
        {
            DataPrinter printer = Locked(() => Find(networkDevice, false));
            return printer == null ? networkDevice : Copy(printer);
        }

        /// <summary>
        /// Searches the network up to numberOfRetries times for the printer with the device's MAC, host name
        /// or IP address, of the models in searchString (empty: any); null when not found.
        /// </summary>
        public Installer_NetworkPrinter SearchForMatchingDevice(int numberOfRetries, Installer_NetworkPrinter networkDevice, string searchString)
        {
            for (int attempt = 0; attempt < Math.Max(1, numberOfRetries); attempt++)
            {
                DataPrinter printer = Locked(() => Find(networkDevice, true));
                if (printer != null && IsModel(printer, searchString, false))
                {
                    return Copy(printer);
                }
                Thread.Sleep(m_answerMs);
            }
            return null;
        }

        /// <summary>
        /// The network attributes of the device (the printer on USB, else the WSOW device); null without one.
        /// </summary>
        public Installer_NetworkPrinter GetDeviceNetworkAttributes()
        {
            return Locked(() => Device() == null ? null : Copy(Device()));
        }

        /// <summary>
        /// Releases the exclusive lock on the USB port.
        /// </summary>
        public void ReleaseExclusiveLock()
        {
            m_portLocked = false;
        }

        /// <summary>
        /// Locks the USB port again: Fail without a device on CurrentPrinterUSBPortName, NoOp when locked.
        /// </summary>
        public ReturnStatusType ReLockPort()
        {
            if (m_portLocked)
            {
                return ReturnStatusType.NoOp;
            }
            m_portLocked = Locked(() => m_usbDevices.Any(u => u.Port == CurrentPrinterUSBPortName));
            return m_portLocked ? ReturnStatusType.Success : ReturnStatusType.Fail;
        }

        /// <summary>
        /// Removes every USB end point (NoOp when there is none).
        /// </summary>
        public ReturnStatusType RemoveAllUSBEndPoints()
        {
            return RemoveEndPoints(port => true);
        }

        /// <summary>
        /// Removes the print end points of the product's models on USB (NoOp when there is none).
        /// </summary>
        public ReturnStatusType RemovePrintEndPointsForSmartInstall()
        {
            return RemoveEndPoints(port => m_usbDevices.Any(u => u.Port == port && IsSupported(u.VidPid)));
        }

        /// <summary>
        /// Removes the end point on CurrentPrinterUSBPortName (NoOp when there is none).
        /// </summary>
        public ReturnStatusType RemoveUSBSOWIOStack()
        {
            return RemoveEndPoints(port => port == CurrentPrinterUSBPortName);
        }

        /// <summary>
        /// True when a device of the product's models is on USB in printer mode.
        /// </summary>
        public bool IsSupportedDeviceConnectedOnUSB()
        {
            return Locked(() => SupportedUsbDevice() != null);
        }

        /// <summary>
        /// True when a wireless printer of the product's models opens a setup access point.
        /// </summary>
        public bool IsWsowSupported()
        {
            return Locked(() => WsowPrinter() != null);
        }

        /// <summary>
        /// The wireless setup over Wi-Fi: the WSOW device joins the PC's network (WsowPreqPcWifiNetwork), the PC
        /// goes back to that network and WsowDeviceNetworkAttributes is set. False when the device cannot join.
        /// </summary>
        public bool DoWirelessSetupOfWireless()
        {
            bool joined;
            lock (m_lock)
            {
                if (m_wsowDevice == null || WsowPreqPcWifiNetwork == null)
                {
                    return false;
                }
                joined = Join(m_wsowDevice, WsowPreqPcWifiNetwork);
                m_pcSsid = WsowPreqPcWifiNetwork.AccessPointSSID;
                WsowDeviceNetworkAttributes = Copy(m_wsowDevice);
            }
            Fire(StatusEvent, new StatusEventData(StatusEventType.Global, "WSOW " + m_pcSsid, joined ? ReturnStatusType.Success : ReturnStatusType.Fail,
                                                  false, string.Empty, string.Empty, 1, 100, 100));
            return joined;
        }

        /// <summary>
        /// True when the PC is back on the network it was on before WSOW.
        /// </summary>
        public bool IsPcReconnectedToNetwork()
        {
            return Locked(() => WsowPreqPcWifiNetwork != null && m_pcSsid == WsowPreqPcWifiNetwork.AccessPointSSID);
        }

        /// <summary>
        /// The WSOW prerequisites: the PC's radio is on and it is on a Wi-Fi network it has a profile for, and a WSOW
        /// device is found. The PC then joins the device's setup access point (WsowApFound).
        /// </summary>
        public bool WsowPrerequisitesMet()
        {
            lock (m_lock)
            {
                WiFiNetworkArchitecture profile = GetActiveWifiProfile();
                m_wsowDevice = WsowPrinter();
                if (profile == null || m_wsowDevice == null)
                {
                    WsowApFound = null;
                    return false;
                }
                WsowPreqPcWifiNetwork = profile;
                WsowApFound = new WsowApInfo { Ssid = m_wsowDevice.WsowAp, StaConnected = m_wsowDevice.Ssid.Length > 0 };
                m_pcSsid = m_wsowDevice.WsowAp;
                return true;
            }
        }

        /// <summary>
        /// Turns on the PC's Wi-Fi radio.
        /// </summary>
        public ReturnStatusType TurnOnRadio()
        {
            m_radioOn = true;
            return ReturnStatusType.Success;
        }

        /// <summary>
        /// The PC's profile of the Wi-Fi network it is on; null when the radio is off or it has none.
        /// </summary>
        public WiFiNetworkArchitecture GetActiveWifiProfile()
        {
            return Locked(() => m_radioOn ? m_profiles.Where(p => p.AccessPointSSID == m_pcSsid).Select(CopyNetwork).FirstOrDefault() : null);
        }

        /// <summary>
        /// The Wi-Fi network in the air the PC is on; null when the radio is off or it is on none.
        /// </summary>
        public WiFiNetworkArchitecture GetCurrentWiFiNetwork()
        {
            return Locked(() => m_radioOn ? m_air.Where(n => n.AccessPointSSID == m_pcSsid).Select(Scanned).FirstOrDefault() : null);
        }

        /// <summary>
        /// The PC's Wi-Fi profiles, in a new list.
        /// </summary>
        public List<WiFiNetworkArchitecture> GetAllWifiProfiles()
        {
            return Locked(() => m_profiles.Select(CopyNetwork).ToList());
        }

        /// <summary>
        /// The Wi-Fi networks in the air as the device sees them: none when it has no wireless.
        /// </summary>
        public List<WiFiNetworkArchitecture> GetDiscoveredWifiNetworks()
        {
            return Locked(() => Device() != null && Device().Wireless ? m_air.Select(Scanned).ToList() : new List<WiFiNetworkArchitecture>());
        }

        /// <summary>
        /// The discovered Wi-Fi networks with the given SSID.
        /// </summary>
        public List<WiFiNetworkArchitecture> GetWifiNetworksWithSSID(string ssid)
        {
            return GetDiscoveredWifiNetworks().FindAll(n => n.AccessPointSSID == ssid);
        }

        /// <summary>
        /// The device joins the given network: Fail when it has no wireless, the network is not in the air or the
        /// passphrase is wrong.
        /// </summary>
        public ReturnStatusType AssociateWithANetwork(WiFiNetworkArchitecture accessPointCredentials)
        {
            bool joined = Locked(() => Device() != null && Join(Device(), accessPointCredentials));
            return joined ? ReturnStatusType.Success : ReturnStatusType.Fail;
        }

        /// <summary>
        /// The wireless VSA codes.
        /// </summary>
        public List<WirelessVSACode> GetVSACodes()
        {
            return Locked(() => m_vsaCodes.Select(c => new WirelessVSACode { Code = c }).ToList());
        }

        private T Locked<T>(Func<T> read)
        {
            lock (m_lock)
            {
                return read();
            }
        }

        private void Fire(EventHandler handler, EventArgs args)
        {
            if (handler != null)
            {
                handler(this, args);
            }
        }

        private void Load(XElement root)
        {
            XElement pc = root.Element("Pc");
            m_pcSsid = Attr(pc, "ActiveSsid");
            m_radioOn = Flag(pc, "RadioOn");
            m_fireWall = Flag(pc, "FireWall");
            m_ipv4 = Flag(pc, "IPv4");
            m_ipv6 = Flag(pc, "IPv6");
            m_printers = root.Elements("Printer").Select(e => new DataPrinter
            {
                Net = new Installer_NetworkPrinter
                {
                    ModelName = Attr(e, "Model"), IPv4Address = Attr(e, "IPv4"), IPv6Addresses = Attr(e, "IPv6"),
                    HostName = Attr(e, "HostName"), DomainName = Attr(e, "Domain"), HardwareAddress = Attr(e, "Mac")
                },
                Wireless = Flag(e, "Wireless"), Ethernet = Flag(e, "Ethernet"), DirectPrint = Flag(e, "DirectPrint"),
                Ssid = Attr(e, "Ssid"), WsowAp = Attr(e, "WsowAp")
            }).ToList();
            m_usbDevices = ReadUsb(root);
            m_air = ReadNetworks(root, "Network");
            m_profiles = ReadNetworks(root, "Profile");
            m_vsaCodes = root.Elements("Vsa").Select(e => Attr(e, "Code")).ToList();
        }

        /// <summary>The devices on the USB ports of the data file.</summary>
        internal static List<UsbDevice> ReadUsb(XElement root)
        {
            return root.Elements("Usb").Select(e => new UsbDevice
            {
                VidPid = Attr(e, "VidPid"), Port = Attr(e, "Port"), Mac = Attr(e, "Mac"), SmartInstall = Flag(e, "SmartInstall")
            }).ToList();
        }

        private static List<WiFiNetworkArchitecture> ReadNetworks(XElement root, string name)
        {
            return root.Elements(name).Select(e => new WiFiNetworkArchitecture
            {
                AccessPointSSID = Attr(e, "Ssid"), AccessPointEncryptionType = Attr(e, "Encryption"), Passphrase = Attr(e, "Key")
            }).ToList();
        }

        private static string Attr(XElement e, string name)
        {
            return e == null ? string.Empty : ((string)e.Attribute(name) ?? string.Empty);
        }

        private static bool Flag(XElement e, string name)
        {
            return Attr(e, name).Equals("true", StringComparison.OrdinalIgnoreCase);
        }

        private static List<string> SplitList(string text)
        {
            return (text ?? string.Empty).Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim().ToLowerInvariant()).ToList();
        }

        private static string MacDigits(string mac)
        {
            return (mac ?? string.Empty).Replace(":", string.Empty).Replace("-", string.Empty).ToUpperInvariant();
        }

        private static bool Same(string a, string b)
        {
            return !string.IsNullOrEmpty(a) && string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        private static Installer_NetworkPrinter Copy(DataPrinter p)
        {
            Installer_NetworkPrinter n = p.Net;
            return new Installer_NetworkPrinter
            {
                ModelName = n.ModelName, IPv4Address = n.IPv4Address, IPv6Addresses = n.IPv6Addresses,
                HostName = n.HostName, DomainName = n.DomainName, HardwareAddress = n.HardwareAddress
            };
        }

        private static WiFiNetworkArchitecture CopyNetwork(WiFiNetworkArchitecture n)
        {
            return new WiFiNetworkArchitecture { AccessPointSSID = n.AccessPointSSID, AccessPointEncryptionType = n.AccessPointEncryptionType, Passphrase = n.Passphrase };
        }

        /// <summary>A network as a scan sees it: without its passphrase.</summary>
        private static WiFiNetworkArchitecture Scanned(WiFiNetworkArchitecture n)
        {
            return new WiFiNetworkArchitecture { AccessPointSSID = n.AccessPointSSID, AccessPointEncryptionType = n.AccessPointEncryptionType };
        }

        /// <summary>The printer with the device's MAC, host name or IP address (on the network only, if asked).</summary>
        private DataPrinter Find(Installer_NetworkPrinter device, bool onNetworkOnly)
        {
            return m_printers.Find(p => (p.IsOnNetwork || !onNetworkOnly) &&
                (Same(MacDigits(device.HardwareAddress), MacDigits(p.Net.HardwareAddress)) || Same(device.HostName, p.Net.HostName) ||
                 Same(device.IPv4Address, p.Net.IPv4Address)));
        }

        /// <summary>True when the printer's model contains one of the '|' separated names (empty: Models; none: any).</summary>
        private bool IsModel(DataPrinter p, string modelFilter, bool useModels)
        {
            List<string> names = (modelFilter ?? string.Empty).Split('|').ToList();
            if (names.All(string.IsNullOrEmpty) && useModels)
            {
                names = m_models.Select(m => m.DeviceModelName).ToList();
            }
            names.RemoveAll(string.IsNullOrEmpty);
            return names.Count == 0 || names.Any(n => p.Net.ModelName.IndexOf(n, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        /// <summary>True when the user's input names the printer (empty input: any).</summary>
        private static bool IsNamed(DataPrinter p, string input, DeviceDiscoveryType type)
        {
            if (string.IsNullOrEmpty(input))
            {
                return true;
            }
            bool ip = Same(input, p.Net.IPv4Address) || SplitList(p.Net.IPv6Addresses).Contains(input.ToLowerInvariant());
            bool host = Same(input, p.Net.HostName) || Same(input, p.Net.HostName + "." + p.Net.DomainName);
            bool mac = Same(MacDigits(input), MacDigits(p.Net.HardwareAddress));
            switch (type)
            {
                case DeviceDiscoveryType.IPAddress:
                    return ip;
                case DeviceDiscoveryType.HostName:
                    return host;
                case DeviceDiscoveryType.HardwareAddress:
                    return mac;
                default:
                    return ip || host || mac;
            }
        }

        private void Discover(string searchString, string inputString, DeviceDiscoveryType discoveryType)
        {
            List<DataPrinter> network = Locked(() => m_printers.FindAll(p => p.IsOnNetwork));
            List<Installer_NetworkPrinter> found = new List<Installer_NetworkPrinter>();
            for (int i = 0; i < network.Count && !m_stopDiscovery; i++)
            {
                Thread.Sleep(m_answerMs);
                bool match = Locked(() => IsModel(network[i], searchString, true) && IsNamed(network[i], inputString, discoveryType));
                if (match)
                {
                    found.Add(Locked(() => Copy(network[i])));
                }
                m_discoveryPercent = (i + 1) * 100 / network.Count;
                Fire(StatusEvent, new StatusEventData(StatusEventType.Global, network[i].Net.HostName, ReturnStatusType.InProgress, false,
                                                      string.Empty, string.Empty, i + 1, m_discoveryPercent, 100));
            }
            ReturnStatusType status = m_stopDiscovery ? ReturnStatusType.Canceled : found.Count > 0 ? ReturnStatusType.Success : ReturnStatusType.Fail;
            lock (m_lock)
            {
                m_discovered = found;
            }
            m_logger.LogInfo("Discovery of '" + searchString + "' / '" + inputString + "': " + found.Count + " found, " + status, LogCat.Network);
            m_discoveryPercent = 100;
            m_discoveryRunning = false;
            Fire(NetworkDeviceDiscoveryComplete, new CompletionEventData(StatusEventType.Global, status));
        }

        /// <summary>True when the VID&amp;PID is one of Models' USB ids.</summary>
        private bool IsSupported(string vidPid)
        {
            return m_models.Any(m => IsUsbIdOf(m.UsbID, vidPid));
        }

        /// <summary>True when the device's VID&amp;PID is one of the USB id's (VID&amp;PID&amp;PID...).</summary>
        internal static bool IsUsbIdOf(string usbId, string vidPid)
        {
            string[] id = (usbId ?? string.Empty).ToUpperInvariant().Split('&');
            string[] device = vidPid.ToUpperInvariant().Split('&');
            return device.Length == 2 && id[0] == device[0] && id.Skip(1).Contains(device[1]);
        }

        private UsbDevice SupportedUsbDevice()
        {
            return m_usbDevices.Find(u => !u.SmartInstall && IsSupported(u.VidPid));
        }

        /// <summary>The device being set up: the printer on USB (at CurrentPrinterUSBPortName, else the supported one), else the WSOW device.</summary>
        private DataPrinter Device()
        {
            UsbDevice usb = m_usbDevices.Find(u => u.Port == CurrentPrinterUSBPortName && !u.SmartInstall) ?? SupportedUsbDevice();
            DataPrinter printer = usb == null ? null : m_printers.Find(p => Same(MacDigits(usb.Mac), MacDigits(p.Net.HardwareAddress)));
            return printer ?? m_wsowDevice;
        }

        private DataPrinter WsowPrinter()
        {
            return m_printers.Find(p => p.Wireless && p.WsowAp.Length > 0 && IsModel(p, string.Empty, true));
        }

        /// <summary>The printer joins the network in the air with the SSID (and encryption) and passphrase given.</summary>
        private bool Join(DataPrinter printer, WiFiNetworkArchitecture credentials)
        {
            WiFiNetworkArchitecture network = m_air.Find(n => n.AccessPointSSID == credentials.AccessPointSSID &&
                (string.IsNullOrEmpty(credentials.AccessPointEncryptionType) || n.AccessPointEncryptionType == credentials.AccessPointEncryptionType));
            if (!printer.Wireless || network == null || (network.Passphrase.Length > 0 && network.Passphrase != credentials.Passphrase))
            {
                return false;
            }
            printer.Ssid = network.AccessPointSSID;
            m_logger.LogInfo(printer.Net.HostName + " joined " + printer.Ssid, LogCat.Network);
            return true;
        }

        private ReturnStatusType RemoveEndPoints(Predicate<string> which)
        {
            return Locked(() => m_endPoints.RemoveAll(which) > 0 ? ReturnStatusType.Success : ReturnStatusType.NoOp);
        }

        /// <summary>Watches the USB ports: re-reads them from the data file and fires the PnP events on changes.</summary>
        private void ListenPnP()
        {
            string connectedPort = null;
            while (m_pnpListening)
            {
                if (!m_pnpSuppressed)
                {
                    try
                    {
                        List<UsbDevice> usb = ReadUsb(XDocument.Load(m_deviceDataPath).Root);
                        Locked(() => m_usbDevices = usb);
                    }
                    catch (Exception ex)
                    {
                        m_logger.LogWarning("USB ports not re-read: " + ex.Message, LogCat.Device);
                    }
                    UsbDevice device = Locked(SupportedUsbDevice);
                    string port = device == null ? null : device.Port;
                    if (port != connectedPort)
                    {
                        if (connectedPort != null)
                        {
                            m_pnpPercent = 0;
                            Fire(PnPDisconnect, new CompletionEventData(StatusEventType.PnPConnectionComplete, ReturnStatusType.Success));
                        }
                        if (port != null)
                        {
                            m_pnpPercent = 50;
                            Fire(PnPConnectStart, new CompletionEventData(StatusEventType.PnPConnectionComplete, ReturnStatusType.InProgress));
                            CurrentPrinterUSBPortName = port;
                            Locked(() => { m_endPoints.Add(port); return true; });
                            m_pnpPercent = 100;
                            Fire(PnPConnectComplete, new CompletionEventData(StatusEventType.PnPConnectionComplete, ReturnStatusType.Success));
                        }
                        connectedPort = port;
                    }
                }
                Thread.Sleep(m_answerMs);
            }
        }
    }
}

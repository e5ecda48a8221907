/*
 * Declares the contract of a connection manager without implementing it. Its members cover
 * choosing the connection type and port, lifecycle calls, Plug and Play and WSOW listening,
 * network device discovery, address validation, USB endpoint handling, and Wi-Fi radio and profile
 * operations. Most operations report through ReturnStatusType instead of throwing, while progress
 * and completion come through the properties and events.
 */
using System;
using System.Collections.Generic;
using IXVEVO.CommonTools.CSI;
using IXVEVO.DeviceCommunication.CSI;

namespace IXVEVO.ConnectManager.CSI
{
    /// <summary>
    /// Talks to the printers on the network and on USB, and to the PC's Wi-Fi radio and profiles.
    /// </summary>
    public interface IConnectionManager
    {
        /// <summary>
        /// Values are DeviceConnectionType, where NotSelected and None are separate from the real
        /// transports USB, WiredNetwork and Wireless.
        /// </summary>
        List<DeviceConnectionType> ConnectionsSupported { get; }
        DeviceConnectionType CurrentConnection { get; set; }
        Installer_NetworkPrinterPort CurrentNetworkPrinterPort { get; set; }
        string CurrentPrinterUSBPortName { get; set; }
        /// <summary>
        /// This property is write-only: callers pass in the ModelInfoData list (model name and USB
        /// VID&amp;PID), the same type that ProductInformationData.Models reads from
        /// InstallerConfig.xml.
        /// </summary>
        List<ModelInfoData> Models { set; }
        bool IsFireWallEnabled { get; }
        bool IsIPv4Available { get; }
        bool IsIPv6Available { get; }
        bool IsDeviceDiscoveryDone { get; }
        bool DoesDeviceHaveWireless { get; }
        bool IsEthernetCableConnected { get; }
        bool IsDeviceAssociatedWithWifiNetwork { get; }
        int PnPPercentComplete { get; }
        int DeviceDiscoveryPercentComplete { get; }
        string WsowApFoundSsid { get; }
        /// <summary>
        /// WsowApInfo pairs the access point Ssid with a StaConnected flag, while WsowApFoundSsid
        /// exposes a string on its own.
        /// </summary>
        WsowApInfo WsowApFound { get; }
        WiFiNetworkArchitecture WsowPreqPcWifiNetwork { get; }
        Installer_NetworkPrinter WsowDeviceNetworkAttributes { get; }

        ReturnStatusType Initialize();
        /// <summary>
        /// The loggingLevel is an SdiSdkLoggingLevel: NoLogging, DebugLogging or StandardLogging.
        /// </summary>
        ReturnStatusType Startup(SdiSdkLoggingLevel loggingLevel);
        void Shutdown();
        void Cancel();
        ReturnStatusType Uninstall();
        ReturnStatusType SuppressPnP();
        ReturnStatusType UnsuppressPnP();
        ReturnStatusType ListenForPnPEvents();
        ReturnStatusType StopListeningForPnPEvents();
        ReturnStatusType ListenForWsowEvents();
        ReturnStatusType StopListeningForWsowEvents();
        /// <summary>
        /// The discoveryType is Automatic, IPAddress, HostName or HardwareAddress.
        /// DeviceDiscoverySelection holds the same type together with a SearchString.
        /// </summary>
        ReturnStatusType StartDeviceDiscovery(string searchString, string inputString, DeviceDiscoveryType discoveryType);
        ReturnStatusType StopDeviceDiscovery();
        List<Installer_NetworkPrinter> GetDiscoveredDevices();
        ReturnStatusType GetIPv6Addresses(Installer_NetworkPrinter networkDevice);
        bool IsValidIPAddress(string ipAddress);
        bool IsValidIPv6Address(string ipv6Address);
        bool IsValidIPHostname(string hostname);
        bool IsValidMACAddress(string macAddress);
        string GetIPV4FromIPv6(string ipv6Address);
        ReturnStatusType BuildIPPrintPath(Installer_NetworkPrinter networkDevice);
        bool IsDeviceInDirectPrintMode(Installer_NetworkPrinter networkDevice);
        Installer_NetworkPrinter RetrieveDomainNameFromDiscoveredDevice(Installer_NetworkPrinter networkDevice);
        Installer_NetworkPrinter SearchForMatchingDevice(int numberOfRetries, Installer_NetworkPrinter networkDevice, string searchString);
        Installer_NetworkPrinter GetDeviceNetworkAttributes();
        void ReleaseExclusiveLock();
        ReturnStatusType ReLockPort();
        ReturnStatusType RemoveAllUSBEndPoints();
        ReturnStatusType RemovePrintEndPointsForSmartInstall();
        ReturnStatusType RemoveUSBSOWIOStack();
        bool IsSupportedDeviceConnectedOnUSB();
        bool IsWsowSupported();
        bool DoWirelessSetupOfWireless();
        bool IsPcReconnectedToNetwork();
        bool WsowPrerequisitesMet();
        ReturnStatusType TurnOnRadio();
        WiFiNetworkArchitecture GetActiveWifiProfile();
        WiFiNetworkArchitecture GetCurrentWiFiNetwork();
        List<WiFiNetworkArchitecture> GetAllWifiProfiles();
        List<WiFiNetworkArchitecture> GetDiscoveredWifiNetworks();
        List<WiFiNetworkArchitecture> GetWifiNetworksWithSSID(string ssid);
        /// <summary>
        /// The credentials arrive as a WiFiNetworkArchitecture, which carries the SSID, the
        /// encryption type and the Passphrase.
        /// </summary>
        ReturnStatusType AssociateWithANetwork(WiFiNetworkArchitecture accessPointCredentials);
        List<WirelessVSACode> GetVSACodes();

        /// <summary>
        /// Every event is a plain EventHandler, so the signature does not fix the EventArgs
        /// subtype, such as StatusEventData or CompletionEventData. A handler has to test or cast
        /// the args before reading them.
        /// </summary>
        event EventHandler StatusEvent;
        event EventHandler PnPConnectStart;
        event EventHandler PnPConnectComplete;
        event EventHandler PnPDisconnect;
        event EventHandler WsowComplete;
        event EventHandler NetworkDeviceDiscoveryComplete;
    }
}

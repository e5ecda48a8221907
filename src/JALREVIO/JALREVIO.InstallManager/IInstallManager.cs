using System;
using System.Linq;
using IXVEVO.CommonTools;
using IXVEVO.CommonTools.CSI;
using IXVEVO.DeviceCommunication;
using IXVEVO.DeviceCommunication.CSI;
using System.Collections.Generic;
using System.Windows.Forms;


namespace IXVEVO.InstallManager.CSI
{
    /// <summary>
    /// Staged install driven by the UI. Initialize is documented as the first step. When
    /// launchNewThread is true, a stage method returns before its work ends, so its returned status
    /// cannot reflect that work; read the matching completion event or Is...Complete property
    /// instead.
    /// </summary>
    public interface IInstallManager
    {
        #region Properties

        ProductInformationData ProductInfo { get; }
        InstallationInfoData InstallationInfo { get; }
        List<NavigationPageItem> NavigationPages { get; }
        bool IsRebootNeeded { get; }
        bool IsReLaunch { get; }
        bool IsReConnect { get; set; }
        bool IsWirelessReConfig { get; set; }
        bool IsHWFirst { get; set; }
        bool IsNetworkHWFirst { get; set; }
        bool IsNetworkHWFirstDeviceNotFound { get; set; }
        bool LastDeviceDiscoveryStopped { get; }
        /// <summary>
        /// Read-only here, so the UI cannot switch between uninstall, forced uninstall and upgrade
        /// modes through this interface.
        /// </summary>
        bool IsUninstall { get; }
        bool IsForcedUninstall { get; }
        bool IsUpgrade { get; }
        /// <summary>
        /// Check this before running the later stages, since Initialize sets the defaults they
        /// depend on.
        /// </summary>
        bool IsInitialized { get; }
        bool IsConnectionComplete { get; }
        bool AllowWirelessCredentialGathering { get; set; }
        bool AllowWirelessCredentialGatheringUserConfirmed { get; set; }
        List<SystemCheckClassificationType> SystemChecks { get; }

        bool IsMinimumInstall { get; set; }
        bool IsForcedMinimumInstall { get; set; }
        bool IsNetworkEnabled { get; set; }
        int EnableDiscovery { get; set; }
        bool ShowEnableDiscoveryOverlay { get; set; }
        List<CustomerVisibleFeature> InstallFeaturesAvailable { get; set; }
        List<CustomerVisibleFeature> InstallFeaturesSelected { get; set; }
        List<DeviceConnectionType> ConnectionsSupported { get; }
        DeviceConnectionType ConnectionSelection { get; set; }
        IConnectionState ConnectionState { get; }
        WiFiNetworkArchitecture SelectedWifiNetwork { get; set; }
        WiFiNetworkArchitecture CurrentWiFiNetwork { get; }
        DeviceDiscoverySelection DiscoverySelection { get; set; }
        List<Installer_NetworkPrinter> DiscoveredDevices { get; }
        Installer_NetworkPrinter NetworkDeviceToInstall { get; set; }
        List<WiFiNetworkArchitecture> CashedDiscoveredWifiList { get; set; }
        /// <summary>
        /// Unlike CashedDiscoveredWifiList above, this list has no setter, so only the
        /// implementation can replace it.
        /// </summary>
        List<WiFiNetworkArchitecture> CachedPcWifiProfileList { get; }
        bool YouAreOnTheAutoCredentialPageBecauseOfActiveNetwork { get; set; }

        List<CustomerVisibleFeature> PostInstallFeaturesAvailable { get; }
        List<CustomerVisibleFeature> PostInstallFeaturesSelected { get; set; }
        bool IsFireWallEnabled { get; }
        bool IsIPv4Available { get; }
        bool IsIPv6Available { get; }
        bool IsNetworkDeviceDiscoveryDone { get; }
        Installer_NetworkPrinterPort CurrentNetworkPrinterPort { get; }
        Installer_NetworkPrinterPort ManuallySetPrinterPort { get; set; }

        /// <summary>
        /// One counter per stage; a UI showing overall progress has to combine them itself.
        /// </summary>
        int SystemChecksPercentComplete { get; }
        int PrepareToInstallPercentComplete { get; }
        int PnPPercentComplete { get; }
        int NetworkDeviceDiscoveryPercentComplete { get; }
        int InstallPercentComplete { get; }
        int CleanupPercentComplete { get; }
        int UninstallPercentComplete { get; }

        double DataTransfered { get; }

        bool IsSystemChecksComplete { get; }
        bool IsPrepareToInstallComplete { get; }
        /// <summary>
        /// Started and complete are separate, so a PnP connect can be in progress (started, not
        /// complete) between the PnPConnectStart and PnPConnectComplete events.
        /// </summary>
        bool IsPnPStarted { get; }
        bool IsPnPComplete { get; }
        bool IsInstallComplete { get; }
        bool IsPostInstallComplete { get; }
        bool IsCleanupComplete { get; }
        bool IsUninstallComplete { get; }
        /// <summary>
        /// Lets the UI decide whether to offer Cancel at the current point of the install.
        /// </summary>
        bool CanCancel { get; }
        /// <summary>
        /// Set through SetUserError; the texts come from GetUserErrorTitle and GetUserErrors, and
        /// ClearUserErrors drops the ones not yet shown.
        /// </summary>
        bool IsUserErrorPresent { get; }

        string NetworkModelFilter { get; set; }
        bool DoesDeviceHaveWireless { get; }
        bool IsEthernetCableConnected { get; }
        bool IsDeviceAssociatedWithWifiNetwork { get; }
        List<WirelessVSACode> VsaCodes { get; set; }
        string CurrentLocale { get; set; }
        bool IsSmartInstallSupported { get; }
        bool IsWsowSupported { get; }
        bool AlreadyTriedWsow { get; }
        bool WsowExceptionCaught { get; set; }
        bool HasConnections { get; }
        bool HasOnlyUSBConnection { get; }

        bool IsDocumentationOnlyInstall { get; }

        OptInModelType WebServicesOptInSelection { get; set; }
        bool ShowPrepareToInstallContent { get; }
        
        bool UploadInstallReportSelection { get; set; }
        bool PonyExpressSelection { get; set; }
        bool PonyExpressAvailable { get; set; }

        #endregion

        #region IInstallManager_API

        /// <summary>
        /// First step in install process.  This method sets all of the default
        /// properties on the InstallManager in preparation for installation.
        /// </summary>
        /// <returns>A ReturnStatus object indicating the success or failure of the method.</returns>
        ReturnStatusType Initialize();

        /// <summary>
        /// Gets/Set the primary user error of the install process.
        /// </summary>
        /// <param name="userError">The primary user error which started the rollback</param>
        void SetUserError(UserError userError);

        /// <summary>
        /// Sometimes it is required to stop PnP events from being sent/received
        /// during long operations (like system checks).
        /// </summary>
        /// <returns>A ReturnStatus object indicating the success or failure of the method.</returns>
        ReturnStatusType SuppressPnPEvents();

        /// <summary>
        /// Start responding to PnP events again.
        /// </summary>
        /// <returns>A ReturnStatus object indicating the success or failure of the method.</returns>
        ReturnStatusType UnSuppressPnPEvents();

        /// <summary>
        /// Detect if a supported smart install device is connected to the PC.
        /// Used to avoid install code 1185 when a smart install device is connected.
        /// 
        /// Once detected, the device is connected and CTIP
        /// is called to perform the smart install.
        /// </summary>
        /// <returns>
        /// If a supported smart install device is connected to the 
        /// PC TRUE is returned otherwise FALSE is returned.
        /// </returns>
        bool IsSmartInstallDeviceConnected(bool recheck);

        /// <summary>
        /// Check system to determine if the install can proceed.
        /// </summary>
        /// <param name="launchNewThread">Call this API on another thread (asynchronous operation)</param>
        /// <returns>A ReturnStatus object indicating the success or failure of the method.</returns>
        ReturnStatusType RunSystemChecks(bool launchNewThread);

        /// <summary>
        /// Setup the install package and clean any remnants of previously installed devices.
        /// </summary>
        /// <param name="launchNewThread">Call this API on another thread (asynchronous operation)</param>
        /// <returns>A ReturnStatus object indicating the success or failure of the method.</returns>
        ReturnStatusType PrepareToInstall(bool launchNewThread);
        
        /// <summary>
        /// Create and start a thread to listen for PnP events.
        /// </summary>
        /// <returns>A ReturnStatus object indicating the success or failure of the method.</returns>
        ReturnStatusType ListenForPnPEvents();

        /// <summary>
        /// Create and start a thread to listen for Wsow Events.
        /// </summary>
        /// <returns>A ReturnStatus object indicating the success or failure of the method.</returns>
        ReturnStatusType ListenForWsowEvents();

        /// <summary>
        /// Signal the PnP event event to cancel the thread that is
        /// listening for PnP events (used for a graceful shutdown).
        /// </summary>
        /// <returns>A ReturnStatus object indicating the success or failure of the method.</returns>
        ReturnStatusType StopListeningForPnPEvents();

        /// <summary>
        /// Signal the WSOW detected event to cancel the thread that is
        /// listening for WSOW events (used for a graceful shutdown).
        /// </summary>
        /// <returns>A ReturnStatus object indicating the success or failure of the method.</returns>
        ReturnStatusType StopListeningForWsowEvents();

        /// <summary>
        /// Start the wireless or wired services to search for a device.
        /// </summary>
        /// <param name="searchString">A string that contains the url, hostname, or serial number of a device.</param>
        /// <param name="discoveryType">The kind of search being performed, specific model, multiple model, or misc.</param>
        ReturnStatusType StartNetworkDeviceDiscovery(string searchString, string inputString, DeviceDiscoveryType discoveryType);

        /// <summary>
        /// Stop the wireless and wired discovery services.
        /// </summary>
        /// <returns>A ReturnStatus object indicating the success or failure of the method.</returns>
        ReturnStatusType StopNetworkDeviceDiscovery();

        /// <summary>
        /// This method is used by the UI to get a list of discovered wired network devices
        /// for the user to select from before continuing on with the install.
        /// </summary>
        /// <returns>A list of objects containing the network specific attributes of the device.</returns>
        List<Installer_NetworkPrinter> GetDiscoveredNetworkDevices();

        /// <summary>
        /// Returns only a status, so the addresses found are not in the return value.
        /// </summary>
        ReturnStatusType GetIPv6Addresses(Installer_NetworkPrinter networkDevice);

        /// <summary>
        /// Each validator answers for one format only; input that may be IPv4, IPv6, a hostname or
        /// a MAC address must be tried against each one.
        /// </summary>
        bool IsValidIPAddress(string ipAddress);

        bool IsValidIPv6Address(string ipv6Address);

        bool IsValidIPHostname(string hostname);

        bool IsValidMACAddress(string macAddress);

        string GetIPV4FromIPv6(string ipv6Address);

        /// <summary>
        /// Returns only a status, so the built path is not in the return value.
        /// </summary>
        ReturnStatusType BuildNetworkPrintPath(Installer_NetworkPrinter networkDevice);

        bool DoWirelessSetupOfWireless();

        bool IsPcReconnectedToNetwork();

        bool WsowPrerequisitesMet();

        /// <summary>
        /// These three getters have no setter, so their values come only from the implementation.
        /// </summary>
        string WsowApFoundSsid { get; }

        WiFiNetworkArchitecture WsowPreqPcWifiNetwork { get; }

        Installer_NetworkPrinter WsowDeviceNetworkAttributes { get; }

        /// <summary>
        /// A discovery service is not a fixed time process and the search must be repeated
        /// a number of times to be sure that the device is not found.
        /// 
        /// This method call will attempt to locate device matching to the network device passed
        /// in using MacAddress, Hardware ID, Guid
        /// </summary>
        /// <param name="numberOfRetries">The number of retries next to perform a search for the device.</param>
        /// <param name="networkDevice">The network printer to find</param>
        /// <returns>The matching network device.</returns>
        Installer_NetworkPrinter SearchForMatchingDevice(int numberOfRetries, Installer_NetworkPrinter networkDevice, string searchString);

        /// <summary>
        /// Method install a print driver and the associated network devices.
        /// </summary>
        /// <param name="launchNewThread">Call this API on another thread (asynchronous operation)</param>
        /// <param name="networkPrinter">The Print spooler object, if any, for this installed device</param>
        /// <returns>A ReturnStatus object indicating the success or failure of the method.</returns>
        ReturnStatusType Install(bool launchNewThread, Installer_NetworkPrinter networkPrinter);

        /// <summary>
        /// Performs any post-install actions
        /// </summary>
        /// <param name="launchNewThread">Call this API on another thread (asynchronous operation)</param>
        /// <returns>A ReturnStatus object indicating the success or failure of the method.</returns>
        ReturnStatusType PostInstall(bool launchNewThread);

        /// <summary>
        /// Perform any cleanup the install process needs before closing down.
        /// </summary>
        /// <param name="launchNewThread">Call this API on another thread (asynchronous operation)</param>
        /// <returns>A ReturnStatus object indicating the success or failure of the method.</returns>
        ReturnStatusType Cleanup(bool launchNewThread);

        /// <summary>
        /// Uninstall a print driver and all associated hardware.
        /// </summary>
        /// <param name="launchNewThread">Call this API on another thread (asynchronous operation)</param>
        /// <returns>A ReturnStatus object indicating the success or failure of the method.</returns>
        ReturnStatusType Uninstall(bool launchNewThread);

        /// <summary>
        /// Removes all associated QueuedEndPoints and Ports from the PC.
        /// </summary>
        ReturnStatusType RemoveAllUSBEndPoints();

        /// <summary>
        /// Removes all SmartInstall print endpoints from the pc.
        /// Smart install port remediation.
        /// </summary>
        ReturnStatusType RemovePrintEndPointsForSmartInstall();

        /// <summary>
        /// Removes the USB SOW smart install print queue, uninstalls associated print queue,
        /// taking user data and configuration with uninstall.
        /// </summary>
        ReturnStatusType UninstallUSBSOWPrintQueue();

        /// <summary>
        /// Uninstalls associated print queue, taking user data and configuration 
        /// with uninstall.
        /// </summary>
        ReturnStatusType UninstallPrintQueues();

        /// <summary>
        /// Find the more complex user error messages.
        /// </summary>
        /// <returns>Multiple user error strings of information to display</returns>
        string GetUserErrorTitle();

        /// <summary>
        /// Find the more complex user error messages.
        /// </summary>
        /// <returns>Multiple user error strings of information to display</returns>
        List<string> GetUserErrors();

        /// <summary>
        /// Clears the undisplayed user error strings.
        /// </summary>
        void ClearUserErrors();

        /// <summary>
        /// Signal an event to shut down the system in N seconds.
        /// </summary>
        /// <param name="delaySeconds">number of seconds to wait before shutting down</param>
        /// <returns>A ReturnStatus object indicating the success or failure of the method.</returns>
        ReturnStatusType RebootNow(uint delaySeconds);

        /// <summary>
        /// Cancel the current operation.
        /// </summary>
        /// <returns>A ReturnStatus object indicating the success or failure of the method.</returns>
        ReturnStatusType Cancel();

        /// <summary>
        /// Re-Lock the printer port, via network PrintManifest.
        /// </summary>
        ReturnStatusType ReLockPort();

        /// <summary>
        /// Turns on the wireless radio of the PC.
        /// </summary>
        /// <returns>A ReturnStatus object indicating the success or failure of the method.</returns>
        ReturnStatusType TurnOnRadio();

        /// <summary>
        /// Get the list of wifi networks seen by the PC during wireless device discovery
        /// </summary>
        List<WiFiNetworkArchitecture> GetDiscoveredWifiNetworks();

        /// <summary>
        /// Get the network candidates that matches with the specified ssid.
        /// </summary>
        /// <param name="SSID"></param>
        List<WiFiNetworkArchitecture> GetWifiNetworksWithSSID(string SSID);

        /// <summary>
        /// Gets the wired and wireless network values for a device
        /// </summary>
        Installer_NetworkPrinter GetDeviceNetworkAttributes();

        /// <summary>
        /// Associates PC and device with a selected wifi network
        /// </summary>
        ReturnStatusType AssociateWithANetwork(WiFiNetworkArchitecture accessPointCredentials);

        /// <summary>
        /// Gets the most up to date kmmodel to vsa code mapping list and returns it to the caller
        /// </summary>
        /// <returns>List of WirelessVSACode</returns>
        List<WirelessVSACode> GetVSACodes();

        /// <summary>
        /// updates the current wifi profile of the PC being used.
        /// </summary>
        void SetCurrentWiFiNetwork();

        /// <summary>
        /// Returns the wifi network info on the checked out wireless profile.  Could be null if a wired usb
        /// interface is being used on a dual mode device.
        /// </summary>
        WiFiNetworkArchitecture GetActiveWifiProfile();

        /// <summary>
        /// For a kmmodel get all the corresponding wifi profiles for an SOW device.
        /// </summary>
        void SetupPCWifiProfileList(WiFiNetworkArchitecture filterWifiNetwork);

        /// <summary>
        /// Checks wireless to see if a wsow device is connected.
        /// </summary>
        bool IsSupportedDeviceConnectedOnUSB();

        /// <summary>
        /// Returns the specified help tab's (online resource).  Primarily used at the UI level for product relaunch functionality.
        /// </summary>
        LaunchActionItem GetHelpItem(string name);

        bool SwitchConnectedSmartInstallDevice();
        void DisconnectSmartInstallDevice();
        /// <summary>
        /// Takes the same parameters as IInstallerEvent.CreateEvent but returns nothing, so the
        /// string CreateEvent returns is not passed back through this call.
        /// </summary>
        void CreateUIReadyEvent(bool isEventFromInstallerConfig, string eventName);
        #endregion

        #region IInstallManager_Events

        /// <summary>
        /// Handlers receive only sender and EventArgs, so status details must be read from the
        /// manager's properties.
        /// </summary>
        event EventHandler StatusEvent;
        /// <summary>
        /// Most completion events have a matching Is...Complete or ...Done property. A late
        /// subscriber can check that property instead of waiting for an event that may already have
        /// fired.
        /// </summary>
        event EventHandler SystemChecksComplete;
        event EventHandler PrepareToInstallComplete;
        event EventHandler PnPConnectStart;
        event EventHandler PnPConnectComplete;
        event EventHandler PnPDisconnect;
        /// <summary>
        /// EventHandler returns no value, so any answer from the UI can only come back through a
        /// settable member.
        /// </summary>
        event EventHandler GetEnableDiscoveryPermission;
        event EventHandler NetworkDeviceDiscoveryComplete;
        event EventHandler InstallComplete;
        event EventHandler PostInstallComplete;
        event EventHandler CleanupComplete;
        event EventHandler UninstallComplete;
        event EventHandler WsowComplete;

        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using IXVEVO.InstallConfig.CSI;
using IXVEVO.DeviceCommunication.CSI;
using IXVEVO.CommonTools.CSI;
using IXVEVO.ConnectManager.CSI;
using IXVEVO.InstallTools.CSI;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using System.ServiceModel;

namespace IXVEVO.InstallManager.CSI
{
    /// <summary>
    /// 
    /// This class implements the InstallManager Interface.  The Install Manage is used to communicate with the 
    /// Status Manager, PDU Manager, and Connection Manager.  The InstallManager receives all status events from
    /// the various managers and includes them in a single event that the UI or Console client can consume.  In 
    /// addition, the InstallManager provide a status event that is specific to each state in the Install State Flow.  A 
    /// given client may use all, some, or none of the events---depending on the needs of the client.
    /// 
    /// </summary>
    [ServiceContract]
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class InstallManager: IInstallManager
    {
        #region Constants

        /// <summary>
        /// Progress from the status timer and the install worker stops here, one below complete.
        /// Only the completion events set 100.
        /// </summary>
        private const int m_maximumPercentCompleteDisplayed = 99;
        private const string deviceSwitchServiceName = "IXVEVO DS Service";

        #endregion

        #region Members

        private bool m_isInitialized = false;
        private bool m_isReConnect;
        private bool m_isWirelessReConfig;
        private bool m_isHWFirst;
        private bool m_isNetworkHWFirst;
        private bool m_isNetworkHWFirstDeviceNotFound = false;
        /// <summary>
        /// Set by Cancel and cleared by the first completion event that calls CheckForCancel.
        /// </summary>
        private bool m_isCancelInProgress = false;
        private readonly ILogger m_logger;
        private readonly IInstallerConfig m_installerConfig;
        private IConnectionManager m_connectionManager = null;
        private readonly IPDUManager m_pduManager;
        private readonly IDiskSpace m_diskSpace;
        private readonly ISystemChecksManager m_systemChecksManager;
        private readonly IInstallerEvent m_installerEvent;
        private readonly IDIFxServiceClient m_difxServiceClient;
        private readonly IUserErrors m_userErrors;
        private readonly IStringLookup m_stringLookup;
        private readonly IInstallerParams m_installerParams;
        private readonly IInstallData m_installData;
        private readonly IDeviceSwitchMarshaller m_deviceSwitchMarshaller;
        private readonly IServiceManipulator m_serviceManipulator;
        private readonly IFileManipulator m_fileManipulator;

        private DeviceDiscoverySelection m_deviceDiscoverySelection = null;
        private Installer_NetworkPrinter m_networkDeviceToInstall = null;
        private Installer_NetworkPrinterPort m_manuallySetPrinterPort = null;
        private List<Installer_NetworkPrinter> m_initialDiscoveredDevices = null;

        /// <summary>
        /// -1 means not started. Initialize sets several of these to 1, and the completion events
        /// set 100.
        /// </summary>
        private int m_systemChecksPercentComplete = -1;
        private int m_networkDiscoveryPercentComplete = -1;
        private int m_pnpPercentComplete = -1;
        private int m_prepareToInstallPercentComplete = -1;
        private int m_installPercentComplete = -1;
        private int m_cleanupPercentComplete = -1;
        private int m_uninstallPercentComplete = -1;

        /// <summary>
        /// Captured once at construction and compared in TryToRemoveSmartInstallExtractionFolder.
        /// </summary>
        private string m_currentDirectory = Environment.CurrentDirectory;

        /// <summary>
        /// True by default, so Install stops the service for network connections unless a check
        /// recorded that it had been running.
        /// </summary>
        private bool m_stopDSServiceForNetwork = true;

        private Thread m_systemChecksThread = null;
        private Thread m_prepareToInstallThread = null;
        private Thread m_installThread = null;
        private Thread m_postInstallThread = null;
        private Thread m_cleanupThread = null;
        private Thread m_uninstallThread = null;

        private System.Threading.Timer m_threadWatchDogTimer = null;
        private StatusEventType m_threadType;
        private int m_defaultThreadTimeoutSeconds;

        private System.Threading.Timer m_statusUpdateTimer = null;

        private bool m_isSystemChecksComplete = false;
        private bool m_isPrepareToInstallComplete = false;
        private bool m_isPnPStarted = false;
        private bool m_isPnPComplete = false;
        private bool m_isInstallComplete = false;
        private bool m_isPostInstallComplete = false;
        private bool m_isCleanupComplete = false;
        private bool m_isUninstallComplete = false;
        /// <summary>
        /// Set by the print queue removals and read by RestartSpoolerIfNeeded. Nothing in this
        /// class clears it.
        /// </summary>
        private bool m_printerUninstalledRestartSpoolerBeforeInstall = false;
        private string m_installDrive;

        private string m_recoveryShortCutName;

        private bool m_canCancel;

        private string m_networkModelFilter;

        private string m_currentLocale;

        private bool m_isSmartInstallDeviceConnected;
        private bool m_isSmartInstallDeviceConnectedInitialized = false;

        private List<WirelessVSACode> m_vsaCodes = null;

        private InstallerEvent m_smEvent;
        private bool m_isConnectionComplete = false;
        private WiFiNetworkArchitecture m_selectedWifiNetwork = null;

        #endregion

        #region Properties

        /// <summary>
        /// This property is used to get the product information.  The product information
        /// is gathered from the InstallerConfig.xml file parsed during initialization.
        /// </summary>
        public ProductInformationData ProductInfo 
        {
            get
            {
                // Throws instead of returning null, so IsSmartInstallSupported,
                // IsDocumentationOnlyInstall and the folder helpers also throw when the config
                // lacks product info.
                if (m_installerConfig != null)
                {
                    if (m_installerConfig.ProductInfo != null)
                    {
                        return m_installerConfig.ProductInfo;
                    }
                    else
                    {
                        throw new ApplicationException("Product Info section of Installer Config object is null.");
                    }
                }
                else
                {
                    throw new ApplicationException("Installer Config object is null.");
                }
            }
        }

        /// <summary>
        /// This property is used to get the installation information.  The installation information
        /// is gathered from the InstallerConfig.xml file parsed during initialization.
        /// </summary>
        public InstallationInfoData InstallationInfo
        {
            get
            {
                if (m_installerConfig != null)
                {
                    if (m_installerConfig.InstallationInfo != null)
                    {
                        return m_installerConfig.InstallationInfo;
                    }
                    else
                    {
                        throw new ApplicationException("InstallationInfo section of Installer Config object is null.");
                    }
                }
                else 
                {
                    throw new ApplicationException("Installer Config object is null.");
                }
            }
        }

        /// <summary>
        /// This property is used to get the list of NavigationPageItems from InstallerConfig.
        /// </summary>
        public List<NavigationPageItem> NavigationPages
        {
            get
            {
                List<NavigationPageItem> navigationPages;
                // Never returns null. A missing list becomes a new empty list that is not stored
                // back.
                if (m_installerConfig.NavPageItems.IsNotNull())
                {
                    navigationPages = m_installerConfig.NavPageItems;
                }
                else
                {
                    navigationPages = new List<NavigationPageItem>();
                }
                return navigationPages;
            }

        }


        /// <summary>
        /// This property is used to indicate whether the PrinterDriver indicated that a reboot is needed.
        /// </summary>
        public bool IsRebootNeeded
        {
            get
            {
                return m_pduManager.IsRebootNeeded;
            }
        }

        /// <summary>
        /// This property indicates if the InstallManager detected installation data.
        /// </summary>
        public bool IsReLaunch
        {
            get
            {
                return m_installData.Exists();
            }
        }

        /// <summary>
        /// This flag indicates that the installer was re-launched for a Connection change.
        /// </summary>
        public bool IsReConnect
        {
            get
            {
                return m_isReConnect;
            }
            set
            {
                m_isReConnect = value;
                // Kept in step with the PDU manager. A successful PDU initialization resets both
                // to false, so set this after Initialize.
                m_pduManager.IsReConnect = value;
            }
        }

        /// <summary>
        /// This flag indicates that the installer was re-launched for a wireless change.
        /// </summary>
        public bool IsWirelessReConfig
        {
            get
            {
                return m_isWirelessReConfig;
            }
            set
            {
                m_isWirelessReConfig = value;
                m_pduManager.IsWirelessReConfig = value;
            }
        }

        /// <summary>
        /// Set to true if the this installer is being launch from the device's embedded flow.  When true, the installer will
        /// setup and connection to the device and reLaunch itself.
        /// </summary>
        public bool IsHWFirst
        {
            get
            {
                return m_isHWFirst;
            }
            set
            {
                m_isHWFirst = value;
                // The HWFirst option handling in Initialize sets the field directly and then
                // pushes it to the PDU manager.
                m_pduManager.IsHWFirst = m_isHWFirst;
            }
        }

        /// <summary>
        /// Set to true if the this installer is being launch from the device's embedded flow in a network HW First case.
        /// When true, the installer will issue a discovery and launch the installer relative to the device it is plugged into.
        /// </summary>
        public bool IsNetworkHWFirst
        {
            get
            {
                return m_isNetworkHWFirst;
            }
            set
            {
                m_isNetworkHWFirst = value;
                m_pduManager.IsNetworkHWFirst = m_isNetworkHWFirst;
            }
        }

        /// <summary>
        /// Set to true if the this installer is being launch from the device's embedded flow in a network HW First case.
        /// When true, the installer will issue a discovery and launch the installer relative to the device it is plugged into.
        /// </summary>
        public bool IsNetworkHWFirstDeviceNotFound
        {
            get
            {
                return m_isNetworkHWFirstDeviceNotFound;
            }
            set
            {
                m_isNetworkHWFirstDeviceNotFound = value;
                m_pduManager.IsNetworkHWFirstDeviceNotFound = m_isNetworkHWFirstDeviceNotFound;
            }
        }

        /// <summary>
        /// Gets or sets the flag indicating that the last discovery was stopped.
        /// This is just a helper method to avoid having the Armada code need to know about the Connect Manager's discovery type.
        /// </summary>
        public bool LastDeviceDiscoveryStopped
        {
            get;
            private set;
        }

        /// <summary>
        /// This indicates whether the PC Assistant is being launched for an installation.
        /// </summary>
        public bool IsUninstall
        {
            get
            {
                if (m_installerParams.IsNotNull())
                {
                    bool uninstall = m_installerParams.CheckOption("Uninstall");
                    if (uninstall == true)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// This indicates whether the PC Assistant is being launched for an installation.
        /// </summary>
        public bool IsForcedUninstall
        {
            get
            {
                m_logger.LogInfo("Entry.", LogCat.Solo);

                // The option is checked first. Without it, a recovery shortcut left in the Startup
                // folder also counts as a forced uninstall, but the shortcut name is known only
                // after Initialize.
                if (m_installerParams.IsNotNull())
                {
                    bool uninstall = m_installerParams.CheckOption("ForcedUninstall");
                    if (uninstall == true)
                    {
                        m_logger.LogWarning("Forced uninstall detected:  ForcedUninstall option set.", LogCat.Solo);
                        return true;
                    }
                }

                m_logger.LogWarning("Checking DoesShortCutExist().", LogCat.Solo);
                if (DoesRecoveryShortCutExist())
                {
                    m_logger.LogWarning("Forced uninstall detected:  ForcedUninstall option not set, but Recovery ShortCut is present.", LogCat.Solo);
                    return true;
                }
                m_logger.LogInfo("Returning: false.", LogCat.Solo);
                return false;
            }

        }

        /// <summary>
        /// This indicates whether the PC Assistant is being upgraded.
        /// </summary>
        public bool IsUpgrade
        {
            get;
            set;
        }

        /// <summary>
        /// This indicates whether the InstallManager has been initialized.
        /// </summary>
        public bool IsInitialized
        {
            get
            {
                return m_isInitialized;
            }
        }

        /// <summary>
        /// This indicates whether the InstallManager has finished initializing.
        /// </summary>
        public bool IsConnectionComplete
        {
            get
            {
                return m_isConnectionComplete;
            }
        }

        /// <summary>
        /// This indicates whether the device supports wireless auto-credential gathering.
        /// </summary>
        public bool AllowWirelessCredentialGathering
        {
            get;
            set;
        }

        /// <summary>
        /// This indicates whether the user has confirmed the device supports wireless auto-credential gathering.
        /// </summary>
        public bool AllowWirelessCredentialGatheringUserConfirmed
        {
            get;
            set;
        }
        
        /// <summary>
        /// This indicates whether the device supports Wireless Setup of Wireless.
        /// </summary>
        public bool IsWsowSupported
        {
            get
            {
                // Like most members of this class, this throws until Initialize has reached the
                // initialized state.
                if (m_isInitialized)
                {
                    return m_connectionManager.IsWsowSupported();
                }
                else
                {
                    throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
                }
            }
        }

        /// <summary>
        /// This indicates whether the flow has tried to do wireless setup of wireless.
        /// </summary>
        public bool AlreadyTriedWsow
        {
            get;
            private set;
        }

        /// <summary>
        /// This indicates whether an exception was caught when doing Wireless Setup of Wireless.
        /// </summary>
        public bool WsowExceptionCaught
        {
            get;
            set;
        }

        /// <summary>
        /// This indicates whether this environment supports any connection to the device.
        /// </summary>
        public bool HasConnections
        {
            get;
            private set;
        }

        /// <summary>
        /// This indicates whether this environment supports ONLY USB connections to the device.
        /// </summary>
        public bool HasOnlyUSBConnection
        {
            get;
            private set;
        }

        /// <summary>
        /// The system checks classification list from the installer config.
        /// </summary>
        public List<SystemCheckClassificationType> SystemChecks
        {
            get { return m_installerConfig.SystemConditionItems; }
        }
        /// <summary>
        /// This gets/sets a value indicating whether Minimum Only Install selection should be enabled.
        /// </summary>
        public bool IsMinimumInstall
        {
            get 
            {
                if (m_isInitialized)
                {
                    return m_pduManager.IsMinimumInstall;
                }
                else
                {
                    throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
                }
            }
            set 
            {
                if (m_isInitialized)
                {
                    m_pduManager.IsMinimumInstall = value;
                }
                else
                {
                    throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
                }
            }
        }

        /// <summary>
        /// This gets/sets a value indicating whether this installation has been "forced" into a minimum only
        /// install due to lack of host resources.
        /// </summary>
        public bool IsForcedMinimumInstall
        {
            get
            {
                if (m_isInitialized)
                {
                    return m_pduManager.IsForcedMinimumInstall;
                }
                else
                {
                    throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
                }
            }
            set
            {
                if (m_isInitialized)
                {
                    m_pduManager.IsForcedMinimumInstall = value;
                }
                else
                {
                    throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
                }
            }
        }

        /// <summary>
        /// This gets set to false if the user indicates that device sharing is turned off.
        /// </summary>
        public bool IsNetworkEnabled
        {
            get;
            set;
        }

        /// <summary>
        /// This gets set to +1 (Yes) if the user gives permission to turn on device sharing,
        /// -1 (Unanswered) if the dialog is open and the answer is pending, and 0 (No) if the user says no.
        /// </summary>
        public int EnableDiscovery
        {
            get;
            set;
        }

        /// <summary>
        /// Flag indicating whether the app should show the overlay window to ask about device sharing.
        /// </summary>
        public bool ShowEnableDiscoveryOverlay
        {
            get;
            set;
        }

        /// <summary>
        /// This property indicates the InstallFeatures that have been determined to be allowed or
        /// available given the platformm, OS, language, etc.
        /// </summary>
        public List<CustomerVisibleFeature> InstallFeaturesAvailable 
        {
            get
            {
                if (m_isInitialized)
                {
                    return m_pduManager.InstallFeaturesAvailable;
                }
                else
                {
                    throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
                }
            }
            set
            {
                if (m_isInitialized)
                {
                    m_pduManager.InstallFeaturesAvailable = value;
                }
                else
                {
                    throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
                }
            }
        }
        
        /// <summary>
        /// This property indicates the InstallFeatures that the user has selected for installation.
        /// </summary>
        public List<CustomerVisibleFeature> InstallFeaturesSelected 
        {
            get
            {
                if (m_isInitialized)
                {
                    return m_pduManager.InstallFeaturesSelected;
                }
                else
                {
                    throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
                }
            }
            set
            {
                if (m_isInitialized)
                {
                    m_pduManager.InstallFeaturesSelected = value;
                }
                else
                {
                    throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
                }
            }
        }
        /// <summary>
        /// This gets a list of the connections supported by this flow for the 
        /// device identified in the configuration file and the Installer Params.
        /// The connections parameter from the installer params overrides the InstallerConfig.xml.
        /// </summary>
        /// <returns></returns>
        public List<DeviceConnectionType> ConnectionsSupported
        {
            get
            {
                if (m_isInitialized)
                {
                    // The "Connections" option overrides the config by removing entries from the
                    // connection manager's own list. GetOption is dereferenced directly, so it
                    // must return an empty string, not null, when the option is absent.
                    if ((m_installerParams != null) && (!m_installerParams.GetOption("Connections").Equals(string.Empty)))
                    {
                        m_logger.LogInfo("Getting supported connections parameter from InstallerParams to override InstallerConfig supported connections", LogCat.Solo);
                        // Written on every read of this property, upper-cased, so "n" is stored as
                        // "N".
                        m_installData.SiConnectionsParam = m_installerParams.GetOption("Connections").ToUpper();
                        // "W" keeps the configured list unchanged and only logs the expected
                        // entries that are missing.
                        if (m_installerParams.GetOption("Connections").ToUpper().Equals("W"))
                        {
                            m_logger.LogInfo("Connection supported: W - Wireless, WiredNetwork, USB", LogCat.Solo);
                            if (!m_connectionManager.ConnectionsSupported.Contains(DeviceConnectionType.Wireless))
                            {
                                m_logger.LogWarning("Wireless Network Connection not included in InstallerConfig supported connections", LogCat.Solo);
                            }
                            if (!m_connectionManager.ConnectionsSupported.Contains(DeviceConnectionType.WiredNetwork))
                            {
                                m_logger.LogWarning("Wired Network Connection not included in InstallerConfig supported connections", LogCat.Solo);
                            }
                            if (!m_connectionManager.ConnectionsSupported.Contains(DeviceConnectionType.USB))
                            {
                                m_logger.LogWarning("USB Connection not included in InstallerConfig supported connections", LogCat.Solo);
                            }

                        }
                        else if (m_installerParams.GetOption("Connections").ToUpper().Equals("N"))
                        {
                            m_logger.LogInfo("Connection supported: N - WiredNetwork, USB", LogCat.Solo);
                            if (!m_connectionManager.ConnectionsSupported.Contains(DeviceConnectionType.WiredNetwork))
                            {
                                m_logger.LogWarning("Wired Network Connection not included in InstallerConfig supported connections", LogCat.Solo);
                            }
                            if (!m_connectionManager.ConnectionsSupported.Contains(DeviceConnectionType.USB))
                            {
                                m_logger.LogWarning("USB Connection not included in InstallerConfig supported connections", LogCat.Solo);
                            }
                            m_logger.LogInfo("Removing Wireless Network from connections supported", LogCat.Solo);
                            // List.Remove returns false when the item is absent, so repeating this
                            // on every read changes nothing further. The removal lasts for the
                            // rest of the session.
                            m_connectionManager.ConnectionsSupported.Remove(DeviceConnectionType.Wireless);
                        }
                        else if (m_installerParams.GetOption("Connections").ToUpper().Equals("U"))
                        {
                            m_logger.LogInfo("Connection supported: U - USB", LogCat.Solo);
                            if (!m_connectionManager.ConnectionsSupported.Contains(DeviceConnectionType.USB))
                            {
                                m_logger.LogWarning("USB Connection not included in InstallerConfig supported connections. No Connections supported", LogCat.Solo);
                            }
                            m_logger.LogInfo("Removing Wireless Network from connections supported", LogCat.Solo);
                            // "U" leaves at most USB. If the config had no USB entry, the list
                            // ends up empty and HasConnections stays false.
                            m_connectionManager.ConnectionsSupported.Remove(DeviceConnectionType.Wireless);
                            m_logger.LogInfo("Removing Wired Network from connections supported", LogCat.Solo);
                            m_connectionManager.ConnectionsSupported.Remove(DeviceConnectionType.WiredNetwork);
                        }
                        else
                        {
                            // Any other value leaves the configured list as it is.
                            m_logger.LogWarning("Invalid Connection parameter", LogCat.Solo);
                        }
                    }
                    // Returns the connection manager's list itself, not a copy, so a caller that
                    // changes it changes the manager's state.
                    return m_connectionManager.ConnectionsSupported;
                }
                else
                {
                    throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
                }
            }
        }
        
        /// <summary>
        /// This gets or sets the current connection the user will use with the device.
        /// It is used within the context of Plug and Play device discovery to set the
        /// desired connection.
        /// </summary>
        /// <returns></returns>
        public DeviceConnectionType ConnectionSelection
        {
            get
            {
                if (m_isInitialized)
                {
                    return m_connectionManager.CurrentConnection;
                }
                else
                {
                    throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
                }
            }
            set
            {
                if (m_isInitialized)
                {
                    m_connectionManager.CurrentConnection = value;
                    m_logger.InstallReportInfo("ConnectionSelection=" + value);
                }
                else
                {
                    throw new ApplicationException("InstallManager not initialized.  Call Initialize() before accessing.");
                }
            }
        }

        /// <summary>
        /// This property is used to Get or Set the discovery selection type.
        /// </summary>
        public DeviceDiscoverySelection DiscoverySelection
        {
            get
            {
                if (m_isInitialized)
                {
                    // Unlike most properties here, reading before a value is set throws even after
                    // Initialize.
                    if (m_deviceDiscoverySelection != null)
                    {
                        return m_deviceDiscoverySelection;
                    }
                    else
                    {
                        throw new Exception("m_deviceDiscoverySelection not initialized.  Set m_deviceDiscoverySelection before accessing.");
                    }
                    
                }
                else
                {
                    throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
                }
            }
            set
            {
                if (m_isInitialized)
                {
                    m_deviceDiscoverySelection = value;
                }
                else
                {
                    throw new ApplicationException("InstallManager not initialized.  Call Initialize() before accessing.");
                }
            }
        }

        /// <summary>
        /// Property should be used to handle connection state change in InstallManger.
        /// </summary>
        public IConnectionState ConnectionState { get; private set; }

        /// <summary>
        /// This is a list of NetworkDevices discovered on the network.
        /// </summary>
        public List<Installer_NetworkPrinter> DiscoveredDevices
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the the network device to install to.
        /// </summary>
        public Installer_NetworkPrinter NetworkDeviceToInstall
        {
            get
            {
                if (m_isInitialized)
                {
                    return m_networkDeviceToInstall;
                }
                else
                {
                    throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
                }
            }
            set
            {
                if (m_isInitialized)
                {
                    m_networkDeviceToInstall = value;
                }
                else
                {
                    throw new ApplicationException("InstallManager not initialized.  Call Initialize() before accessing.");
                }
            }
        }

        /// <summary>
        /// Gets or sets the cached CashedDiscoveredWifiList.
        /// </summary>
        public List<WiFiNetworkArchitecture> CashedDiscoveredWifiList
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the cached list of WiFiProfiles stored on the PC.
        /// </summary>
        public List<WiFiNetworkArchitecture> CachedPcWifiProfileList
        {
            get;
            private set;
        }

        /// <summary>
        /// This indicates whether the user is on the auto credentials page becasue of an active WiFi connection.
        /// </summary>
        public bool YouAreOnTheAutoCredentialPageBecauseOfActiveNetwork
        {
            get;
            set;
        }
 
        /// <summary>
        /// This property indicates the post install actions determined from 
        /// the device based on successful installation.
        /// </summary>
        public List<CustomerVisibleFeature> PostInstallFeaturesAvailable 
        { 
            get
            {
                if (m_isInitialized)
                {
                    // Each read updates the product's finish-screen comment as a side effect.
                    UpdateFinishScreenCommentString(m_pduManager.PostInstallFeaturesAvailable, this.ProductInfo);
                    return m_pduManager.PostInstallFeaturesAvailable;
                }
                else
                {
                    throw new Exception("InstallManager not initialized in get() for PostInstallFeaturesAvailable.  Call Initialize() before accessing.");
                }
            } 
        }

        private void UpdateFinishScreenCommentString(List<CustomerVisibleFeature> postInstallFeaturesAvailable, ProductInformationData prodInfo)
        {
            bool isInternetComponentDetected = IsInternetComponentInList(postInstallFeaturesAvailable);

            if (isInternetComponentDetected)
            {
                m_logger.LogInfo("Setting FinishScreenCommentString to strInternetConnectionWarning", LogCat.Solo);
                prodInfo.FinishScreenCommentString = m_stringLookup.GetString("strInternetConnectionWarning");
            }
            else
            {
                // Only the internet warning itself is cleared, and any other comment from the
                // config stays. A list with an internet component sets the warning; a later list
                // without one clears it again.
                if (!string.IsNullOrEmpty(prodInfo.FinishScreenCommentString))
                {
                    if (prodInfo.FinishScreenCommentString.Equals(m_stringLookup.GetString("strInternetConnectionWarning")))
                    {
                        m_logger.LogInfo("Setting FinishScreenCommentString to string.Empty", LogCat.Solo);
                        prodInfo.FinishScreenCommentString = string.Empty;
                    }
                }
            }
        }

        private bool IsInternetComponentInList(List<CustomerVisibleFeature> featureList)
        {
            // A null list counts as having no internet component. The search stops at the first
            // match.
            if (featureList != null)
            {
                foreach (CustomerVisibleFeature component in featureList)
                {
                    if (component.IsInternetComponent)
                    {
                        m_logger.LogInfo("Internet component detected: " + component.Name, LogCat.Solo);
                        return true;
                    } 
                }
            }
            return false;
        }
        
        /// <summary>
        /// This property indicates the post install actions that have been selected
        /// to be performed on the device post-install.
        /// </summary>
        public List<CustomerVisibleFeature> PostInstallFeaturesSelected 
        {
            get
            {
                if (m_isInitialized)
                {
                    return m_pduManager.PostInstallFeaturesSelected;
                }
                else
                {
                    throw new Exception("InstallManager not initialized in get() for PostInstallFeaturesSelected.  Call Initialize() before accessing.");
                }
            }
            set
            {
                if (m_isInitialized)
                {
                    m_pduManager.PostInstallFeaturesSelected = value;
                }
                else
                {
                    throw new Exception("InstallManager not initialized in set() for PostInstallFeaturesSelected.  Call Initialize() before accessing.");
                }
            }
        }

        /// <summary>
        /// This gets whether the PC firewall is currently enabled.
        /// </summary>
        public bool IsFireWallEnabled
        {
            get
            {
                if (m_isInitialized)
                {
                    return m_connectionManager.IsFireWallEnabled;
                }
                else
                {
                    throw new ApplicationException("InstallManager not initialized.  Call Initialize() before accessing.");
                }
            }
        }

        /// <summary>
        /// This gets whether the device has an IPv4 network address.
        /// </summary>
        public bool IsIPv4Available
        {
            get
            {
                if (m_isInitialized)
                {
                    return m_connectionManager.IsIPv4Available;
                }
                else
                {
                    throw new ApplicationException("InstallManager not initialized.  Call Initialize() before accessing.");
                }
            }
        }

        /// <summary>
        /// This gets whether the device has an IPv6 network address.
        /// </summary>
        public bool IsIPv6Available
        {
            get
            {
                if (m_isInitialized)
                {
                    return m_connectionManager.IsIPv6Available;
                }
                else
                {
                    throw new ApplicationException("InstallManager not initialized.  Call Initialize() before accessing.");
                }
            }
        }

        /// <summary>
        /// This gets whether the Device Discovery Thread in the Connection Manager has completed.
        /// </summary>
        public bool IsNetworkDeviceDiscoveryDone
        {
            get
            {
                if (m_isInitialized)
                {
                    return m_connectionManager.IsDeviceDiscoveryDone;
                }
                else
                {
                    throw new ApplicationException("InstallManager not initialized.  Call Initialize() before accessing.");
                }
            }
        }

        /// <summary>
        /// This gets the current Network printer port.
        /// </summary>
        public Installer_NetworkPrinterPort CurrentNetworkPrinterPort
        {
            get 
            {
                if (m_isInitialized)
                {
                    return m_connectionManager.CurrentNetworkPrinterPort;
                }
                else
                {
                    throw new ApplicationException("InstallManager not initialized.  Call Initialize() before accessing.");
                }
            }
        }

        /// <summary>
        /// On call from UI layer, sets a specific Network printer port.
        /// </summary>
        public Installer_NetworkPrinterPort ManuallySetPrinterPort
        {
            get
            {
                if (m_isInitialized)
                {
                    return m_manuallySetPrinterPort;
                }
                else
                {
                    throw new ApplicationException("InstallManager not initialized.  Call Initialize() before accessing.");
                }
            }
            set
            {
                if (m_isInitialized)
                {
                    m_manuallySetPrinterPort = value;
                }
                else
                {
                    throw new ApplicationException("InstallManager not initialized.  Call Initialize() before accessing.");
                }
            }
        }

        /// <summary>
        /// This gets the number of percent complete (0-100) for the system checks.
        /// </summary>
        public int SystemChecksPercentComplete
        {
            get
            {
                    return m_systemChecksPercentComplete;
            }
        }

        /// <summary>
        /// This gets the number of percent complete (0-100) for Plug-n-Play.
        /// </summary>
        public int PnPPercentComplete
        {
            get
            {
                if (m_isInitialized)
                {
                    return m_connectionManager.PnPPercentComplete;
                }
                else
                {
                    // m_pnpPercentComplete is returned only before Initialize. After that the
                    // connection manager's value is used even once PnP has completed.
                    return m_pnpPercentComplete;
                }
            }
        }

        /// <summary>
        /// This gets the number of percent complete (0-100) for PrepareToInstall.
        /// </summary>
        public int PrepareToInstallPercentComplete
        {
            get
            {
                if (m_isInitialized)
                {
                    if (!m_isPrepareToInstallComplete)
                    {
                        int newPercent = m_pduManager.PrepareToInstallPercentComplete;
                        // The reported value only rises. If the PDU manager says 40 after the
                        // timer has pushed the value to 45, 45 is returned. After completion the
                        // cached 100 is returned without asking the PDU manager, and before
                        // Initialize the cached value, -1 at start, is returned.
                        if (newPercent > m_prepareToInstallPercentComplete)
                        {
                            m_prepareToInstallPercentComplete = newPercent;
                        }
                        m_logger.LogInfo("Prepare to install percent complete = " + m_prepareToInstallPercentComplete, LogCat.Solo);
                        return m_prepareToInstallPercentComplete;
                    }
                }
                return m_prepareToInstallPercentComplete; 
            }
        }

        /// <summary>
        /// This gets the number of percent complete (0-100) for the Network Device Discovery process.
        /// </summary>
        public int NetworkDeviceDiscoveryPercentComplete
        {
            get
            {
                if (m_isInitialized)
                {
                    return m_connectionManager.DeviceDiscoveryPercentComplete;
                }
                else
                {
                    return m_networkDiscoveryPercentComplete;
                }
            }
        }

        /// <summary>
        /// This gets the number of percent complete (0-100) for the device installation.
        /// </summary>
        public int InstallPercentComplete
        {
            get
            {
                if (m_isInitialized)
                {
                    if (!m_isInstallComplete)
                    {
                        int newPercent = m_pduManager.InstallPercentComplete;
                        // Same rule as PrepareToInstallPercentComplete. Install resets the cached
                        // value to 0 at the start of each run.
                        if (newPercent > m_installPercentComplete)
                        {
                            m_installPercentComplete = newPercent;
                        }
                        m_logger.LogInfo("Install percent complete = " + m_installPercentComplete, LogCat.Solo);
                        return m_installPercentComplete;
                    }
                }
                return m_installPercentComplete; 
            }
        }

        /// <summary>
        /// This gets the number of percent complete (0-100) for the device cleanup.
        /// </summary>
        public int CleanupPercentComplete
        {
            get
            {
                if (m_isInitialized)
                {
                    return m_pduManager.CleanupPercentComplete;
                }
                else
                {
                    return m_cleanupPercentComplete;
                }
            }
        }

        /// <summary>
        /// This gets the number of percent complete (0-100) for the device uninstall.
        /// </summary>
        public int UninstallPercentComplete
        {
            get
            {   
                if (m_isInitialized)
                {
                    if (!m_isUninstallComplete)
                    {
                        int newPercent = m_pduManager.UninstallPercentComplete;
                        // Same rule again. Uninstall resets the cached value to 0 when it starts.
                        if (newPercent > m_uninstallPercentComplete)
                        {
                            m_uninstallPercentComplete = newPercent;
                        }
                        m_logger.LogInfo("Uninstall percent complete = " + m_uninstallPercentComplete, LogCat.Solo);
                        return m_uninstallPercentComplete;
                    }
                }
                return m_uninstallPercentComplete; 
            }
        }

        /// <summary>
        /// This gets the total bytes transfered in the last operations in mega bytes.
        /// </summary>
        public double DataTransfered
        {
            get
            {
                if (m_isInitialized)
                {
                    // Always 0 once initialized.
                    return 0;
                }
                else
                {
                    throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
                }
            }
        }

        /// <summary>
        /// This indicates whether the installer is finished with the System Checks.
        /// </summary>
        public bool IsSystemChecksComplete
        {
            get
            {
                return m_isSystemChecksComplete;
            }
        }

        /// <summary>
        /// This indicates if the installer is finished with the Prepare to Install (driver
        /// based driver installation before Plug and Play).
        /// </summary>
        public bool IsPrepareToInstallComplete
        {
            get
            {
                return m_isPrepareToInstallComplete;
            }
        }

        /// <summary>
        /// This indicates if the installer is finished with Plug and Play.
        /// </summary>
        public bool IsPnPStarted
        {
            get
            {
                return m_isPnPStarted;
            }
        }

        /// <summary>
        /// This indicates if the installer is finished with Plug and Play.
        /// </summary>
        public bool IsPnPComplete
        {
            get
            {
                return m_isPnPComplete;
            }
        }

        /// <summary>
        /// This indicates whether the installer is finished with the driver installation 
        /// and the transfer of device specific files to the local hard drive.
        /// </summary>
        public bool IsInstallComplete
        {
            get
            {
                return m_isInstallComplete;
            }
        }

        /// <summary>
        /// This indicates whether the installer is finished with the Post Install  
        /// and the configuration of the device as specified by the user.
        /// </summary>
        public bool IsPostInstallComplete
        {
            get
            {
                return m_isPostInstallComplete;
            }
        }

        /// <summary>
        /// This indicates whether the installer is finished with the Cleanup and the
        /// transfer of any data files and registry entries stored on the local hard
        /// drive to the device.
        /// </summary>
        public bool IsCleanupComplete
        {
            get
            {
                return m_isCleanupComplete;
            }
        }

        /// <summary>
        /// This indicates whether the installer is finished with the uninstallation.
        /// </summary>
        public bool IsUninstallComplete
        {
            get
            {
                return m_isUninstallComplete;
            }
        }

        /// <summary>
        /// This indicates whether the operation the InstallManager is running on a thread
        /// can be canceled.  No operation can be canceled when it is in dialog with the device.
        /// </summary>
        public bool CanCancel
        {
            get
            {
                return m_canCancel;
            }
        }

        /// <summary>
        /// Use this flag to indicate if there is a user error detected.
        /// </summary>
        public bool IsUserErrorPresent
        {
            get
            {
                return m_userErrors.IsUserErrorPresent;
            }
        }

        /// <summary>
        /// Property used to get or set the current networkModelFilter.
        /// </summary>
        public string NetworkModelFilter 
        { 
            get
            {
                if (m_isInitialized)
                {
                    return m_networkModelFilter;
                }
                else
                {
                    throw new ApplicationException("InstallManager not initialized.  Call Initialize() before accessing.");
                }
            }
            set
            {
                if (m_isInitialized)
                {
                    m_networkModelFilter = value;
                }
                else
                {
                    throw new ApplicationException("InstallManager not initialized.  Call Initialize() before accessing.");
                }
            }
        }

        /// <summary>
        /// Gets or Sets the WiFi netowrk to connect to.
        /// </summary>
        public WiFiNetworkArchitecture SelectedWifiNetwork
        {
            get
            {
                if (m_isInitialized)
                {
                    return m_selectedWifiNetwork;
                }
                else
                {
                    throw new ApplicationException("InstallManager not initialized.  Call Initialize() before accessing.");
                }
            }
            set
            {
                if (m_isInitialized)
                {
                    m_selectedWifiNetwork = value;
                }
                else
                {
                    throw new ApplicationException("InstallManager not initialized.  Call Initialize() before accessing.");
                }
            }
        }

        /// <summary>
        /// Returns true if the device being installed to has wireless hardware.
        /// </summary>
        public bool DoesDeviceHaveWireless
        {
            get 
            {
                if (m_isInitialized)
                {
                    return m_connectionManager.DoesDeviceHaveWireless;
                }
                else
                {
                    throw new ApplicationException("InstallManager not initialized.  Call Initialize() before accessing.");
                }
            }
        }

        /// <summary>
        /// Returns true if the device has one or more wired connections to the network.
        /// </summary>
        public bool IsEthernetCableConnected
        {
            get
            {
                if (m_isInitialized)
                {
                    return m_connectionManager.IsEthernetCableConnected;
                }
                else
                {
                    throw new ApplicationException("InstallManager not initialized.  Call Initialize() before accessing.");
                }
            }
        }

        /// <summary>
        /// Returns true if the device has one or more wireless connections to the network.
        /// </summary>
        public bool IsDeviceAssociatedWithWifiNetwork
        {
            get
            {
                if (m_isInitialized)
                {
                    return m_connectionManager.IsDeviceAssociatedWithWifiNetwork;
                }
                else
                {
                    throw new ApplicationException("InstallManager not initialized.  Call Initialize() before accessing.");
                }
            }
        }
        
        /// <summary>
        /// This property reports the list of VSACodes.
        /// </summary>
        public List<WirelessVSACode> VsaCodes
        {
            get
            {
                if (m_isInitialized)
                {
                    return m_vsaCodes;
                }
                else
                {
                    throw new ApplicationException("InstallManager not initialized.  Call Initialize() before accessing.");
                }
            }
            set
            {
                if (m_isInitialized)
                {
                    m_vsaCodes = value;
                }
                else
                {
                    throw new ApplicationException("InstallManager not initialized.  Call Initialize() before accessing.");
                }
            }
        }

        /// <summary>
        /// This reports the currently set localization culture.  It is used to ensure that
        /// we generate user response dialogs etc... in the proper language.
        /// </summary>
        public string CurrentLocale
        {
            get
            {
                if (m_isInitialized)
                {
                    return m_currentLocale;
                }
                else
                {
                    throw new ApplicationException("InstallManager not initialized.  Call Initialize() before accessing.");
                }
            }
            set
            {
                if (m_isInitialized)
                {
                    m_currentLocale = value;
                    // The lookup switches locale first, so the config and PDU manager reload their
                    // strings in the new locale.
                    m_stringLookup.NewLocale = value;
                    m_installerConfig.UpdateLocStrings();
                    m_pduManager.UpdateLocStrings();
                }
                else
                {
                    throw new ApplicationException("InstallManager not initialized.  Call Initialize() before accessing.");
                }
            }
        }


        /// <summary>
        /// This indicates if Smart Install is supported by the device.
        /// </summary>
        public bool IsSmartInstallSupported
        {
            get
            {
                return ProductInfo.SupportsSmartInstall;
            }
        }

        /// <summary>
        /// This indicates whether the installer is for a documentation only install.
        /// </summary>
        public bool IsDocumentationOnlyInstall 
        {
            get
            {
                return ProductInfo.DocumentationOnlyInstall;
            }
        }

        /// <summary>
        /// Public storage of the webServicesOptIn variable.
        /// </summary>
        public OptInModelType WebServicesOptInSelection 
        {
            get;
            set;
        }


        /// <summary>
        /// This indicates whether the UI layer should show Prepare to Install Content to the user.
        /// </summary>
        public bool ShowPrepareToInstallContent
        {
            get
            {
                // Requires both a defined launch item and IsReachable. InstallationInfo itself
                // must be present.
                if (m_installerConfig.InstallationInfo.PrepareToInstallContentLaunchItem.IsNotNull())
                {
                    if (m_installerConfig.InstallationInfo.PrepareToInstallContentLaunchItem.IsReachable)
                    {
                        m_logger.LogInfo("PrepareToInstall Content file is defined and is reachable.  ShowPrepareToInstallContent = true", LogCat.Solo);
                        return true;
                    }
                }
                m_logger.LogInfo("ShowPrepareToInstallContent = false", LogCat.Solo);
                return false;
            }
        }

        #region EIP-EnhancedInstaller properties

        /// <summary>
        /// This indicates whether the PC Assistant will send an installation report to IXVEVO upon successful completion.
        /// </summary>
        public bool UploadInstallReportSelection
        {
            get
            {
                return m_installData.UploadInstallReportSelection;
            }
            set
            {
                m_installData.UploadInstallReportSelection = value;
            }
        }

        /// <summary>
        /// This indicates whether users has selected "Yes" to improve their device by subscribing to IXVEVO Pony Express feature.
        /// Entering a valid email address is required, Smart Advisor does not have to be selected.
        /// If the email address is provided, the user is subscribed to Pony Express, a change needed for billions functionality.
        /// </summary>
        public bool PonyExpressSelection
        {
            get
            {
                return m_installData.PonyExpressSelection;
            }
            set
            {
                m_installData.PonyExpressSelection = value;
            }
        }

        /// <summary>
        /// This indicates that the server may have a pony express registration stored.
        /// </summary>
        public bool PonyExpressAvailable
        {
            get
            {
                return m_installData.PonyExpressAvailable;
            }
            set
            {
                m_installData.PonyExpressAvailable = value;
            }
        }
        
        #endregion

        #endregion

        #region Events

        /// <summary>
        /// This event passes along all status events from the other managers, printer drivers, etc.
        /// throughout an install session.  This event can be used by the client to provide some
        /// breach of UI to the customer during a long running operation without waiting for any
        /// individual operation (SystemChecks,Prepare to Install, etc) to complete.
        /// </summary>
        public event EventHandler StatusEvent;

        /// <summary>
        /// This event is fired when all of the system checks have completed.  The client can
        /// use this event to refresh the System Checks user interface and potentially display
        /// the ability to forward on to the next state in the installer state flow.
        /// </summary>
        public event EventHandler SystemChecksComplete;

        /// <summary>
        /// This event is fired when the Prepare to Install operation has completed.  The client can
        /// use this event to refresh any installer UI that was waiting to occur during Prepare
        /// to Install.
        /// </summary>
        public event EventHandler PrepareToInstallComplete;

        /// <summary>
        /// This event is fired when connection specific (Plug and Play) installation has begun.
        /// The client can use this event to refresh all Plug and Play and installation related
        /// UI.
        /// </summary>
        public event EventHandler PnPConnectStart;

        /// <summary>
        /// This event is fired when connection specific (Plug and Play) installation has completed.
        /// The client can use this event to refresh all Plug and Play and installation related
        /// UI.
        /// </summary>
        public event EventHandler PnPConnectComplete;

        /// <summary>
        /// This event is fired when a device with a matching Pnp device instance path
        /// has been removed after PnpConnect.
        /// The client can use this event to refresh all Plug and Play and installation related
        /// UI and take appropriate action for the event.
        /// </summary>
        public event EventHandler PnPDisconnect;

        /// <summary>
        /// This event is fired when the user has to be asked whether device sharing
        /// (network discovery) may be turned on.
        /// </summary>
        public event EventHandler GetEnableDiscoveryPermission;

        /// <summary>
        /// This event is fired when device discovery has completed.  The client can
        /// use this event to refresh the UI.
        /// </summary>
        public event EventHandler NetworkDeviceDiscoveryComplete;

        /// <summary>
        /// This event is fired when the device installation has completed.  The client can
        /// use this event to refresh the UI.
        /// </summary>
        public event EventHandler InstallComplete;

        /// <summary>
        /// This event is fired when Post Installation action have completed.  The client can
        /// use this event to refresh the UI.
        /// </summary>
        public event EventHandler PostInstallComplete;

        /// <summary>
        /// This event is fired when the Cleanup operation has completed.  The client can
        /// use this event to refresh the UI.
        /// </summary>
        public event EventHandler CleanupComplete;

        /// <summary>
        /// This event is fired when the Uninstall operation has completed.  The client can
        /// use this event to refresh the UI.
        /// </summary>
        public event EventHandler UninstallComplete;

        /// <summary>
        /// This event is fired when the wsow has completed.  The client can
        /// use this event to refresh the UI.
        /// </summary>
        public event EventHandler WsowComplete;

        #endregion

        #region Constructors

        /// <summary>
        /// This is the default constructor for the class.
        /// </summary>
        public InstallManager(ILogger logger,
                              IInstallerConfig installerConfig,
                              IInstallerEvent installerEvent,
                              IPDUManager pduManager,
                              IConnectionManager connectionManager,
                              IDiskSpace diskSpace,
                              IUserErrors userErrors,
                              ISystemChecksManager systemChecksManager,
                              IDIFxServiceClient difxServiceClient,
                              IStringLookup stringLookup,
                              IConnectionState connectionState,
                              IInstallerParams installerParams,
                              IInstallData installData,
                              IDeviceSwitchMarshaller deviceSwitchMarshaller,
                              IServiceManipulator serviceManipulator,
                              IFileManipulator fileManipulator)
        {
            m_logger = logger;
            m_installerConfig = installerConfig;
            m_installerEvent = installerEvent;
            m_pduManager = pduManager;
            m_connectionManager = connectionManager;
            m_diskSpace = diskSpace;
            m_userErrors = userErrors;
            m_systemChecksManager = systemChecksManager;
            m_difxServiceClient = difxServiceClient;
            m_stringLookup = stringLookup;
            ConnectionState = connectionState;
            m_installerParams = installerParams;
            m_installData = installData;
            m_deviceSwitchMarshaller = deviceSwitchMarshaller;
            m_serviceManipulator = serviceManipulator;
            m_fileManipulator = fileManipulator;
            // Starts false. FireShowDiscoveryEnableOverlayEvent sets it to true.
            ShowEnableDiscoveryOverlay = false;

            // Both lists start empty, so readers never see null before the first discovery.
            DiscoveredDevices = new List<Installer_NetworkPrinter>();
            CashedDiscoveredWifiList = new List<WiFiNetworkArchitecture>();
            // This instance owns m_smEvent. Initialize, Cleanup and Uninstall create its named
            // event, and Cleanup, Uninstall and Cancel close it.
            m_smEvent = new InstallerEvent(logger, installerConfig);

            m_logger.LogInfo("InstallManager started up in " + Directory.GetCurrentDirectory(), LogCat.Solo);
       }

        #endregion

        #region Public Methods

        /// <summary>
        /// Initializes the InstallManager and all subordinate managers.  This methods
        /// must be called before any other methods on the instance are called.
        /// </summary>
        [OperationContract]
        public ReturnStatusType Initialize()
        {
            m_logger.PerfReportTrace("Enter InstallManagerInitialize", true);
            m_logger.LogInfo("))) Entry.", LogCat.Solo);
            
            // Sets m_installDrive and the disk-space reference before anything asks for free
            // space. PrepareToInstall and FinishInstall read this drive.
            SetFreeSpaceReference();
            // The culture name is lower-cased, so "en-US" becomes "en-us". The CurrentLocale
            // setter is the only other writer.
            m_currentLocale = System.Threading.Thread.CurrentThread.CurrentCulture.Name.ToLowerInvariant();

            ReturnStatusType returnStatus = ReturnStatusType.NA;

            //  Initialize the subordinate managers in this application
            //  The flags/returns are used for Intrepid (BIT 8289) because the Printer Connection Manager is not needed
            //  until after PnP actually occurs.  Therefore, we don't want to hold up startup to Initialize
            //  the Connection Manager.
            if (!m_isInitialized)
            {
                // Both start as InProgress so that a missing manager counts as neither success nor
                // failure in the result rules below.
                ReturnStatusType pduReturnStatus = ReturnStatusType.InProgress;
                ReturnStatusType cmReturnStatus = ReturnStatusType.InProgress;

                if (m_pduManager != null)
                {
                    pduReturnStatus = m_pduManager.Initialize();

                    if (pduReturnStatus.Equals(ReturnStatusType.Success))
                    {
                        // A successful PDU initialization resets both relaunch flags to false and
                        // pushes them to the PDU manager. Values assigned through IsReConnect or
                        // IsWirelessReConfig before Initialize do not survive this.
                        m_isReConnect = false;
                        m_pduManager.IsReConnect = m_isReConnect;
                        m_isWirelessReConfig = false;
                        m_pduManager.IsWirelessReConfig = m_isWirelessReConfig;
                    }
                }

                if (m_connectionManager != null)
                {
                    cmReturnStatus = m_connectionManager.Initialize();

                    if (m_installerConfig.ProductInfo != null)
                    {
                        // The model list is handed over before Startup, so the network start
                        // already sees the configured models.
                        m_connectionManager.Models = m_installerConfig.ProductInfo.Models;

                        if (cmReturnStatus.Equals(ReturnStatusType.Success))
                        {
                            // The network stack is started only when the config lists a wired or
                            // wireless connection. A USB-only config keeps the plain Initialize
                            // result.
                            if (IsNetworkConnectionSpecified())
                            {
                                SetNetworkModelFilter();

                                string networkLoggerOption = m_installerParams.GetOption("NetworkLogger");
                                SdiSdkLoggingLevel loggingLevel;

                                // Matching is exact and case-sensitive. Any other value, including
                                // an empty or absent option, gives StandardLogging.
                                if (networkLoggerOption == "NoLogging")
                                {
                                    loggingLevel = SdiSdkLoggingLevel.NoLogging;
                                }
                                else if (networkLoggerOption == "DebugLogging")
                                {
                                    loggingLevel = SdiSdkLoggingLevel.DebugLogging;
                                }
                                else
                                {
                                    loggingLevel = SdiSdkLoggingLevel.StandardLogging;
                                }

                                // Startup's result replaces the Initialize result, so a failing
                                // Startup turns a successful connection manager initialization
                                // into Fail in the rules below.
                                cmReturnStatus = m_connectionManager.Startup(loggingLevel);
                            }
                        }
                    }
                }

                // Runs whatever the manager results were, so the HWFirst option reaches the PDU
                // manager even when initialization fails.
                CheckHWFirstParam();

                // Result rules: a Fail from either manager gives Fail, and two Warnings also give
                // Fail; otherwise at least one Success is needed. Pairs that match none of these,
                // for example Warning with InProgress when the connection manager is null, leave
                // returnStatus at NA and m_isInitialized false.
                if (pduReturnStatus.Equals(ReturnStatusType.Fail) ||
                    cmReturnStatus.Equals(ReturnStatusType.Fail))
                {
                    //  Return false if either fails to initialize
                    m_logger.LogInfo("One of the 'Managers' failed to initialize", LogCat.Solo);
                    returnStatus = ReturnStatusType.Fail;
                }
                else if (pduReturnStatus.Equals(ReturnStatusType.Warning) &&
                         cmReturnStatus.Equals(ReturnStatusType.Warning))
                {
                    //  Return false if entire initialization returns a warning
                    m_logger.LogInfo("All of the 'Managers' returned 'Warning' on initialize", LogCat.Solo);
                    returnStatus = ReturnStatusType.Fail;
                }
                else if (pduReturnStatus.Equals(ReturnStatusType.Success)
                         || cmReturnStatus.Equals(ReturnStatusType.Success))
                {
                    //  Otherwise, ..
                    m_logger.LogInfo("At least one of the 'Managers' returned 'Success' on initialize", LogCat.Solo);
                    
                    // This call decides between Success and Fail, but the setup below runs either
                    // way. Once this branch has run, later calls to Initialize take the
                    // already-initialized path.
                    if (m_difxServiceClient.StartServiceMarshaller(m_smEvent.CreateEvent(false, "jalrevioInstallerSMEvent")))
                    {
                        returnStatus = ReturnStatusType.Success;
                    }
                    else
                    {
                        m_logger.LogError("Could not start serviceMarshaller, returning failure", LogCat.Solo);
                        returnStatus = ReturnStatusType.Fail;
                    }
                    
                    m_userErrors.ClearErrors();

                    // Progress moves from -1 (not started) to 1. The prepare-to-install value
                    // stays at -1 until the PDU manager reports something higher.
                    m_systemChecksPercentComplete = 1;
                    m_networkDiscoveryPercentComplete = 1;
                    m_installPercentComplete = 1;
                    m_uninstallPercentComplete = 1;

                    if (m_installerConfig.IsNotNull())
                    {
                        if (m_installerConfig.InstallationInfo.IsNotNull())
                        {
                            // Creates the six worker threads. The phase methods and Cancel use
                            // these thread objects without null checks, so they require
                            // InstallationInfo to have been present here.
                            this.InitializeThreadObjects(m_installerConfig.InstallationInfo.ThreadTimeoutSeconds);
                        }
                        if (m_installerConfig.ProductInfo.IsNotNull())
                        {
                            if (m_installerConfig.ProductInfo.InstanceID.IsNotNull())
                            {
                                // This is the name of the recovery shortcut in the user's Startup
                                // folder. DoesRecoveryShortCutExist, FinishInstall and Cleanup can
                                // look for it only once it is set here.
                                m_recoveryShortCutName = "HP_" + m_installerConfig.ProductInfo.InstanceID + ".lnk";
                                m_logger.LogInfo("Recovery Shortcut name = " + m_recoveryShortCutName, LogCat.Solo);
                            }
                            // This is copied before DetermineConnectionConfiguration runs. When
                            // that method later forces ProductInfo to NoDisplay for a USB-only
                            // config, this selection keeps the configured value.
                            WebServicesOptInSelection = m_installerConfig.ProductInfo.WebServicesOptInType;
                        }
                    }
                    
                    // Must be set before the calls below. DetermineConnectionConfiguration reads
                    // ConnectionsSupported, and IsMinimumInstall and IsForcedMinimumInstall all
                    // throw while m_isInitialized is false.
                    m_isInitialized = true;

                    DetermineConnectionConfiguration();
                    IsMinimumInstall = false;
                    IsForcedMinimumInstall = false;
                    m_canCancel = true;
                }

                // Set on every first call, including ones that failed.
                ConnectionState.SetState(ConnectionStatusType.ConnectionIdle);
            }
            else
            {
                // Later calls skip all manager work and report Success. The installation ID and
                // flags below are still logged on every call.
                m_logger.LogInfo("InstallManager already Initialized", LogCat.Solo);

                returnStatus = ReturnStatusType.Success;
            }

            // Every call reads or creates the installation ID file, including calls where
            // initialization failed.
            string installationId = GetInstallationId(m_installerConfig);

            m_logger.LogInfo("InstallationId = " + installationId, LogCat.Solo);
            m_logger.InstallReportInfo("InstallationId=" + installationId);
            m_logger.LogInfo("Flag IsHWFirst = " + IsHWFirst, LogCat.Solo);
            m_logger.InstallReportInfo("HWFirst=" + IsHWFirst.ToString().ToLower());
            m_logger.LogInfo("Flag IsReLaunch = " + IsReLaunch, LogCat.Solo);
            m_logger.InstallReportInfo("ReLaunch=" + IsReLaunch.ToString().ToLower());
            m_logger.LogInfo("))) Returning: " + returnStatus, LogCat.Solo);
            m_logger.PerfReportTrace("Exit InstallManagerInitialize", true);

            return returnStatus;
        }

        /// <summary>
        /// This method allows an InstallManager client to place a user error code on the stack in
        /// the InstallManager.  This will cause the InstallManager to return a warning on some
        /// operation.  The stack position and string to display to the user will be returned to
        /// the client when a user call RetrieveUserErrorStrings().
        /// </summary>
        /// <param name="userError">User error code.</param>
        [OperationContract]
        public void SetUserError(UserError userError)
        {
            m_userErrors.SetError(userError);
            m_logger.InstallReportError(userError + " : InstallManager.SetUserError");
        }

        /// <summary>
        /// This method is used to suppress Plug-and-Play event notifications.
        /// </summary>
        /// <returns>A value from the Return Status Type enum.</returns>
        [OperationContract]
        public ReturnStatusType SuppressPnPEvents()
        {
            m_logger.LogInfo("Entry.", LogCat.Solo);
            if (m_isInitialized)
            {
                if (m_connectionManager != null)
                {
                    ReturnStatusType returnStatus = m_connectionManager.SuppressPnP();
                    m_logger.LogInfo("Returning: " + returnStatus, LogCat.Solo);
                    return returnStatus;
                }
                else
                {
                    throw new ApplicationException("Connection Manager is null.  Object not created.");
                }
            }
            else
            {
                m_logger.LogError("InstallManager not initialized.  Call Initialize() before accessing.", LogCat.Solo);
                throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
            }
        }

        /// <summary>
        /// This method is used to unsuppress Plug-and-Play event notifications.
        /// (Re-enable Plug-and-Play notifications.)
        /// </summary>
        /// <returns>A value from the Return Status Type enum.</returns>
        [OperationContract]
        public ReturnStatusType UnSuppressPnPEvents()
        {
            m_logger.LogInfo("Entry.", LogCat.Solo);
            if (m_isInitialized)
            {
                if (m_connectionManager != null)
                {
                    ReturnStatusType returnStatus = m_connectionManager.UnsuppressPnP();
                    m_logger.LogInfo("Returning: " + returnStatus, LogCat.Solo);
                    return returnStatus;
                }
                else
                {
                    throw new ApplicationException("Connection Manager is null.  Object not created.");
                }
            }
            else
            {
                m_logger.LogError("InstallManager not initialized.  Call Initialize() before accessing.", LogCat.Solo);
                throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
            }
        }

        /// <summary>
        /// Gets the profile of the WifFiAP that the PC is currently connected to, else returns null.
        /// </summary>
        /// <returns>WifFiAP that the PC is currently connected to.</returns>
        [OperationContract]
        public WiFiNetworkArchitecture GetActiveWifiProfile()
        {
            // Returns null whenever credential gathering is not allowed, without asking the
            // connection manager.
            if (AllowWirelessCredentialGathering)
            {
                return m_connectionManager.GetActiveWifiProfile();
            }
            return null;
        }

        /// <summary>
        /// Get and filter the active WiFi Profile list in WiFi manager
        /// </summary>
        /// <param name="filterWifiNetwork">Obtained after device discovery, i.e the network device PC is connected to.</param>
        [OperationContract]
        public void SetupPCWifiProfileList(WiFiNetworkArchitecture filterWifiNetwork)
        {
            List<WiFiNetworkArchitecture> filteredWifiNetworkList;
            List<WiFiNetworkArchitecture> unfilteredWifiNetworkList;

            if (AllowWirelessCredentialGathering)
            {
                // The returned list is used directly and changed in place by RemoveAll, so
                // GetAllWifiProfiles must return a non-null list.
                unfilteredWifiNetworkList = m_connectionManager.GetAllWifiProfiles();

                m_logger.LogInfo("Number of Wifi profiles before filtering: " + unfilteredWifiNetworkList.Count, LogCat.Solo);

                if (filterWifiNetwork != null)  // If no need to filter then don't enter loop
                {
                    // Drops every saved profile with the same SSID and encryption type as the
                    // network passed in, so that network is not offered again from the PC's own
                    // profiles.
                    unfilteredWifiNetworkList.RemoveAll(twfp => (twfp.AccessPointSSID == filterWifiNetwork.AccessPointSSID
                        && twfp.AccessPointEncryptionType == filterWifiNetwork.AccessPointEncryptionType));
                }
                
                //  This needs to appear AFTER the removal above.
                if (unfilteredWifiNetworkList.Count > 1)
                {
                    // Groups with more than one profile are dropped entirely, not reduced to one.
                    // For example, [A/WPA2, A/WPA2, B/WPA] gives [B/WPA].
                    var wifiProfileList = (from profile in unfilteredWifiNetworkList
                                           group profile by new { profile.AccessPointSSID, profile.AccessPointEncryptionType }
                                               into grouped
                                               where grouped.Count() == 1
                                               select grouped.First());
                    
                    CachedPcWifiProfileList = wifiProfileList.ToList();
                    m_logger.LogInfo("Number of Wifi profiles after filtering: " + CachedPcWifiProfileList.Count, LogCat.Solo);
                }
                else
                {
                    // With zero or one profile there can be no duplicates, so the list is kept as
                    // it is.
                    CachedPcWifiProfileList = unfilteredWifiNetworkList;
                }
            }
            else
            {
                // CachedPcWifiProfileList is never null after this call, even when credential
                // gathering is off.
                CachedPcWifiProfileList = new List<WiFiNetworkArchitecture>();
            }

        }
        
        /// <summary>
        /// Cheks is there is a supported device connected on a USB port on the host.
        /// </summary>
        /// <returns>True if a device is connected, false if not.</returns>
        [OperationContract]
        public bool IsSupportedDeviceConnectedOnUSB()
        {
            m_logger.LogInfo("Entry.", LogCat.Solo);
            if (m_isInitialized)
            {
                //  Return false if an instance is not supported
                if (m_connectionManager != null)
                {
                    return m_connectionManager.IsSupportedDeviceConnectedOnUSB();
                }
                return false;
            }
            else
            {
                m_logger.LogError("InstallManager not initialized.  Call Initialize() before accessing.", LogCat.Solo);
                throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
            }
        }

        /// <summary>
        /// This indicates whether a Smart Install Device is connected.
        /// </summary>
        /// <returns>True if a smart install device is connected, false if not.</returns>
        [OperationContract]
        public bool IsSmartInstallDeviceConnected(bool recheck)
        {
            // The first call, or any call with recheck, queries the device switch. Later calls
            // return the cached value. When smart install is unsupported the cache is still marked
            // valid and keeps false or its last value.
            if ((!m_isSmartInstallDeviceConnectedInitialized) || (recheck))
            {
                if (IsSmartInstallSupported)
                {
                    string uniqueVidPids = GetUniqueVidPids();
                    m_isSmartInstallDeviceConnected = m_deviceSwitchMarshaller.IsSmartInstallDeviceConnected(uniqueVidPids);
                }
                m_isSmartInstallDeviceConnectedInitialized = true;
            }
            m_logger.LogInfo("IsSmartInstallDeviceConnected = " + m_isSmartInstallDeviceConnected, LogCat.Solo);
            return (m_isSmartInstallDeviceConnected);
        }
        /// <summary>
        /// This method is used to start System Checks for the installer session.
        /// </summary>
        /// <param name="launchOnNewThread">Flag indicating whether should run on a separate thread.</param>
        /// <returns>A value from the Return Status Type enum.</returns>
        [OperationContract]
        public ReturnStatusType RunSystemChecks(bool launchOnNewThread)
        {
            m_logger.LogInfo("))) Entry.", LogCat.Solo);
            if (m_isInitialized)
            {
                m_canCancel = true;

                m_systemChecksPercentComplete = 1;
                // Reports step 1 of 100 right away, so the UI shows progress before the worker
                // thread begins.
                FireStatusEvent("SystemCheck", new StatusEventData(StatusEventType.SystemChecks, "Entry", ReturnStatusType.InProgress, false, string.Empty, string.Empty, 1, 1, 100));

                if (launchOnNewThread)
                {
                    StartThreadWatchDogTimer(StatusEventType.SystemChecks, m_defaultThreadTimeoutSeconds);
                    
                    // Same rule as in Install: a new Thread is created only after a completed run,
                    // because a finished Thread cannot be restarted.
                    if (m_isSystemChecksComplete)
                    {
                        m_isSystemChecksComplete = false;
                        m_systemChecksThread = new Thread(new ThreadStart(ThreadedRunSystemChecks));
                    }
                    m_systemChecksThread.Start();
                    m_logger.LogInfo("Returning: " + ReturnStatusType.InProgress, LogCat.Solo);
                    return ReturnStatusType.InProgress;
                }
                else
                {
                    throw new NotImplementedException("The non-threaded execution of this path is no longer supported.");
                }
            }
            else
            {
                throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
            }
        }

        /// <summary>
        /// This method is used to start Prepare to Install for the installer session.
        /// </summary>
        /// <param name="launchOnNewThread">Flag indicating whether should run on a separate thread.</param>
        /// <returns>A value from the Return Status Type enum.</returns>
        [OperationContract]
        public ReturnStatusType PrepareToInstall(bool launchOnNewThread)
        {
            m_logger.LogInfo("))) Entry.", LogCat.Solo);
            m_canCancel = true;
            if (m_isInitialized)
            {
                double currentFreeMB = m_diskSpace.GetFreeSpaceMB(m_installDrive);
                m_logger.LogInfo("Free Disk Space available (MB):  " + currentFreeMB, LogCat.Solo);

                if (launchOnNewThread)
                {
                    // Uses the prepare-to-install timeout from the config. Zero or less falls back
                    // to the default.
                    this.StartThreadWatchDogTimer(StatusEventType.PrepareToInstall, m_installerConfig.InstallationInfo.PrepareToInstallThreadTimeoutSeconds);
                    // The thread from InitializeThreadObjects is started without being re-created,
                    // so PrepareToInstall can run once per instance. A second Start throws
                    // ThreadStateException.
                    m_prepareToInstallThread.Start();
                    m_logger.LogInfo("Returning: " + ReturnStatusType.InProgress, LogCat.Solo);
                    return ReturnStatusType.InProgress;
                }
                else
                {
                    throw new NotImplementedException("The non-threaded execution of this path is no longer supported.");
                }
            }
            else
            {
                m_logger.LogError("InstallManager not initialized.  Call Initialize() before accessing.", LogCat.Solo);
                throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
            }
        }

        /// <summary>
        /// This method instructs the logic to listen for Plug and Play events related only
        /// to the connection the user has selected to use with the device.
        /// </summary>
        /// <returns>A value from the Return Status Type enum.</returns>
        [OperationContract]
        public ReturnStatusType ListenForPnPEvents()
        {
            m_logger.LogInfo("))) Entry.", LogCat.Solo);
            if (m_isInitialized)
            {
                if (m_connectionManager != null)
                {
                    // Subscribed before listening starts so that early events are forwarded.
                    SubscribeToPnPEvents();
                    ReturnStatusType returnStatus = m_connectionManager.ListenForPnPEvents();
                    m_logger.LogInfo("))) Returning: " + returnStatus, LogCat.Solo);
                    return returnStatus;
                }
                else
                {
                    throw new ApplicationException("Connection Manager is null.  Object not created.");
                }
            }
            else
            {
                m_logger.LogError("InstallManager not initialized.  Call Initialize() before accessing.", LogCat.Solo);
                throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
            }
        }

        /// <summary>
        /// This method instructs the Connection Manager to stop listening for Plug and Play events related only
        /// to the connection the user has selected to use with the device.
        /// </summary>
        /// <returns>A value from the Return Status Type enum.</returns>
        [OperationContract]
        public ReturnStatusType StopListeningForPnPEvents()
        {
            m_logger.LogInfo("))) Entry.", LogCat.Solo);
            if (m_isInitialized)
            {
                if (m_connectionManager != null)
                {
                    // Unsubscribed first, so nothing is forwarded while the connection manager
                    // stops.
                    UnSubscribeToPnPEvents();
                    ReturnStatusType returnStatus = m_connectionManager.StopListeningForPnPEvents();
                    m_logger.LogInfo("))) Returning: " + returnStatus, LogCat.Solo);
                    return returnStatus;
                }
                else
                {
                    throw new ApplicationException("Connection Manager is null.  Object not created.");
                }
            }
            else
            {
                m_logger.LogError("InstallManager not initialized.  Call Initialize() before accessing.", LogCat.Solo);
                throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
            }
        }


        /// <summary>
        /// This method instructs the logic to listen for Wsow events.
        /// </summary>
        /// <returns>A value from the Return Status Type enum.</returns>
        [OperationContract]
        public ReturnStatusType ListenForWsowEvents()
        {
            m_logger.LogInfo("))) Entry.", LogCat.Solo);

            if (m_isInitialized)
            {
                //  We will need to subscribe to Wsow events.
                SubscribeToWsowEvents();
                ReturnStatusType returnStatus = m_connectionManager.ListenForWsowEvents();
                m_logger.LogInfo("))) Returning: " + returnStatus, LogCat.Solo);

                return returnStatus;
            }
            else
            {
                m_logger.LogError("InstallManager not initialized.  Call Initialize() before accessing.", LogCat.Solo);
                throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
            }
        }

        /// <summary>
        /// This method instructs the Connection Manager to stop listening for Wsow events.
        /// </summary>
        /// <returns>A value from the Return Status Type enum.</returns>
        [OperationContract]
        public ReturnStatusType StopListeningForWsowEvents()
        {
            m_logger.LogInfo("))) Entry.", LogCat.Solo);
            if (m_isInitialized)
            {
                UnSubscribeToWsowEvents();
                ReturnStatusType returnStatus = m_connectionManager.StopListeningForWsowEvents();
                m_logger.LogInfo("))) Returning: " + returnStatus, LogCat.Solo);

                return returnStatus;
            }
            else
            {
                m_logger.LogError("InstallManager not initialized.  Call Initialize() before accessing.", LogCat.Solo);
                throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
            }
        }

        /// <summary>
        /// This method is used to initiate network device discovery once the user has specifically
        /// selected to use a wired or wireless network connection for installation.
        /// </summary>
        /// <param name="searchString">String to search on network for device.</param>
        /// <param name="inputString">String to specifically identify device on network.</param>
        /// <param name="discoveryType">Identifies type of discovery.</param>
        /// <returns>A value from the Return Status Type enum.</returns>
        [OperationContract]
        public ReturnStatusType StartNetworkDeviceDiscovery(string searchString, string inputString, DeviceDiscoveryType discoveryType)
        {
            m_logger.PerfReportTrace("Enter NetworkDeviceDiscovery", false);
            m_logger.LogInfo("))) Entry.", LogCat.Solo);
            if (m_isInitialized)
            {
                LastDeviceDiscoveryStopped = false;
                m_logger.LogInfo("  searchString = " + searchString, LogCat.Solo);
                m_logger.LogInfo("  inputString = " + inputString, LogCat.Solo);
                m_logger.LogInfo("  discoveryType = " + discoveryType, LogCat.Solo);
                m_logger.InstallReportInfo("DeviceDiscoveryStarted=" + discoveryType);
                // Subscribed before the start call so that a fast completion is not missed.
                SubscribeToNetworkDeviceDiscoveryCompleteEvents();
                return m_connectionManager.StartDeviceDiscovery(searchString,
                                                                inputString,
                                                                discoveryType);
            }
            else
            {
                m_logger.LogError("InstallManager not initialized.  Call Initialize() before accessing.", LogCat.Solo);
                throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
            }
        }

        /// <summary>
        /// This method is used to cancel an existing discovery that may be executing on the ConnectionManager thread.
        /// </summary>
        /// <returns>A value from the Return Status Type enum.</returns>
        [OperationContract]
        public ReturnStatusType StopNetworkDeviceDiscovery()
        {
            m_logger.LogInfo("))) Entry.", LogCat.Solo);
            if (m_isInitialized)
            {
                // Set before the stop call. It stays true until the next
                // StartNetworkDeviceDiscovery.
                LastDeviceDiscoveryStopped = true;
                return m_connectionManager.StopDeviceDiscovery();
            }
            else
            {
                m_logger.LogError("InstallManager not initialized.  Call Initialize() before accessing.", LogCat.Solo);
                throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
            }
        }

        /// <summary>
        /// This method returns the last list of discovered devices from a discovery operation.
        /// </summary>
        /// <returns>A list of devices discovered on the network.</returns>
        [OperationContract]
        public List<Installer_NetworkPrinter> GetDiscoveredNetworkDevices()
        {
            m_logger.LogInfo("))) Entry.", LogCat.Solo);
            if (m_isInitialized)
            {
                DiscoveredDevices = m_connectionManager.GetDiscoveredDevices();

                // Only the first result is kept in m_initialDiscoveredDevices. The list is copied,
                // but the device objects are shared.
                if (m_initialDiscoveredDevices == null)
                {
                    m_initialDiscoveredDevices = new List<Installer_NetworkPrinter>(DiscoveredDevices);
                    m_logger.LogInfo("Setting m_discoveredDevices: " + m_initialDiscoveredDevices.Count, LogCat.Device);
                }

                m_logger.LogInfo("))) DiscoveredDevices.Count = " + DiscoveredDevices.Count, LogCat.Device);
                return DiscoveredDevices;
            }
            else
            {
                m_logger.LogError("InstallManager not initialized.  Call Initialize() before accessing.", LogCat.Solo);
                throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
            }
        }

        /// <summary>
        /// This method is used to retrieve the IPv6 addresses associated with the device.
        /// </summary>
        /// <param name="networkDevice">Well known data structure for a network device.</param>
        /// <returns>A value from the Return Status Type enum.</returns>
        [OperationContract]
        public ReturnStatusType GetIPv6Addresses(Installer_NetworkPrinter networkDevice)
        {
            m_logger.LogInfo("Entry.", LogCat.Solo);
            if (m_isInitialized)
            {
                return m_connectionManager.GetIPv6Addresses(networkDevice);
            }
            else
            {
                m_logger.LogError("InstallManager not initialized.  Call Initialize() before accessing.", LogCat.Solo);
                throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
            }
        }

        /// <summary>
        /// This method is used to check the validity of an IP Address string
        /// that has been entered by the user.
        /// </summary>
        /// <param name="ipAddress">IP Address to validate</param>
        /// <returns>True if the address is valid, false if it is not.</returns>
        [OperationContract]
        public bool IsValidIPAddress(string ipAddress)
        {
            if (m_isInitialized)
            {
                return m_connectionManager.IsValidIPAddress(ipAddress);
            }
            else
            {
                // Returns false before Initialize instead of throwing, so an uninitialized
                // instance rejects every address. The other validators behave the same way.
                return false;
            }
        }

        /// <summary>
        /// This method is used to check the validity of an IPv6 Address string
        /// that has been entered by the user.
        /// </summary>
        /// <param name="ipv6Address">IP Address to validate</param>
        /// <returns>True if the address is valid, false if it is not.</returns>
        [OperationContract]
        public bool IsValidIPv6Address(string ipv6Address)
        {
            if (m_isInitialized)
            {
                return m_connectionManager.IsValidIPv6Address(ipv6Address);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// This method is used to check the validity of a hostname
        /// that has been entered by the user.
        /// </summary>
        /// <param name="hostname">Hostname to validate</param>
        /// <returns>True if the hostname is valid, false if it is not.</returns>
        [OperationContract]
        public bool IsValidIPHostname(string hostname)
        {
            if (m_isInitialized)
            {
                return m_connectionManager.IsValidIPHostname(hostname);
            }
            else
            {
                return false;
            }
        }

        [OperationContract]
        public bool IsValidMACAddress(string macAddress)
        {
            if (m_isInitialized)
            {
                return m_connectionManager.IsValidMACAddress(macAddress);
            }
            else
            {
                return false;
            }
        }
        [OperationContract]
        public string GetIPV4FromIPv6(string ipv6Address)
        {
            string ipv4Addresses = string.Empty;

            m_logger.LogInfo("Entry...GetIPV4FromIPv6 ", LogCat.Network);

            if (m_isInitialized)
            {
                // Returns an empty string when not initialized.
                ipv4Addresses = m_connectionManager.GetIPV4FromIPv6(ipv6Address);
            }

            return ipv4Addresses;
        }

        /// <summary>
        /// This method is used to establish a print path with the device once it
        /// has been found on the network and the user has selected to install to
        /// it.
        /// </summary>
        /// <param name="networkDevice">Well known data structure for a network device.</param>
        /// <returns>A value from the Return Status Type enum.</returns>
        [OperationContract]
        public ReturnStatusType BuildNetworkPrintPath(Installer_NetworkPrinter networkDevice)
        {
            m_logger.LogInfo("Entry.", LogCat.Solo);
            
            bool isDiscoveryEnabled = false;
            bool isPortSet = false;

            if (m_isInitialized)
            {
                ReturnStatusType returnStatus = ReturnStatusType.NA;
                m_logger.LogInfo("MAJOR: " + Environment.OSVersion.Version.Major + "MINOR: " + Environment.OSVersion.Version.Minor, LogCat.Solo);

                // Only OS version 6.x with a minor version of 2 or above takes the WSD path. Every
                // other version, including any other major number, uses the connection manager's
                // IP path.
                if ((Environment.OSVersion.Version.Major == 6) && (Environment.OSVersion.Version.Minor >= 2))
                {
                    // Reset on each call so a previous answer from the user is not reused.
                    IsNetworkEnabled = false;
                    EnableDiscovery = -1;

                    m_logger.LogInfo("GETTING INTO V4 LOOP", LogCat.Solo);
                    InstallWSD installWSD = new InstallWSD(m_logger);
                    string portName = string.Empty;

                    try
                    {
                        IsNetworkEnabled = installWSD.IsNetworkEnabled();

                        if (!IsNetworkEnabled)
                        {
                            m_logger.LogInfo("Device sharing is off. Waiting for user's response.", LogCat.Solo);

                            FireShowDiscoveryEnableOverlayEvent("BuildIPPrintPath", new StatusEventData(StatusEventType.EnableDiscoveryNotification));
                            
                            // Blocks this thread, checking once a second, until something outside
                            // this method changes EnableDiscovery from -1. In normal use that is
                            // the UI answering the overlay event with 0 or 1.
                            while (EnableDiscovery == -1)
                            {
                                Thread.Sleep(1000);
                            }

                            m_logger.LogInfo("Device sharing is off. Received user's response." + EnableDiscovery, LogCat.Solo);

                            // The WS-Discovery install is used only when the user agreed and
                            // EnableDiscovery succeeded. If device sharing was already on,
                            // isDiscoveryEnabled stays false and the direct-IP install below is
                            // used.
                            if (EnableDiscovery == 1)
                            {
                                isDiscoveryEnabled = installWSD.EnableDiscovery();
                                m_logger.LogInfo("Trying to enable discovery. Enabled = " + isDiscoveryEnabled, LogCat.Solo);
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        m_logger.LogError("Exception Caught: " + ex.Message, LogCat.Solo);
                        m_logger.LogError("Proceeding with Directed Address WSD Install", LogCat.Solo);
                        // Any failure while checking or enabling sharing counts as "No", and the
                        // install continues with the device's IP address.
                        EnableDiscovery = 0;
                    }

                    // A device known only by IPv6 gets an IPv4 address derived from its IPv6
                    // addresses before the port is built.
                    if (string.IsNullOrEmpty(networkDevice.IPv4Address))
                    {
                        if (!string.IsNullOrEmpty(networkDevice.IPv6Addresses))
                        {
                            networkDevice.IPv4Address = GetIPV4FromIPv6(networkDevice.IPv6Addresses);
                        }
                    }
                    
                    if (!isDiscoveryEnabled)
                    {
                        m_logger.LogInfo("WSD Install with Direct IP.", LogCat.Solo);
                        // The call fills portName through ref. The new port uses portName only
                        // when the call reports success.
                        isPortSet = installWSD.InstallDeviceSharingOff(networkDevice.IPv4Address, networkDevice.HardwareAddress, string.Empty, ref portName);
                    }
                    else
                    {
                        m_logger.LogInfo("WSD Install with WS Discovery.", LogCat.Solo);
                        isPortSet = installWSD.InstallDeviceSharingOn(networkDevice.IPv4Address, networkDevice.HardwareAddress, string.Empty, ref portName);
                    }

                    if (isPortSet)
                    {
                        Installer_NetworkPrinterPort newPort = new Installer_NetworkPrinterPort();
                        newPort.HostNameOrIPAddress = networkDevice.IPv4Address;
                        newPort.PortName = portName;
                        // Stores the WSD port where the shared code below, ThreadedInstall and
                        // FinishInstall all read it.
                        m_connectionManager.CurrentNetworkPrinterPort = newPort;
                        
                        returnStatus = ReturnStatusType.Success;
                    }
                    else
                        returnStatus = ReturnStatusType.Fail;
                }
                else
                {
                    returnStatus = m_connectionManager.BuildIPPrintPath(networkDevice);
                }

                if (returnStatus.Equals(ReturnStatusType.Success))
                {
                    // The PDU manager gets the port and device only on success, so a failed
                    // attempt leaves its previous values in place.
                    m_pduManager.PrinterPort = m_connectionManager.CurrentNetworkPrinterPort;
                    m_pduManager.NetworkPrinter = networkDevice;
                }
                else
                {
                    // Warning and every other non-Success result from the connection manager
                    // become Fail here.
                    returnStatus = ReturnStatusType.Fail;
                }

                m_logger.LogInfo("Returning: " + returnStatus, LogCat.Solo);
                
                return returnStatus;
            }
            else
            {
                m_logger.LogError("InstallManager not initialized.  Call Initialize() before accessing.", LogCat.Solo);
                throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
            }
        }
            
        /// <summary>
        /// DEPRECATED
        /// This method is used to run WSow for a device that supports WSow.  The theroy
        /// here is that originally the assumption was that if WSow was run from a device that supported WSow
        /// then the available Access Point would be running in WSow mode.
        /// We later discovered that this is not the case.  
        /// DEPRECATED:  It is no longer used.
        /// </summary>
        [OperationContract]
        public bool DoWirelessSetupOfWireless()
        {
            AlreadyTriedWsow = true;

            if (m_isInitialized)
            {
                return m_connectionManager.DoWirelessSetupOfWireless();
            }
            else
            {
                m_logger.LogError("InstallManager not initialized.  Call Initialize() before accessing.", LogCat.Solo);
                throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
            }
        }

        /// <summary>
        /// This method is used to determine when the PC has disconnected from WSow and 
        /// reconnected to the wireless network.
        /// </summary>
        [OperationContract]
        public bool IsPcReconnectedToNetwork()
        {
            if (m_isInitialized)
            {
                return m_connectionManager.IsPcReconnectedToNetwork();
            }
            else
            {
                m_logger.LogError("InstallManager not initialized.  Call Initialize() before accessing.", LogCat.Solo);
                throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
            }
        }

        /// <summary>
        /// This method is used to run the prerequisite conditinos to a
        /// Wireless Setup of Wireless connection.  It is used to connect
        /// the Wireless device to the PC.  This must be called before
        /// the system presents a UI requesting insertion of a USB Device
        /// in order to prime the OS to properly respond to the connection
        /// of the device.  NOTE:  This method disables the network connection
        /// on the device and should no longer be called on the thread that
        /// is reporting status to the UI.
        /// </summary>
        /// <returns>True if all prerequisiteds were met, false if not.</returns>
        [OperationContract]
        public bool WsowPrerequisitesMet()
        {
            if (m_isInitialized)
            {
                bool result = m_connectionManager.WsowPrerequisitesMet();
                m_logger.InstallReportInfo("WSOWPrerequisitesMet=" + result);
                return result;
            }
            else
            {
                m_logger.LogError("InstallManager not initialized.  Call Initialize() before accessing.", LogCat.Solo);
                throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
            }
        }

        /// <summary>
        /// This method is used to return the ssid of the Access Point the device
        /// is connected to after a WsowPrerequisitesMet() attempt.
        /// </summary>
        /// <returns>SSID of the Access Point the device is connected to.</returns>
        public string WsowApFoundSsid
        {
            get 
            {
                if (m_isInitialized)
                {
                    return m_connectionManager.WsowApFoundSsid;
                }
                else
                {
                    m_logger.LogError("InstallManager not initialized.  Call Initialize() before accessing.", LogCat.Solo);
                    throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
                }
            }
        }

        /// <summary>
        /// Returnes the name of the Access Point the device found in it's WSow
        /// configuration mode.  This is the name of the device's Access Point.
        /// </summary>
        public WsowApInfo WsowApFound
        {
            get
            {
                if (m_isInitialized)
                {
                    return m_connectionManager.WsowApFound;
                }
                else
                {
                    m_logger.LogError("InstallManager not initialized.  Call Initialize() before accessing.", LogCat.Solo);
                    throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
                }
            }
        }

        /// <summary>
        /// This is the (one of potential many) wifi profiles the connection manager
        /// selected for use in a WSow setup.  This is the active PC network.
        /// </summary>
        public WiFiNetworkArchitecture WsowPreqPcWifiNetwork
        {
            get
            {
                if (m_isInitialized)
                {
                    return m_connectionManager.WsowPreqPcWifiNetwork;
                }
                else
                {
                    m_logger.LogError("InstallManager not initialized.  Call Initialize() before accessing.", LogCat.Solo);
                    throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
                }
            }
        }

        /// <summary>
        /// This gets the network device attributes after WSow.
        /// </summary>
        public Installer_NetworkPrinter WsowDeviceNetworkAttributes
        {
            get
            {
                if (m_isInitialized)
                {
                    return m_connectionManager.WsowDeviceNetworkAttributes;
                }
                else
                {
                    m_logger.LogError("InstallManager not initialized.  Call Initialize() before accessing.", LogCat.Solo);
                    throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
                }
            }
        }

        /// <summary>
        /// Retrieves the device.
        /// </summary>
        [OperationContract]
        public Installer_NetworkPrinter SearchForMatchingDevice(int numberOfRetries, Installer_NetworkPrinter networkDevice, string searchString)
        {
            if (m_isInitialized)
            {
                // When the device's own access point was found and a station is connected to it,
                // the search uses 2 retries and numberOfRetries is ignored.
                if (m_connectionManager.WsowApFound != null)
                {
                    if (m_connectionManager.WsowApFound.StaConnected)
                    {
                        return (m_connectionManager.SearchForMatchingDevice(2, networkDevice, searchString));
                    }
                }
                
                return (m_connectionManager.SearchForMatchingDevice(numberOfRetries, networkDevice, searchString));
            }
            else
            {
                m_logger.LogError("InstallManager not initialized.  Call Initialize() before accessing.", LogCat.Solo);
                throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
            }
        }

        /// <summary>
        /// This method is used to initiate installation of the device.
        /// </summary>
        /// <param name="launchOnNewThread">Flag indicating whether should run on a separate thread.</param>
        /// <param name="networkPrinter">If no network printer is set the instance will install to USB.</param>
        /// <returns>A value from the Return Status Type enum.</returns>
        [OperationContract]
        public ReturnStatusType Install(bool launchOnNewThread, Installer_NetworkPrinter networkPrinter)
        {
            m_logger.LogInfo("))) Entry.", LogCat.Solo);

            m_canCancel = true;

            if (m_isInitialized)
            {
                ReturnStatusType returnStatus = ReturnStatusType.Success;
                // Progress restarts at 0. The getter only ever raises the cached value, so this
                // reset keeps a previous run's value from carrying over.
                m_installPercentComplete = 0;
                StatusEventData installStatus = new StatusEventData(StatusEventType.Install, string.Empty, ReturnStatusType.InProgress, false, string.Empty, string.Empty, 0, 0, 0);
                FireStatusEvent("Install", installStatus);

                //  Set-up to the correct connection
                m_logger.LogInfo("Shutting down the service marshaller.", LogCat.Solo);
                // The marshaller started by Initialize is shut down before installing. Cleanup and
                // Uninstall start it again.
                m_difxServiceClient.ShutDownServiceMarshaller();

                //  If the user chose a connection use it.  This overrides the connection type flow decision.
                if (!ConnectionSelection.Equals(DeviceConnectionType.None))
                {
                    //  This is used to set the connection type if the user plugs in
                    //  the device in the middle of the Installer session.
                    m_pduManager.ConnectionSelection = ConnectionSelection;
                }

                m_logger.LogInfo("InstallManager.Install Connection Selection: " + ConnectionSelection, LogCat.Device);

                // The PDU manager's IsReConnect is taken from whether install data exists, not
                // from the IsReConnect property.
                m_pduManager.IsReConnect = IsReLaunch;
                m_pduManager.IsWirelessReConfig = IsWirelessReConfig;
                
                if (IsSmartInstallSupported)
                {
                    if (ConnectionSelection.Equals(DeviceConnectionType.WiredNetwork)||
                        ConnectionSelection.Equals(DeviceConnectionType.Wireless))
                    {
                        // m_stopDSServiceForNetwork is true by default. ThreadedPrepareToInstall
                        // or EvaluateSystemChecks set it to whether the service was not running
                        // when they checked.
                        if (m_stopDSServiceForNetwork)
                        {
                            // Switched to manual start first, so the service is not started again
                            // automatically at the next boot.
                            m_serviceManipulator.ModifyStartupMode(deviceSwitchServiceName, ServiceStartMode.Manual);
                            m_serviceManipulator.StopService(deviceSwitchServiceName, 30, 10);
                        }
                    }
                }

                // Replaces any device set earlier through NetworkDeviceToInstall. A null device
                // means a USB install.
                m_networkDeviceToInstall = networkPrinter;
                
                if (m_networkDeviceToInstall.IsNotNull())
                {
                    m_logger.LogInfo("Installing to Network Device: "
                                        + networkPrinter.ModelName
                                        + " IPv4Address: "
                                        + networkPrinter.IPv4Address
                                        + " HostName: "
                                        + networkPrinter.HostName
                                        + " HardwareAddress: "
                                        + networkPrinter.HardwareAddress
                                        + " DomainName: "
                                        + networkPrinter.DomainName, 
                                        LogCat.NetworkDevice);
                }

                if (m_manuallySetPrinterPort != null)
                {
                    m_pduManager.PrinterPort = m_manuallySetPrinterPort;
                }

                if (launchOnNewThread)
                {
                    // The watchdog starts before the thread, so a hang in the worker's first steps
                    // is covered. A configured timeout of zero or less falls back to the default.
                    StartThreadWatchDogTimer(StatusEventType.Install, m_installerConfig.InstallationInfo.InstallThreadTimeoutSeconds);
                    // A Thread object can be started only once. After a completed install a new
                    // one is created; otherwise the one made by InitializeThreadObjects is
                    // started. Calling again before InstallComplete has fired starts the same
                    // Thread twice, and Thread.Start throws ThreadStateException.
                    if (m_isInstallComplete)
                    {
                        m_isInstallComplete = false;
                        m_installThread = new Thread(new ThreadStart(ThreadedInstall));
                    }
                    m_installThread.Start();
                    returnStatus = ReturnStatusType.InProgress;
                }
                else
                {
                    throw new NotImplementedException("The non-threaded execution of this path is no longer supported.");
                }

                return returnStatus;

            }
            else
            {
                throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
            }
        }

        /// <summary>
        /// This method will cause the InstallManager to call the FinishInstall method on
        /// the PDU Manager and the Disconnect method on the Connect Manager.
        /// </summary>
        private void FinishInstall() 
        {
            m_logger.LogInfo("Entry.", LogCat.Solo);

            if (m_isInitialized)
            {
                if (m_connectionManager != null && m_pduManager != null)
                {
                    // The opt-in selection is copied into install data before CreateData writes
                    // the file.
                    m_installData.WebServicesOptInSelection = WebServicesOptInSelection;
                    m_logger.InstallReportInfo("WebServicesOptInSelection=" + WebServicesOptInSelection);
                    
                    if (m_connectionManager.CurrentNetworkPrinterPort != null)
                    {
                        m_logger.LogInfo("Setting PrinterPortName in m_installData: " + m_connectionManager.CurrentNetworkPrinterPort.PortName, LogCat.Solo);
                        m_installData.PrinterPortName = m_connectionManager.CurrentNetworkPrinterPort.PortName;
                    }

                    if (m_installerConfig.ProductInfo != null)
                    {
                        m_logger.LogInfo("Setting ProductName in m_installData: " + ProductInfo.ProductName, LogCat.Solo);
                        m_installData.ProductName = ProductInfo.ProductName;
                    }

                    //  The installdata file must be created before the finish install or the data in it will be lost.
                    m_installData.CreateData(m_connectionManager.CurrentConnection, 
                                             m_networkDeviceToInstall, 
                                             m_connectionManager.CurrentPrinterUSBPortName,
                                             m_pduManager.PrinterFriendlyName);
                    // Reads back the file just written, so GetLastInstallPrinterFriendlyName
                    // returns this install's name.
                    m_installData.SetupReadData(m_installData.InstallDataFileName);
                    //HS-800: BIT 513: SI - Enable update on Device from the computer it has been installed
                    m_pduManager.DisableSNP(m_installData.GetLastInstallPrinterFriendlyName());
                }

                // Only sessions with no supported connection shut the marshaller down here.
                if (!HasConnections)
                {
                    m_logger.LogInfo("Shutting down the service marshaller.", LogCat.Solo);
                    m_difxServiceClient.ShutDownServiceMarshaller();
                }

                Shortcut readyShortcut = new Shortcut(m_logger, m_fileManipulator);

                if (m_recoveryShortCutName.IsNotNull())
                {
                    m_logger.LogInfo("Deleting Recovery Shortcut named: " + m_recoveryShortCutName, LogCat.Solo);
                    // Once install data is saved the recovery shortcut is removed, so
                    // IsForcedUninstall no longer finds it at the next start.
                    readyShortcut.DeleteShortcut(Environment.GetFolderPath(Environment.SpecialFolder.Startup), m_recoveryShortCutName, 0);
                }

                if (m_pduManager != null)
                {
                    //  Then, call PDU Manager Finish Install to perform cleanup and call the printer driver
                    //  to complete install operations.
                   m_pduManager.FinishInstall();
                }

                if (m_connectionManager != null)
                {
                    //  Finally, shutdown the connection manager.
                    m_connectionManager.Shutdown();
                }

                double currentFreeMB = m_diskSpace.GetFreeSpaceMB(m_installDrive);
                m_logger.LogInfo("Free Disk Space available (MB):  " + currentFreeMB, LogCat.Solo);
            }
            else
            {
                throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
            }
        }

        /// <summary>
        /// This method is used to initiate installation of a component for the device.
        /// </summary>
        /// <param name="launchOnNewThread">Flag indicating whether should run on a separate thread.</param>
        /// <returns>A value from the Return Status Type enum.</returns>
        [OperationContract]
        public ReturnStatusType PostInstall(bool launchOnNewThread)
        {
            m_logger.LogInfo("))) Entry.", LogCat.Solo);

            // Cleared here and set back to true only when the worker thread finishes.
            m_canCancel = false;
            ReturnStatusType returnStatus;

            if (m_isInitialized)
            {
                if (m_connectionManager.IsNotNull())
                {
                    // Copies the USB port name and current connection into the PDU manager before
                    // the thread starts. The worker does not read them from the connection
                    // manager.
                    m_pduManager.USBPortName = m_connectionManager.CurrentPrinterUSBPortName;
                    m_pduManager.CurrentConnection = m_connectionManager.CurrentConnection;
                }

                if (launchOnNewThread)
                {
                    // No watchdog is started for this phase, and the thread object is never
                    // re-created, so PostInstall runs once per instance.
                    m_postInstallThread.Start();
                    returnStatus = ReturnStatusType.InProgress;
                }
                else
                {
                    throw new NotImplementedException("The non-threaded execution of this path is no longer supported.");
                }
            }
            else
            {
                m_logger.LogError("InstallManager not initialized in PostInstall().  Call Initialize() before accessing.", LogCat.Solo);
                throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
            }

            m_logger.LogInfo("Returning: " + returnStatus, LogCat.Solo);
            return returnStatus;
        }

        /// <summary>
        /// This method is used to initiate cleaning up and transfer of device specific files to the device.
        /// </summary>
        /// <param name="launchOnNewThread">Flag indicating whether should run on a separate thread.</param>
        /// <returns>A value from the Return Status Type enum.</returns>
        [OperationContract]
        public ReturnStatusType Cleanup(bool launchOnNewThread)
        {
            m_logger.LogInfo("))) Entry.", LogCat.Solo);

            m_canCancel = false;
            if (m_isInitialized)
            {
                Shortcut  readyShortcut = new Shortcut(m_logger, m_fileManipulator);
                
                //  This may be necessary in the event of various kinds of errors.
                if (m_recoveryShortCutName.IsNotNull())
                {
                    readyShortcut.DeleteShortcut(Environment.GetFolderPath(Environment.SpecialFolder.Startup), m_recoveryShortCutName, 0);
                }

                m_cleanupPercentComplete = 0;
                m_logger.LogInfo("Starting up Service Marshaller.", LogCat.Solo);

                ReturnStatusType returnStatus;

                // The marshaller is needed again because Install shut it down. ThreadedCleanup
                // shuts it down when it finishes.
                if (m_difxServiceClient.StartServiceMarshaller(m_smEvent.CreateEvent(false, "jalrevioInstallerSMEvent")))
                {
                    if (launchOnNewThread)
                    {
                        // The watchdog uses the install timeout from the config, since there is no
                        // cleanup-specific one.
                        this.StartThreadWatchDogTimer(StatusEventType.Cleanup, m_installerConfig.InstallationInfo.InstallThreadTimeoutSeconds);
                        m_cleanupThread.Start();
                        returnStatus = ReturnStatusType.InProgress;
                    }
                    else
                    {
                        throw new NotImplementedException("The non-threaded execution of this path is no longer supported.");
                    }
                }
                else
                {
                    m_logger.LogError("Could not start serviceMarshaller, returning failure", LogCat.Solo);
                    returnStatus = ReturnStatusType.Fail;
                    // Raised directly so a client waiting for CleanupComplete still gets it when
                    // no thread is started.
                    FireCleanupCompleteEvent("Cleanup", new CompletionEventData(StatusEventType.Cleanup, returnStatus));
                }

                // Runs right after the thread starts, not after it finishes, so both events are
                // closed while cleanup may still be running.
                m_smEvent.CloseEvent();
                m_installerEvent.CloseEvent();

                m_logger.LogInfo("Returning: " + returnStatus, LogCat.Solo);
                return returnStatus;
            }
            else
            {
                m_logger.LogError("InstallManager not initialized.  Call Initialize() before accessing.", LogCat.Solo);
                throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
            }
        }

        /// <summary>
        /// This method is used to uninstall the USB SOW IO streaming print queue.
        /// </summary>
        /// <returns>A value from the Return Status Type enum.</returns>
        [OperationContract]
        public ReturnStatusType UninstallUSBSOWPrintQueue()
        {
            // Reports fixed steps of 30, 60, 90 and 95 out of 100 and never reaches 100 here.
            FireStatusEvent(null, new StatusEventData(StatusEventType.UninstallPrintQueues, "", ReturnStatusType.InProgress, false, "", "", 1, 30, 100));
            string usbsowioPortName = m_connectionManager.CurrentPrinterUSBPortName;
            ReturnStatusType localStatus = m_pduManager.UninstallUSBSOWPrinter(usbsowioPortName);
            m_logger.LogInfo("))) UninstallUSBSOWPrinter: " + localStatus, LogCat.Solo);
            FireStatusEvent(null, new StatusEventData(StatusEventType.UninstallPrintQueues, "", ReturnStatusType.InProgress, false, "", "", 1, 60, 100));
            localStatus = m_connectionManager.RemoveUSBSOWIOStack();
            FireStatusEvent(null, new StatusEventData(StatusEventType.UninstallPrintQueues, "", ReturnStatusType.InProgress, false, "", "", 1, 90, 100));
            m_logger.LogInfo("))) RemoveUSBSOWIOStack: " + localStatus, LogCat.Solo);
            // Makes the next ThreadedInstall restart the spooler before installing.
            m_printerUninstalledRestartSpoolerBeforeInstall = true;
            FireStatusEvent(null, new StatusEventData(StatusEventType.UninstallPrintQueues, "", ReturnStatusType.InProgress, false, "", "", 1, 95, 100));
            // Always returns Success. The results of the two removal calls are only logged.
            return ReturnStatusType.Success;
        }

        /// <summary>
        /// This method is used to uninstall the PrintQueues.
        /// </summary>
        /// <returns>A value from the Return Status Type enum.</returns>
        [OperationContract]
        public ReturnStatusType UninstallPrintQueues()
        {
            FireStatusEvent(null, new StatusEventData(StatusEventType.UninstallPrintQueues, "", ReturnStatusType.InProgress, false, "", "", 1, 30, 100));
            ReturnStatusType localStatus = m_pduManager.UninstallPrintQueues();
            m_logger.LogInfo("))) UninstallPrintQueues: " + localStatus, LogCat.Solo);
            FireStatusEvent(null, new StatusEventData(StatusEventType.UninstallPrintQueues, "", ReturnStatusType.InProgress, false, "", "", 1, 60, 100));
            FireStatusEvent(null, new StatusEventData(StatusEventType.UninstallPrintQueues, "", ReturnStatusType.InProgress, false, "", "", 1, 90, 100));
            m_printerUninstalledRestartSpoolerBeforeInstall = true;
            FireStatusEvent(null, new StatusEventData(StatusEventType.UninstallPrintQueues, "", ReturnStatusType.InProgress, false, "", "", 1, 95, 100));
            return ReturnStatusType.Success;
        }

        /// <summary>
        /// This method is used to initiate uninstallation of the device.
        /// </summary>
        /// <param name="launchOnNewThread">Flag indicating whether should run on a separate thread.</param>
        /// <returns>A value from the Return Status Type enum.</returns>
        [OperationContract]
        public ReturnStatusType Uninstall(bool launchOnNewThread)
        {
            m_logger.LogInfo("))) Entry.", LogCat.Solo);

            m_logger.InstallReportInfo("Uninstall=true");
            // Cleared during uninstall. The synchronous path below sets it back, and the threaded
            // path does so in ThreadedUninstall.
            m_canCancel = false;

            if (m_isInitialized)
            {
                m_uninstallPercentComplete = 0;
                ReturnStatusType pduUninstallReturnStatus;

                if (m_difxServiceClient.StartServiceMarshaller(m_smEvent.CreateEvent(false, "jalrevioInstallerSMEvent")))
                {
                    if (launchOnNewThread)
                    {
                        StartThreadWatchDogTimer(StatusEventType.Uninstall, m_installerConfig.InstallationInfo.InstallThreadTimeoutSeconds);
                        m_uninstallThread.Start();
                        pduUninstallReturnStatus = ReturnStatusType.InProgress;
                    }
                    else
                    {
                        // In the synchronous path the PDU manager uninstalls first, then the
                        // connection manager. A connection manager Fail gives Fail, PDU Success
                        // with connection manager Warning gives Warning, and otherwise the PDU
                        // result stands. For example, PDU Warning with connection manager Success
                        // stays Warning.
                        pduUninstallReturnStatus = m_pduManager.Uninstall();

                        ReturnStatusType cmUninstallReturnStatus = m_connectionManager.Uninstall();
                        
                        if (cmUninstallReturnStatus == ReturnStatusType.Fail)
                        {
                            m_logger.LogWarning("ConnectEngine Uninstall returned Error, setting rst to FinishFailError", LogCat.Solo);
                            pduUninstallReturnStatus = ReturnStatusType.Fail;
                        }
                        else if (pduUninstallReturnStatus == ReturnStatusType.Success &&
                                 cmUninstallReturnStatus == ReturnStatusType.Warning)
                        {
                            m_logger.LogWarning("ConnectEngine Uninstall returned Warning, setting rst to FinishFailWarning", LogCat.Solo);
                            pduUninstallReturnStatus = ReturnStatusType.Warning;
                        }

                        FireUninstallCompleteEvent("Uninstall", new CompletionEventData(StatusEventType.Uninstall, pduUninstallReturnStatus));
                        m_canCancel = true;

                        m_logger.LogInfo("Shutting down the service marshaller.", LogCat.Solo);
                        m_difxServiceClient.ShutDownServiceMarshaller();
                    }
                }
                else
                {
                    m_logger.LogError("Could not start serviceMarshaller, returning failure", LogCat.Solo);
                    pduUninstallReturnStatus = ReturnStatusType.Fail;
                    // Raised here too, so waiting clients always get UninstallComplete, which also
                    // deletes the install data file.
                    FireUninstallCompleteEvent("Uninstall", new CompletionEventData(StatusEventType.Uninstall, pduUninstallReturnStatus));
                }

                m_smEvent.CloseEvent();
                m_installerEvent.CloseEvent();

                m_logger.LogInfo("Returning: " + pduUninstallReturnStatus, LogCat.Solo);
                return pduUninstallReturnStatus;
            }
            else
            {
                m_logger.LogError("InstallManager not initialized.  Call Initialize() before accessing.", LogCat.Solo);
                throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
            }
        }

        /// <summary>
        /// This method removes all the USB end points from the device.
        /// </summary>
        /// <returns>A value from the Return Status Type enum.</returns>
        [OperationContract]
        public ReturnStatusType RemoveAllUSBEndPoints()
        {
            m_logger.LogInfo("))) Entry.", LogCat.Solo);
            ReturnStatusType status = m_connectionManager.RemoveAllUSBEndPoints();
            m_logger.LogInfo("))) Returning: " + status, LogCat.Solo);
            return status;
        }

        /// <summary>
        /// This method removes the print end points from the device. It is used by scan instances with smart install to hide
        /// print capabilities during a scan install
        /// </summary>
        /// <returns>A value from the Return Status Type enum.</returns>
        [OperationContract]
        public ReturnStatusType RemovePrintEndPointsForSmartInstall()
        {
            m_logger.LogInfo("))) Entry.", LogCat.Solo);
            ReturnStatusType status = m_connectionManager.RemovePrintEndPointsForSmartInstall();
            m_logger.LogInfo("))) Returning: " + status, LogCat.Solo);
            return status;
        }

        /// <summary>
        /// This method should be called whenever the InstallManager requests that a status
        /// event be sent to its client. This method is used to get the title associated with
        /// the user message string.
        /// </summary>
        /// <returns>A user error string.</returns>
        [OperationContract]
        public string GetUserErrorTitle()
        {
            m_logger.LogInfo("Entry.", LogCat.Solo);
            return m_userErrors.GetErrorTitle();
        }

        /// <summary>
        /// This method should be called whenever the InstallManager requests that a status
        /// event be sent to its client. This method is used to retrieve the list of the user message 
        /// strings that were placed on a stack during InstallManager execution.  The last string
        /// in the list is the latest in time.
        /// </summary>
        /// <returns>A user error string.</returns>
        [OperationContract]
        public List<string> GetUserErrors()
        {
            m_logger.LogInfo("Entry.", LogCat.Solo);
            return m_userErrors.GetErrorStrings();
        }

        /// <summary>
        /// This method is used to remove user errors from the stack.
        /// </summary>
        [OperationContract]
        public void ClearUserErrors()
        {
            m_logger.LogInfo("Entry.", LogCat.Solo);
            m_userErrors.ClearErrors();
        }
        
        /// <summary>
        /// This method is used to initiate a reboot of the system.
        /// </summary>
        /// <param name="delaySeconds">Time to delay in seconds before performing reboot.</param>
        /// <returns>A value from the Return Status Type enum.</returns>
        [OperationContract]
        public ReturnStatusType RebootNow(uint delaySeconds)
        {
            m_logger.LogInfo("))) Entry.", LogCat.Solo);
            if (m_isInitialized)
            {
                try
                {
                    // For a 30-second delay this builds "/r /d p:4:2 /t 30", where /r restarts and
                    // /t sets the delay. Success means only that the ShutDown process was started.
                    StringBuilder rebootParams = new StringBuilder(@"/r /d p:4:2 /t ");
                    rebootParams.Append(delaySeconds.ToString());
                    
                    Process.Start(@"ShutDown", rebootParams.ToString());

                    return ReturnStatusType.Success;
                }
                catch (Exception ex)
                {
                    m_logger.LogError("Exception Caught: " + ex.Message, LogCat.Solo);
                    return ReturnStatusType.Fail;
                }
            }
            else
            {
                throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
            }
        }

        /// <summary>
        /// This method is used to cancel an InstallManager operation that may be executing on this thread
        /// or one of the other threads that the InstallManager has spawned.
        /// </summary>
        /// <returns>A value from the Return Status Type enum.</returns>
        [OperationContract]
        public ReturnStatusType Cancel()
        {
            m_logger.LogError("))) Cancel Initiated...", LogCat.Solo);

            // The install report records Fail when a user error is already set and UserCancel
            // otherwise. This is written before the cancel is attempted, even on an instance that
            // is not initialized.
            if (m_userErrors.IsUserErrorPresent)
            {
                m_logger.InstallReportInfo("InstallStatus=" + ReturnStatusType.Fail);
            }
            else
            {
                m_logger.InstallReportInfo("InstallStatus=UserCancel");
            }

            // Makes the next completion event that calls CheckForCancel report Canceled instead of
            // its own status.
            m_isCancelInProgress = true;

            ReturnStatusType status = ReturnStatusType.Success;

            if (m_isInitialized)
            {
                try
                {
                    m_logger.LogInfo("Shutting down the service marshaller.", LogCat.Solo);
                    m_difxServiceClient.ShutDownServiceMarshaller();
                    m_logger.LogInfo("Done shutting down the service marshaller.", LogCat.Solo);

                    // Uninstall sessions and sessions with existing install data skip the
                    // connection manager cancel.
                    if (IsUninstall || IsReLaunch)
                    {
                        m_logger.LogInfo("Do not call Connection Manager Cancel in the IsUninstall or IsReConnect case.", LogCat.Solo);
                    }
                    else
                    {
                        if (m_connectionManager != null)
                        {
                            m_logger.LogInfo("Issuing Cancel to Connection Manager.", LogCat.Solo);
                            m_connectionManager.Cancel();
                        }
                        m_logger.LogInfo("Done with Connection Manager Cancel.", LogCat.Solo);
                    }

                    m_logger.LogInfo("Starting check for active threads to stop.", LogCat.Solo);
                    // Both timers are stopped before any thread is aborted, so the watchdog cannot
                    // abort the same phase a second time or raise a second Fail completion.
                    StopStatusEventUpdateTimer();
                    StopThreadWatchDogTimer();
                    // Each abort also raises that phase's completion event with Fail.
                    // CheckForCancel turns only the first of these into Canceled, because it
                    // clears the flag. The thread fields are read without null checks, so Cancel
                    // requires InitializeThreadObjects to have run.
                    if (m_systemChecksThread.IsAlive)
                    {
                        this.AbortThread(StatusEventType.SystemChecks);
                    }

                    if (m_prepareToInstallThread.IsAlive)
                    {
                        this.AbortThread(StatusEventType.PrepareToInstall);
                    }

                    if (m_installThread.IsAlive)
                    {
                        this.AbortThread(StatusEventType.Install);
                    }

                    if (m_postInstallThread.IsAlive)
                    {
                        this.AbortThread(StatusEventType.PostInstall);
                    }

                    // Cleanup and uninstall are never aborted. Cancel returns Fail here without
                    // closing the events, and the phases aborted above stay aborted.
                    if (m_cleanupThread.IsAlive)
                    {
                        m_logger.LogInfo("Can not Cancel while cleanup thread is active.", LogCat.Solo);
                        return ReturnStatusType.Fail;
                    }

                    if (m_uninstallThread.IsAlive)
                    {
                        m_logger.LogInfo("Can not Cancel while uninstall thread is active.", LogCat.Solo);
                        return ReturnStatusType.Fail;
                    }

                    m_logger.LogInfo("Done checking for active threads.", LogCat.Solo);
                }
                catch (ThreadStartException ex)
                {
                    m_logger.LogInfo(ex.Message, LogCat.Solo);
                }

                // Reached only when no cleanup or uninstall thread was running.
                m_smEvent.CloseEvent();
                m_installerEvent.CloseEvent();
                
                m_logger.LogInfo("))) Returning: " + status, LogCat.Solo);
                return status;
            }
            else
            {
                throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
            }
        }

        /// <summary>
        /// This method instructs the device discovery thread to remove all connect
        /// manager imposed endpoints from the current connection.
        /// </summary>
        /// <returns>A value from the Return Status Type enum.</returns>
        [OperationContract]
        public ReturnStatusType ReLockPort()
        {
            if (m_isInitialized)
            {
                return m_connectionManager.ReLockPort();
            }
            else
            {
                throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
            }
        }

        /// <summary>
        /// This method is used to turn on the Wireless Radio of the host PC.  It is required for the Wireless Credentials dialog in some cases.
        /// </summary>
        /// <returns>A value from the Return Status Type enum.</returns>
        [OperationContract]
        public ReturnStatusType TurnOnRadio()
        {
            if (m_isInitialized)
            {
                return m_connectionManager.TurnOnRadio();
            }
            else
            {
                throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
            }
        }

        /// <summary>
        /// This method is used to retrieve the list of WiFi networks discovered by the device.
        /// </summary>
        /// <returns>List of discovered WiFi networks.</returns>
        [OperationContract]
        public List<WiFiNetworkArchitecture> GetDiscoveredWifiNetworks()
        {
            m_logger.LogInfo("))) Entry.", LogCat.Solo);

            if (m_isInitialized)
            {
                return m_connectionManager.GetDiscoveredWifiNetworks();
            }
            else
            {
                m_logger.LogError("InstallManager not initialized.  Call Initialize() before accessing.", LogCat.Solo);
                throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
            }
        }

        [OperationContract]
        public List<WiFiNetworkArchitecture> GetWifiNetworksWithSSID(string ssid)
        {
            if (m_isInitialized)
            {
                return m_connectionManager.GetWifiNetworksWithSSID(ssid);
            }
            else
            {
                throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
            }
        }

        /// <summary>
        /// This method is used to retrieve attributes from the device after the printer
        /// has been connected wirelessly to the network.
        /// </summary>
        /// <returns>Installer_device with all available updated information.</returns>
        [OperationContract]
        public Installer_NetworkPrinter GetDeviceNetworkAttributes()
        {
            if (m_isInitialized)
            {
                return m_connectionManager.GetDeviceNetworkAttributes();
            }
            else
            {
                throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
            }
        }

        /// <summary>
        /// This method is used to manually associate with a specified WiFi network using specified encryption.
        /// </summary>
        /// <param name="accessPointCredentials"></param>
        /// <returns></returns>
        [OperationContract]
        public ReturnStatusType AssociateWithANetwork(WiFiNetworkArchitecture accessPointCredentials)
        {
            if (m_isInitialized)
            {
                return m_connectionManager.AssociateWithANetwork(accessPointCredentials);
            }
            else
            {
                throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
            }
        }

        /// <summary>
        /// This will return the VSA wireless codes
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        public List<WirelessVSACode> GetVSACodes()
        {
            if (m_isInitialized)
            {
                return m_connectionManager.GetVSACodes();
            }
            else
            {
                throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
            }
        }

        /// <summary>
        /// The current wifi network the pc is on.
        /// </summary>
        public WiFiNetworkArchitecture CurrentWiFiNetwork
        {
            get;
            private set;
        }

        /// <summary>
        /// Set the current active Wifi network
        /// </summary>
        [OperationContract]
        public void SetCurrentWiFiNetwork()
        {
            if(m_isInitialized)
            {
                CurrentWiFiNetwork = m_connectionManager.GetCurrentWiFiNetwork();
            }
            else
            {
                throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
            }
        }

        /// <summary>
        /// This method is used to retrieve help HTML.
        /// </summary>
        /// <param name="name">Name of item to search for.</param>
        /// <returns>LaunchActionItem if it exists, null if it does not.</returns>
        [OperationContract]
        public LaunchActionItem GetHelpItem(string name)
        {
            
            if (m_installerConfig.InstallationInfo.IsNotNull())
            {
                if (m_installerConfig.InstallationInfo.HelpLaunchItems.IsNotNull())
                {
                    if (m_installerConfig.InstallationInfo.HelpLaunchItems.Count > 0)
                    {
                        foreach (LaunchActionItem helpItem in m_installerConfig.InstallationInfo.HelpLaunchItems) 
                        {
                            // The match ignores case and the first match wins. Null is returned
                            // when nothing matches or no help items exist.
                            if (string.Compare(name, helpItem.Name, StringComparison.InvariantCultureIgnoreCase) == 0)
                            {
                                return helpItem;
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// This sets a switch in the device to connect the USB to itself.  It is needed for smart install.
        /// </summary>
        [OperationContract]
        public bool SwitchConnectedSmartInstallDevice()
        {
            // Uses the same de-duplicated USB ID list as IsSmartInstallDeviceConnected.
            bool result = m_deviceSwitchMarshaller.SwitchConnectedSmartInstallDevice(GetUniqueVidPids());
            m_logger.InstallReportInfo("SwitchConnectedSmartInstallDevice=" + result);
            return result;
        }

        [OperationContract]
        public void DisconnectSmartInstallDevice()
        {
            // Clears only the cached value. Calls without recheck keep returning false until a
            // recheck.
            m_isSmartInstallDeviceConnected = false;
        }


        [OperationContract]
        public void CreateUIReadyEvent(bool isEventFromInstallerConfig, string eventName)
        {
            m_installerEvent.CreateEvent(isEventFromInstallerConfig, eventName);
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Subscribe to the released events from the PnP Manager.
        /// </summary>
        private void SubscribeToPDUMgrEvents()
        {
            m_pduManager.StatusEvent += new EventHandler(OnStatusEvent);
        }

        /// <summary>
        /// UnSubscribe to the released events from the PnP Manager.
        /// </summary>
        private void UnSubscribeToPDUMgrEvents()
        {
            // A new delegate instance still removes the earlier subscription, because delegates
            // compare by target and method.
            m_pduManager.StatusEvent -= new EventHandler(OnStatusEvent);
        }

        /// <summary>
        /// Subscribe to the released events from the Connection Manager.
        /// </summary>
        private void SubscribeToPnPEvents()
        {
            m_logger.LogInfo("Entry.", LogCat.Solo);
            // Each call adds another set of handlers, so calling ListenForPnPEvents twice forwards
            // every event twice. Delegates bound to the same method and instance compare equal, so
            // each -= in UnSubscribeToPnPEvents removes one earlier +=.
            m_connectionManager.PnPConnectStart += new EventHandler(OnPnPConnectStartEvent);
            // OnStatusEvent is also added by the Wsow and discovery subscriptions. While more than
            // one of these is active, each connection manager status event reaches StatusEvent
            // once per active subscription.
            m_connectionManager.StatusEvent += new EventHandler(OnStatusEvent);
            m_connectionManager.PnPConnectComplete += new EventHandler(OnPnPConnectCompleteEvent);
            m_connectionManager.PnPDisconnect += new EventHandler(OnPnPDisconnectEvent);
        }

        /// <summary>
        /// UnSubscribe to the released events from the Connection Manager.
        /// </summary>
        private void UnSubscribeToPnPEvents()
        {
            m_logger.LogInfo("Entry.", LogCat.Solo);
            m_connectionManager.PnPConnectStart -= new EventHandler(OnPnPConnectStartEvent);
            m_connectionManager.StatusEvent -= new EventHandler(OnStatusEvent);
            m_connectionManager.PnPConnectComplete -= new EventHandler(OnPnPConnectCompleteEvent);
            m_connectionManager.PnPDisconnect -= new EventHandler(OnPnPDisconnectEvent);
        }

        /// <summary>
        /// Subscribe to the released events from the Connection Manager.
        /// </summary>
        private void SubscribeToWsowEvents()
        {
            m_logger.LogInfo("Entry.", LogCat.Solo);
            m_connectionManager.WsowComplete += new EventHandler(OnWsowCompleteEvent);
            m_connectionManager.StatusEvent += new EventHandler(OnStatusEvent);
        }

        /// <summary>
        /// UnSubscribe to the released events from the Connection Manager.
        /// </summary>
        private void UnSubscribeToWsowEvents()
        {
            m_logger.LogInfo("Entry.", LogCat.Solo);
            m_connectionManager.WsowComplete -= new EventHandler(OnWsowCompleteEvent);
            m_connectionManager.StatusEvent -= new EventHandler(OnStatusEvent);
        }

        /// <summary>
        /// Subscribe to the released events from the Connection Manager.
        /// </summary>
        private void SubscribeToNetworkDeviceDiscoveryCompleteEvents()
        {
            m_logger.LogInfo("Entry.", LogCat.Solo);
            m_connectionManager.StatusEvent += new EventHandler(OnStatusEvent);
            m_connectionManager.NetworkDeviceDiscoveryComplete += new EventHandler(OnNetworkDeviceDiscoveryCompleteEvent);
        }

        /// <summary>
        /// UnSubscribe to the released events from the Connection Manager.
        /// </summary>
        private void UnSubscribeToNetworkDeviceDiscoveryCompleteEvents()
        {
            m_logger.LogInfo("Entry.", LogCat.Solo);
            m_connectionManager.StatusEvent -= new EventHandler(OnStatusEvent);
            m_connectionManager.NetworkDeviceDiscoveryComplete -= new EventHandler(OnNetworkDeviceDiscoveryCompleteEvent);
        }

        /// <summary>
        /// Handles events from events that conform to the local 'StatusEvent' signature
        /// </summary>
        /// <param name="sender">Who is sending the event.</param>
        /// <param name="eArgs">The event arguments.</param>
        private void OnStatusEvent(Object sender, EventArgs eArgs)
        {
            // This is a direct cast, so publishers must pass StatusEventData. Any other EventArgs
            // type throws InvalidCastException on the publisher's thread.
            StatusEventData data = (StatusEventData)eArgs;
            FireStatusEvent(sender.ToString(), data);
        }

        /// <summary>
        /// Handles events from Plug and Play (PnP) that conform to the 
        /// signature for PnPConnectStart event.
        /// </summary>
        /// <param name="sender">Who is sending the event.</param>
        /// <param name="eArgs">The event arguments.</param>
        private void OnPnPConnectStartEvent(Object sender, EventArgs eArgs)
        {
            // The PnP, Wsow and discovery handlers cast the same way and require
            // CompletionEventData.
            CompletionEventData data = (CompletionEventData)eArgs;
            FirePnPConnectStartEvent(sender.ToString(), data);
        }

        /// <summary>
        /// Handles events from Plug and Play (PnP) that conform to the 
        /// signature for PnPConnectComplete event.
        /// </summary>
        /// <param name="sender">Who is sending the event.</param>
        /// <param name="eArgs">The event arguments.</param>
        private void OnPnPConnectCompleteEvent(Object sender, EventArgs eArgs)
        {
            // The three named values are stored in the install data before the completion is
            // forwarded to clients.
            m_installData.Store("USBprintDriverModelName", "USBprintPortName", "USBprinterFriendlyName");
            CompletionEventData data = (CompletionEventData)eArgs;
            FirePnPConnectCompleteEvent(sender.ToString(), data);
        }

        /// <summary>
        /// Handles events from the Connection Manager that conform to the 
        /// signature for WsowComplete event.
        /// </summary>
        /// <param name="sender">Who is sending the event.</param>
        /// <param name="eArgs">The event arguments.</param>
        private void OnWsowCompleteEvent(Object sender, EventArgs eArgs)
        {
            CompletionEventData data = (CompletionEventData)eArgs;
            FireWsowConnectCompleteEvent(sender.ToString(), data);
        }


        /// <summary>
        /// Handles events from Plug and Play (PnP) that conform to the 
        /// signature for PnPDisconnect event.
        /// </summary>
        /// <param name="sender">Who is sending the event.</param>
        /// <param name="eArgs">The event arguments.</param>
        private void OnPnPDisconnectEvent(Object sender, EventArgs eArgs)
        {
            CompletionEventData data = (CompletionEventData)eArgs;
            FirePnPDisconnectEvent(sender.ToString(), data);
        }

        /// <summary>
        /// Handles events from the Connection Manager that conform to the 
        /// signature for NetworkDeviceDiscoveryComplete event.
        /// </summary>
        /// <param name="sender">Who is sending the event.</param>
        /// <param name="eArgs">The event arguments.</param>
        private void OnNetworkDeviceDiscoveryCompleteEvent(Object sender, EventArgs eArgs)
        {
            CompletionEventData data = (CompletionEventData)eArgs;
            this.FireNetworkDeviceDiscoveryCompleteEvent(sender.ToString(), data);
            // Discovery handlers are removed after each completion, so each
            // StartNetworkDeviceDiscovery adds one pair and its completion removes it. A second
            // start before the first completes adds a second pair, and the completion is then
            // forwarded twice.
            this.UnSubscribeToNetworkDeviceDiscoveryCompleteEvents();
        }

        /// <summary>
        /// This method is used to fire status events, including pass through event data from 
        /// the PDU Manager and the Connection manager.
        /// </summary>
        /// <param name="sender">The object that generated this event.</param>
        /// <param name="statusData">An object containing the status data.</param>
        private void FireStatusEvent(string sender, StatusEventData statusData)
        {
            if (StatusEvent.IsNotNull())
            {
                if (statusData.IsNotNull())
                {
                    m_logger.LogInfo("Firing Status event.  Sender = " + sender + ", Text = " + statusData.Text + ", Status = " + statusData.CurrentStatus, LogCat.Solo);
                    // Subscribers always receive a null sender. The sender string is used only in
                    // the log line.
                    StatusEvent(null, statusData);
                }
            }
        }

        /// <summary>
        /// This method is used to fire system checks complete events.
        /// </summary>
        /// <param name="completionData">An object containing the information to pass along with the event.</param>
        private void FireSystemChecksCompleteEvent(object sender, CompletionEventData completionData)
        {    
            // The flag is set before the subscriber check, so it becomes true even when no one
            // listens. RunSystemChecks reads it to decide whether a fresh Thread is needed.
            m_isSystemChecksComplete = true;

            if (SystemChecksComplete.IsNotNull())
            {
                if (completionData != null)
                {
                    // The status is rewritten only when a subscriber exists. With no subscriber, a
                    // pending cancel carries over to the next completion event.
                    completionData.Status = CheckForCancel(completionData);

                    m_logger.PerfReportTrace("Exit SystemChecks", true);
                    m_logger.LogInfo("))) Firing System Checks Complete event.  Status = " + completionData.Status, LogCat.Solo);
                    SystemChecksComplete(sender, completionData);
                }
               
            }
            else
            {
                m_logger.LogInfo("Nobody's subscribed to SystemsChecksComplete event.  Status = " + completionData.Status, LogCat.Solo);
            }
        }

        /// <summary>
        /// This method is used to fire prepare to install complete events.
        /// </summary>
        /// <param name="completionData">An object containing the information to pass along with the event.</param>
        private void FirePrepareToInstallCompleteEvent(object sender, CompletionEventData completionData)
        {
            // After this, PrepareToInstallPercentComplete returns the cached 100 without asking
            // the PDU manager.
            m_isPrepareToInstallComplete = true;
            m_prepareToInstallPercentComplete = 100;

            if (PrepareToInstallComplete.IsNotNull())
            {
                if (completionData != null)
                {
                    completionData.Status = CheckForCancel(completionData);

                    m_logger.PerfReportTrace("Exit PrepareToInstall", true);
                    m_logger.LogInfo("))) Firing Prepare To Install Complete event.  Status = " + completionData.Status, LogCat.Solo);
                    PrepareToInstallComplete(sender, completionData);
                }
            }
            else
            {
                m_logger.LogInfo("Nobody's subscribed to PrepareToInstallComplete event.  Status = " + completionData.Status, LogCat.Solo);
            }
            m_logger.LogInfo("Done.", LogCat.Solo);
        }


        /// <summary>
        /// This method is used to fire Plug and Play start events.
        /// </summary>
        /// <param name="completionData">An object containing the information to pass along with the event.</param>
        private void FirePnPConnectStartEvent(string sender, CompletionEventData completionData)
        {
            m_isPnPStarted = true;

            if (PnPConnectStart.IsNotNull())
            {
                if (completionData != null)
                {
                    m_logger.PerfReportTrace("Enter USB Plug-and-Play", false);
                    m_logger.LogInfo("))) Firing PnPConnectStart event.  Status = " + completionData.Status, LogCat.Solo);
                    PnPConnectStart(sender, completionData);
                }
            }
            else
            {
                m_logger.LogInfo("Nobody's subscribed to PnPConnectComplete event.  Status = " + completionData.Status, LogCat.Solo);
            }
        }

        /// <summary>
        /// This method is used to fire Plug and Play complete events.
        /// </summary>
        /// <param name="completionData">An object containing the information to pass along with the event.</param>
        private void FirePnPConnectCompleteEvent(string sender, CompletionEventData completionData)
        {
            m_isPnPComplete = true;
            m_pnpPercentComplete = 100;

            if (PnPConnectComplete.IsNotNull())
            {
                if (completionData != null)
                {
                    completionData.Status = CheckForCancel(completionData);

                    m_logger.PerfReportTrace("Exit USB Plug-and-Play", true);
                    m_logger.LogInfo("))) Firing PnPConnectComplete event.  Status = " + completionData.Status, LogCat.Solo);
                    PnPConnectComplete(sender, completionData);
                }
            }
            else
            {
                m_logger.LogInfo("Nobody's subscribed to PnPConnectComplete event.  Status = " + completionData.Status, LogCat.Solo);
            }
        }

        /// <summary>
        /// This method is used to fire Show Discovery Enable Overlay Event.
        /// </summary>
        /// <param name="statusData">An object containing the information to pass along with the event.</param>
        private void FireShowDiscoveryEnableOverlayEvent(string sender, StatusEventData statusData)
        {
            // Set before raising, so a UI that polls ShowEnableDiscoveryOverlay sees the request
            // even with no subscriber. BuildNetworkPrintPath waits on EnableDiscovery either way.
            ShowEnableDiscoveryOverlay = true;

            if (GetEnableDiscoveryPermission.IsNotNull())
            {
                if (statusData != null)
                {
                    m_logger.PerfReportTrace("Show Overlay window to ask about turning on Discovery", false);
                    m_logger.LogInfo("))) Firing FireShowDiscoveryEnableOverlayEvent event.  Status = " + statusData.CurrentStatus, LogCat.Solo);
                    GetEnableDiscoveryPermission(sender, statusData);
                }
            }
            else
            {
                m_logger.LogInfo("Nobody's subscribed to FireShowDiscoveryEnableOverlayEvent event.  Status = " + statusData.CurrentStatus, LogCat.Solo);
            }
        }

        /// <summary>
        /// This method is used to fire Wsow Connect event.
        /// </summary>
        /// <param name="completionData">An object containing the information to pass along with the event.</param>
        private void FireWsowConnectCompleteEvent(string sender, CompletionEventData completionData)
        {
            if (WsowComplete.IsNotNull())
            {
                if (completionData != null)
                {
                    completionData.Status = CheckForCancel(completionData);
                    m_logger.LogInfo("))) Firing WsowComplete event.  Status = " + completionData.Status, LogCat.Solo);
                    WsowComplete(sender, completionData);
                }
            }
            else
            {
                m_logger.LogInfo("Nobody's subscribed to WsowComplete event.  Status = " + completionData.Status, LogCat.Solo);
            }
        }

        /// <summary>
        /// This method is used to fire Plug and Play disconnect events.
        /// </summary>
        /// <param name="completionData">An object containing the information to pass along with the event.</param>
        private void FirePnPDisconnectEvent(string sender, CompletionEventData completionData)
        {
            if (PnPDisconnect.IsNotNull())
            {
                if (completionData.IsNotNull())
                {
                    completionData.Status = CheckForCancel(completionData);
                    m_logger.LogInfo("))) Firing PnPDisconnect event.  Status = " + completionData.Status, LogCat.Solo);
                    PnPDisconnect(sender, completionData);
                }
            }
            else
            {
                m_logger.LogInfo("Nobody's subscribed to PnPDisconnect event.  Status = " + completionData.Status, LogCat.Solo);
            }
        }

        /// <summary>
        /// This method is used to fire network device discovery complete events.
        /// </summary>
        /// <param name="completionData">An object containing the information to pass along with the event.</param>
        private void FireNetworkDeviceDiscoveryCompleteEvent(string sender, CompletionEventData completionData)
        {
            if (NetworkDeviceDiscoveryComplete.IsNotNull())
            {
                if (completionData.IsNotNull())
                {
                    completionData.Status = CheckForCancel(completionData);

                    m_logger.PerfReportTrace("Exit NetworkDeviceDiscovery", true);
                    m_logger.LogInfo("))) Firing Network Discovery Complete event.  Status = " + completionData.Status, LogCat.Solo);
                    NetworkDeviceDiscoveryComplete(sender, completionData);
                }
            }
            else
            {
                m_logger.LogInfo("Nobody's subscribed to NetworkDiscoveryComplete event.  Status = " + completionData.Status, LogCat.Solo);
            }
        }

        /// <summary>
        /// This method is used to fire install complete events.
        /// </summary>
        /// <param name="completionData">An object containing the information to pass along with the event.</param>
        private void FireInstallCompleteEvent(object sender, CompletionEventData completionData)
        {
            // Set before the subscriber check. Install reads m_isInstallComplete to decide whether
            // to create a new Thread, and InstallPercentComplete stops asking the PDU manager once
            // it is true.
            m_isInstallComplete = true;
            m_installPercentComplete = 100;

            if (InstallComplete.IsNotNull())
            {
                if (completionData != null)
                {
                    completionData.Status = CheckForCancel(completionData);
                    m_logger.PerfReportTrace("Exit Install", true);
                    m_logger.LogInfo("))) Firing Install Complete event.  Status = " + completionData.Status, LogCat.Solo);
                    InstallComplete(sender, completionData);
                }
            }
            else
            {
                m_logger.LogInfo("Nobody's subscribed to InstallComplete event.  Status = " + completionData.Status, LogCat.Solo);
            }
        }

        /// <summary>
        /// This method is used to fire post install complete events.
        /// </summary>
        /// <param name="completionData">An object containing the information to pass along with the event.</param>
        private void FirePostInstallCompleteEvent(object sender, CompletionEventData completionData)
        {
            m_isPostInstallComplete = true;

            if (PostInstallComplete.IsNotNull())
            {
                if (completionData != null)
                {
                    completionData.Status = CheckForCancel(completionData);
                    m_logger.PerfReportTrace("Exit CSI PostInstall", true);
                    m_logger.LogInfo("))) Firing Post Install Complete event.  Status = " + completionData.Status, LogCat.Solo);
                    PostInstallComplete(sender, completionData);
                }
            }
            else
            {
                m_logger.LogInfo("Nobody's subscribed to PostInstallComplete event.  Status = " + completionData.Status, LogCat.Solo);
            }

        }

        /// <summary>
        /// This method is used to fire cleanup complete events.
        /// </summary>
        /// <param name="completionData">An object containing the information to pass along with the event.</param>
        private void FireCleanupCompleteEvent(object sender, CompletionEventData completionData)
        {
            // There is no CheckForCancel here, so a cleanup completion always carries the status
            // it was given.
            m_isCleanupComplete = true;

            if (CleanupComplete.IsNotNull())
            {
                if (completionData != null)
                {
                    m_logger.LogInfo("))) Firing Cleanup Complete event.  Status = " + completionData.Status, LogCat.Solo);
                    CleanupComplete(sender, completionData);
                }
            }
            else
            {
                m_logger.LogInfo("Nobody's subscribed to CleanupComplete event.  Status = " + completionData.Status, LogCat.Solo);
            }

            m_logger.LogInfo("))) Done.", LogCat.Solo);
        }

        /// <summary>
        /// This method is used to fire uninstall complete events.
        /// </summary>
        /// <param name="completionData">An object containing the information to pass along with the event.</param>
        private void FireUninstallCompleteEvent(object sender, CompletionEventData completionData)
        {
            m_isUninstallComplete = true;
            m_uninstallPercentComplete = 100;

            if (UninstallComplete.IsNotNull())
            {
                if (completionData.IsNotNull())
                {
                    m_logger.LogInfo("))) Firing Uninstall Complete event.  Status = " + completionData.Status, LogCat.Solo);
                    UninstallComplete(sender, completionData);
                }
            }
            else
            {
                m_logger.LogInfo("Nobody's subscribed to UninstallComplete event.  Status = " + completionData.Status, LogCat.Solo);
            }

            // The install data file is deleted on every uninstall completion, whether it failed,
            // was aborted or had no subscriber. IsReLaunch reads false afterwards.
            m_logger.LogInfo("Deleting InstallData File.", LogCat.Solo);
            m_installData.Delete();

            m_logger.LogInfo("Done.", LogCat.Solo);
        }

        /// <summary>
        /// Checks if the status has been cancelled.
        /// </summary>
        /// <param name="completionData">The current ReturnStatus.</param>
        /// <returns>A value from the Return Status Type enum.</returns>
        private ReturnStatusType CheckForCancel(CompletionEventData completionData)
        {
            ReturnStatusType status = completionData.Status;

            // The first completion event after Cancel consumes the flag, and later events keep
            // their own status. Cleanup and uninstall completions never call this method, so they
            // never report Canceled.
            if (m_isCancelInProgress)
            {
                m_logger.LogInfo("Cancel has been called.  Setting completion event status to Canceled.", LogCat.Solo);
                status = ReturnStatusType.Canceled;
                m_isCancelInProgress = false;
            }

            return status;
        }

        /// <summary>
        /// Get the supported connections from the Installer Configuration file
        /// and set the flags acccordingly
        /// </summary>
        private void DetermineConnectionConfiguration()
        {
            // Reading ConnectionsSupported applies the "Connections" option, so this is where a
            // command-line restriction first takes effect.
            List<DeviceConnectionType> supportedConnections = ConnectionsSupported;

            if (supportedConnections != null)
            {
                if (supportedConnections.Count > 0)
                {
                    m_logger.LogInfo("Connection list contains at least one connection.  HasConnections = true.", LogCat.Device);
                    // HasConnections stays false for a null or empty list. FinishInstall then
                    // shuts down the service marshaller itself.
                    HasConnections = true;

                    if (supportedConnections.Count.Equals(1))
                    {
                        m_logger.LogInfo("Connection list contains exactly one connection.", LogCat.Device);

                        // Only a list of exactly one USB entry counts, so [USB, Wireless] leaves
                        // HasOnlyUSBConnection false.
                        if (supportedConnections[0].Equals(DeviceConnectionType.USB))
                        {
                            m_logger.LogInfo("Connection list contains only a USB connection.  HasOnlyUSBConnection = true.", LogCat.Device);
                            HasOnlyUSBConnection = true;
                            // Changes the shared ProductInfo object, so later readers of
                            // ProductInfo see NoDisplay. WebServicesOptInSelection was copied from
                            // it earlier and is not changed.
                            ProductInfo.WebServicesOptInType = OptInModelType.NoDisplay;
                        }
                    }
                }
                else
                {
                    m_logger.LogInfo("Connection list is empty.", LogCat.Device);
                }
            }
            else
            {
                m_logger.LogInfo("Connection list is null.", LogCat.Device);
            }
        }
        
        /// <summary>
        /// This method sets the free space reference within the Disk Space logic.
        /// </summary>
        private void SetFreeSpaceReference()
        {
            //  Get the drive to use for free space verification
            string programFiles = Environment.GetEnvironmentVariable("ProgramFiles");

            if (programFiles != null)
            {
                // For example, "C:\Program Files" gives "C:". Without the variable, m_installDrive
                // stays null and no reference is set.
                m_installDrive = programFiles.Substring(0, programFiles.IndexOf(":") + 1);
                m_logger.LogInfo("Using drive " + m_installDrive + " for disk calculations.", LogCat.Solo);

                //  Tell the Disk Space logic where to check for space reference
                m_diskSpace.SetFreeSpaceReference(m_installDrive);
            }
        }

        /// <summary>
        /// This method setups the networkModelFilter.
        /// </summary>
        private void SetNetworkModelFilter()
        {
            StringBuilder filter = new StringBuilder();

            //  Call out the model names in the netwoprk model filter and append them so they end up lookin like:
            //  DeskJet 1000 D110|DeskJet 2000 J110|DJ 1010
            //  The | is the separator token.
            foreach (ModelInfoData modelInfo in m_installerConfig.ProductInfo.Models)
            {
                // The separator is added only once the builder holds text. A config with no models
                // yields an empty filter.
                if (filter.Length == 0)
                {
                    filter.Append(modelInfo.DeviceModelName);
                }
                else
                {
                    filter.Append("|" + modelInfo.DeviceModelName);
                }
            }
            m_networkModelFilter = filter.ToString();
        }

        /// <summary>
        /// Gets UniqueVidPids as string in VID&PID&PID|VID&PID&PID| ... format
        /// </summary>
        /// <returns></returns>
        private string GetUniqueVidPids()
        {
            StringBuilder uniqueVidPids = new StringBuilder();
            List<string> checkedVids = new List<string>();
            foreach (ModelInfoData modelInfo in m_installerConfig.ProductInfo.Models)
            {
                // Keeps first-seen order, so config models [A, B, A] give "A|B". No models give an
                // empty string.
                if(!checkedVids.Contains(modelInfo.UsbID))
                {
                    checkedVids.Add(modelInfo.UsbID);
                }
            }
            foreach (string vid in checkedVids)
            {
                if (uniqueVidPids.Length == 0)
                {
                    uniqueVidPids.Append(vid);
                }
                else
                {
                    uniqueVidPids.Append("|" + vid);
                }
            }
            return uniqueVidPids.ToString();
        }


        /// <summary>
        /// Create threads used for install state flow and set thread timeout
        /// </summary>
        /// <param name="defaultThreadTimeoutSeconds">Thread timeout in seconds from the installerConfig</param>
        private void InitializeThreadObjects(int defaultThreadTimeoutSeconds)
        {
            if (defaultThreadTimeoutSeconds > 0)
            {
                m_defaultThreadTimeoutSeconds = defaultThreadTimeoutSeconds;
            }
            else
            {
                m_defaultThreadTimeoutSeconds = 20 * 60; // if there is no defaultThreadTimeoutSeconds, make it 20 min (20* 60 seconds)
            }

            // Threads are created but not started. Each can be started once, which is why
            // RunSystemChecks and Install create new ones after a completed run.
            m_systemChecksThread = new Thread(new ThreadStart(ThreadedRunSystemChecks));
            m_systemChecksThread.Name = "ThreadedRunSystemChecks";
            m_prepareToInstallThread = new Thread(new ThreadStart(ThreadedPrepareToInstall));
            m_prepareToInstallThread.Name = "ThreadedPrepareToInstall";
            m_installThread = new Thread(new ThreadStart(ThreadedInstall));
            m_installThread.Name = "ThreadedInstall";
            m_postInstallThread = new Thread(new ThreadStart(ThreadedPostInstall));
            m_postInstallThread.Name = "ThreadedPostInstall";
            m_cleanupThread = new Thread(new ThreadStart(ThreadedCleanup));
            m_cleanupThread.Name = "ThreadedCleanup";
            m_uninstallThread = new Thread(new ThreadStart(ThreadedUninstall));
            m_uninstallThread.Name = "ThreadedUninstall";
        }

        /// <summary>
        /// This method is used to start the thread watchdog timer for device hang situations.
        /// </summary>
        /// <param name="timeoutSeconds">The thread timeout in seconds.</param>
        private void StartThreadWatchDogTimer(StatusEventType threadType, int timeoutSeconds)
        {
            m_logger.LogInfo("Thread watch dog timer started for: " + threadType.ToString(), LogCat.Solo);

            int timeoutMilliseconds;

            if (timeoutSeconds > 0)
            {
                m_logger.LogInfo("Watch dog timeout set for " + timeoutSeconds + " seconds.", LogCat.Solo);
                // For example, 300 s gives 300000 ms. Values above 2147483 s overflow int.
                timeoutMilliseconds = timeoutSeconds * 1000;
            }
            else
            {
                timeoutMilliseconds = m_defaultThreadTimeoutSeconds * 1000;
            }
            
            // m_threadType is shared with the status timer and ThreadTimeoutAbortThread, so it
            // always names the phase of the most recent watchdog.
            m_threadType = threadType;
            // A period of Timeout.Infinite makes this a one-shot timer, so the abort callback runs
            // at most once. Each call replaces the field, and StopThreadWatchDogTimer reaches only
            // the newest timer.
            m_threadWatchDogTimer = new System.Threading.Timer(this.ThreadTimeoutAbortThread, null, timeoutMilliseconds, Timeout.Infinite);
            m_logger.LogInfo("Watch dog time out set for " + timeoutMilliseconds + " milliseconds.", LogCat.Solo);
        }

        /// <summary>
        /// This method is used to stop the thread watchdog timer.
        /// </summary>
        private void StopThreadWatchDogTimer()
        {
            if (m_threadWatchDogTimer.IsNotNull())
            {
                m_logger.LogInfo("Thread watch dog timer stopped for " + m_threadType, LogCat.Solo);
                // Dispose stops further callbacks but leaves the field set. A later call disposes
                // the same timer again, which Timer accepts.
                m_threadWatchDogTimer.Dispose();
            }
        }

        /// <summary>
        /// This is called as a result of a thread watchdog timer timeout.  It is used to cancel the thread
        /// that is stuck in a long running state.
        /// </summary>
        /// <param name="data">Variable object to allow passing of potential parameter.</param>
        private void ThreadTimeoutAbortThread(object data)
        {
            // Runs on a thread-pool thread, so the Fail completion event for the aborted phase is
            // raised from that thread.
            m_logger.LogError("Thread time-out:  " + m_threadType, LogCat.Solo);
            // A timeout records a RestartOrReboot user error before aborting, so the client finds
            // that error together with the Fail completion.
            m_userErrors.SetError(UserError.RestartOrReboot, "strRebootAndRestart");
            m_logger.InstallReportError(UserError.RestartOrReboot + " : Installmanager.ThreadTimeoutAbortThread");
            AbortThread(m_threadType);
        }

        /// <summary>
        /// This method is used to kill the thread that is stuck in a long running state.
        /// </summary>
        /// <param name="threadType">type of running thread to cancel.</param>
        private void AbortThread(StatusEventType threadType)
        {
            m_logger.LogWarning("Issuing Abort command to thread: " + threadType, LogCat.Solo);

            switch (threadType)
            {
                case StatusEventType.SystemChecks:
                    // The worker receives a ThreadAbortException, which ends it even through its
                    // catch blocks. The worker's own completion event is then normally skipped,
                    // and the one raised below reports Fail in its place.
                    m_systemChecksThread.Abort();
                    this.FireSystemChecksCompleteEvent("SystemCheck", new CompletionEventData(StatusEventType.SystemChecks, ReturnStatusType.Fail));
                    break;

                case StatusEventType.PrepareToInstall:
                    m_prepareToInstallThread.Abort();
                    this.FirePrepareToInstallCompleteEvent("PrepareToInstall", new CompletionEventData(StatusEventType.PrepareToInstall, ReturnStatusType.Fail));
                    break;

                case StatusEventType.Install:
                    m_installThread.Abort();
                    this.FireInstallCompleteEvent("Install", new CompletionEventData(StatusEventType.Install, ReturnStatusType.Fail));
                    break;

                case StatusEventType.PostInstall:
                    m_postInstallThread.Abort();
                    this.FirePostInstallCompleteEvent("PostInstall", new CompletionEventData(StatusEventType.PostInstall, ReturnStatusType.Fail));
                    break;

                case StatusEventType.Cleanup:
                    m_cleanupThread.Abort();
                    this.FireCleanupCompleteEvent("Cleanup", new CompletionEventData(StatusEventType.Cleanup, ReturnStatusType.Fail));
                    break;

                case StatusEventType.Uninstall:
                    m_uninstallThread.Abort();
                    this.FireUninstallCompleteEvent("Uninstall", new CompletionEventData(StatusEventType.Uninstall, ReturnStatusType.Fail));
                    break;

                case StatusEventType.PnPConnectionComplete:
                    //  Not Handled here, but added to shut off compiler warnings
                    break;

            }

            m_logger.LogInfo("Finished issuing Abort command to thread.  Thread State Exception messages may be logged...", LogCat.Solo);
        }

        /// <summary>
        /// This method is used to start the thread watchdog timer for status updates.
        /// </summary>
        private void StartStatusEventUpdateTimer()
        {
            m_logger.LogInfo("Status Event Update Timer started for: " + m_threadType, LogCat.Solo);

            //  We need to update at least 100 times over the wait for the timeout.
            //  So, we let timeout over 100 events and divide the timeout by 100.  
            //  This represents our minimum interval between updates in millseconds
            //  Then we take the PPM value we originally had and divide it by one tenth to get a value
            //  to add to the interval to get the app polling quickly early on.  The overall result
            //  is an increase in UI response at the beginning of the process.
            int timeout = m_defaultThreadTimeoutSeconds * 1000 / 100 + 3000;
            // With the 20-minute default of 1200 s, 1200 * 1000 / 100 + 3000 = 15000 ms between
            // ticks, and the first tick comes after 15000 / 10 = 1500 ms. A default above about
            // 2147483 s overflows the int multiplication.
            int dueTime = timeout / 10;

            // This is a periodic thread-pool timer. Its ticks run alongside the worker thread that
            // is changing the same percent fields.
            m_statusUpdateTimer = new System.Threading.Timer(this.OnStatusUpdateTick, null, dueTime, timeout);
            // Integer division: 15000 ms is logged as 15 seconds.
            int logShowTime = timeout / 1000;
            m_logger.LogInfo("Status Event Timer update time set for " + logShowTime + " seconds.", LogCat.Solo);
        }

        /// <summary>
        /// This method is used to stop the thread watchdog timer.
        /// </summary>
        private void StopStatusEventUpdateTimer()
        {
            if (m_statusUpdateTimer.IsNotNull())
            {
                m_statusUpdateTimer.Dispose();
                m_logger.LogInfo("Status Event Timer has been disposed. ", LogCat.Solo);
            }
        }

        /// <summary>
        /// This is called at an regular interval to increment and send an update to the applications percent complete.
        /// </summary>
        /// <param name="data">Variable object to allow passing of potential parameter.</param>
        private void OnStatusUpdateTick(object data)
        {
            if (m_prepareToInstallThread.IsNotNull())
            {
                if (m_prepareToInstallThread.IsAlive)
                {
                    // Each tick adds 1 to every phase whose thread is alive and stops at 99. The
                    // value 100 appears only after that phase's completion event sets it.
                    if (m_prepareToInstallPercentComplete < m_maximumPercentCompleteDisplayed)
                    {
                        m_prepareToInstallPercentComplete++;
                    }
                }
            }

            if (m_installThread.IsNotNull())
            {
                if (m_installThread.IsAlive)
                {
                    if (m_installPercentComplete < m_maximumPercentCompleteDisplayed)
                    {
                        m_installPercentComplete++;
                    }
                }
            }

            if (m_uninstallThread.IsNotNull())
            {
                if (m_uninstallThread.IsAlive)
                {
                    if (m_uninstallPercentComplete < m_maximumPercentCompleteDisplayed)
                    {
                        m_uninstallPercentComplete++;
                    }
                }
            }

            // The event carries zeros in its progress fields. The current values are in the
            // percent properties.
            StatusEventData fakeData = new StatusEventData(m_threadType, string.Empty, ReturnStatusType.InProgress, false, string.Empty, string.Empty, 0, 0, 0);
            this.FireStatusEvent(m_threadType.ToString(), fakeData);
        }

        #endregion

        #region Private Worker Methods

        /// <summary>
        /// This method instructs the logic to do a series of System Checks on this thread.
        /// </summary>
        private void ThreadedRunSystemChecks()
        {
            m_logger.PerfReportTrace("Enter SystemChecks", true);
            m_logger.LogInfo("Running ThreadedRunSystemChecks() on new thread.", LogCat.Solo);

            ReturnStatusType returnStatus = ReturnStatusType.Success;
            
            try
            {
                // Progress steps are fixed: 25 before populating, 50 before evaluating and 100 at
                // the end.
                m_systemChecksPercentComplete = 25;

                StatusEventData fakeData = new StatusEventData(StatusEventType.SystemChecks, string.Empty, ReturnStatusType.Success, false, string.Empty, string.Empty, 0, 0, 0);
                this.FireStatusEvent("SystemChecks", fakeData);

                // When the config has no system-check items or conditions, evaluation is skipped
                // and the phase completes with Success.
                if (this.PopulateSystemChecks())
                {
                    m_systemChecksPercentComplete = 50;
                    this.FireStatusEvent("SystemChecks", fakeData);
                    returnStatus = this.EvaluateSystemChecks();
                }

            }

            catch (Exception ex)
            {
                //  We need to catch an exception here so we can stop the current thread.  Otherwise
                //  No more exceptions can be thrown and ThreadTimeoutAbortThread() will not get
                //  called to stop this thread.
                m_logger.LogError("Exception Caught: " + ex.Message, LogCat.Solo);
                throw;
            }

            m_systemChecksPercentComplete = 100;

            this.FireSystemChecksCompleteEvent("SystemCheck", new CompletionEventData(StatusEventType.SystemChecks, returnStatus));
            this.StopThreadWatchDogTimer();
            m_canCancel = true;
            m_logger.LogInfo("ThreadedRunSystemChecks() thread is complete.", LogCat.Solo);
        }

        /// <summary>
        /// This method does the actual prepare to install work within a new thread.
        /// </summary>
        private void ThreadedPrepareToInstall()
        {
            m_logger.PerfReportTrace("Enter PrepareToInstall", false);
            m_logger.LogInfo("Running PrepareToInstall() on new thread.", LogCat.Solo);

            // Reading ConnectionsSupported applies the "Connections" option again. Initialize
            // already applied it, so the list is unchanged by this read.
            if (ConnectionsSupported != null)
            {
                m_logger.InstallReportInfo("NumberOfConnectionsSupported=" + ConnectionsSupported.Count);
                foreach (DeviceConnectionType connection in ConnectionsSupported)
                {
                    m_logger.InstallReportInfo(connection + "Supported=true");
                }
            }

            this.SubscribeToPDUMgrEvents();

            ReturnStatusType prepareToInstallReturnStatus;

            try
            {
                this.StartStatusEventUpdateTimer();

                m_logger.InstallReportInfo("SmartInstallSupported=" + IsSmartInstallSupported.ToString().ToLower());

                if (IsSmartInstallSupported)
                {
                    // Records, before the service is made automatic and started below, whether it
                    // was not running. Install later uses this to decide whether to stop it for
                    // network connections.
                    m_stopDSServiceForNetwork = !m_serviceManipulator.CheckForRunningService(deviceSwitchServiceName);

                    m_logger.InstallReportInfo("SmartInstallDeviceConnected=" + IsSmartInstallDeviceConnected(false).ToString().ToLower());
                }

                prepareToInstallReturnStatus = m_pduManager.PrepareToInstall();

                if (IsSmartInstallSupported)
                {
                    //In case the service has been shut down for an install, 
                    //we want to make sure that we turn it back on after the install. We don't want
                    //to turn it back on earlier because this would then start the RunOnceEx SmartInstall which uses the Temp folder
                    //which we are trying to clean up in this PrepareToInstallManager.
                    m_serviceManipulator.MakeServiceAutomaticAndStarted(deviceSwitchServiceName);
                }

                // The status timer is stopped before completion is raised, so no tick reports
                // progress after the phase ends.
                this.StopStatusEventUpdateTimer();
            }
            catch (Exception ex)
            {
                m_logger.LogError("Exception Caught: " + ex.Message, LogCat.Solo);
                this.StopStatusEventUpdateTimer();
                this.StopThreadWatchDogTimer();
                throw;
            }

            this.UnSubscribeToPDUMgrEvents();

            m_logger.InstallReportInfo("PrepareToInstallStatus=" + prepareToInstallReturnStatus);
            this.FirePrepareToInstallCompleteEvent("PrepareToInstall", new CompletionEventData(StatusEventType.PrepareToInstall, prepareToInstallReturnStatus));
            this.StopThreadWatchDogTimer();
            m_canCancel = true;
            m_logger.LogInfo("Shutting down the service marshaller.", LogCat.Solo);
            // The marshaller is shut down after every prepare-to-install run, whatever its result.
            m_difxServiceClient.ShutDownServiceMarshaller();
            m_logger.LogInfo("PrepareToInstall() thread is complete.", LogCat.Solo);
        }

        /// <summary>
        /// This method does the actual install work within a new thread.
        /// </summary>
        private void ThreadedInstall()
        {
            m_logger.PerfReportTrace("Enter Install", false);
            m_logger.LogInfo("Running Install() on new thread.", LogCat.Solo);
            m_logger.InstallReportInfo("ConnectionSelected=" + ConnectionSelection);

            if (InstallFeaturesSelected != null && InstallFeaturesAvailable != null)
            {
                // Compares counts only: selecting as many features as are available is logged as
                // the default selection.
                m_logger.InstallReportInfo(InstallFeaturesSelected.Count.Equals(InstallFeaturesAvailable.Count) ? "SoftwareSelectionDefault=true" : "SoftwareSelectionDefault=false");
            }

            this.SubscribeToPDUMgrEvents();

            ReturnStatusType installReturnStatus = ReturnStatusType.Success;

            try
            {
                m_connectionManager.ReleaseExclusiveLock();
                    
                this.StartStatusEventUpdateTimer();

                StatusEventData fakeData = new StatusEventData(StatusEventType.Install, string.Empty, ReturnStatusType.InProgress, false, string.Empty, string.Empty, 0, 0, 0);
                m_installPercentComplete = 1;
                FireStatusEvent("Install", fakeData);

                // Restarts the spooler only after a print queue removal earlier in this session.
                this.RestartSpoolerIfNeeded();

                if (m_networkDeviceToInstall != null)
                {
                    m_logger.LogInfo("Network device is not null.", LogCat.Solo);

                    m_installPercentComplete += 1;
                    FireStatusEvent("Install", fakeData);

                    // A device in direct print mode stops the install with Fail before any port is
                    // built.
                    if (m_connectionManager.IsDeviceInDirectPrintMode(m_networkDeviceToInstall))
                    {
                        installReturnStatus = ReturnStatusType.Fail;
                        m_logger.LogError("Device is in Direct Print Mode, stopping the install.", LogCat.Solo);
                    }
                    else
                    {
                        // This calls the public BuildNetworkPrintPath. When the OS version is 6.2
                        // or above, this worker can therefore block waiting for the user's answer
                        // about device sharing.
                        installReturnStatus = this.BuildNetworkPrintPath(m_networkDeviceToInstall);
                        m_installPercentComplete += 1;
                        FireStatusEvent("Install", fakeData);

                        // The domain name is copied from the discovered device whether or not
                        // BuildNetworkPrintPath succeeded.
                        Installer_NetworkPrinter networkDevice = m_connectionManager.RetrieveDomainNameFromDiscoveredDevice(m_networkDeviceToInstall);
                        m_networkDeviceToInstall.DomainName = networkDevice.DomainName;

                        m_installPercentComplete += 1;
                        FireStatusEvent("Install", fakeData);
                    }
                }

                // A failed network path skips the PDU install, the InstallStatus report and
                // FinishInstall, but InstallComplete still fires with Fail.
                if (installReturnStatus.Equals(ReturnStatusType.Success))
                {
                    Installer_NetworkPrinterPort installerPortUsed = new Installer_NetworkPrinterPort();

                    // A network port set by BuildNetworkPrintPath takes priority. Otherwise a new
                    // port is created that carries only the USB port name.
                    if (m_connectionManager.CurrentNetworkPrinterPort.IsNotNull())
                    {
                        m_logger.LogInfo("Setting Up CurrentNetworkPrinterPort", LogCat.Solo);
                        installerPortUsed = m_connectionManager.CurrentNetworkPrinterPort;
                    }
                    else
                    {
                        m_logger.LogInfo("Setting Up CurrentPrinterUSBPortName", LogCat.Solo);
                        installerPortUsed.PortName = m_connectionManager.CurrentPrinterUSBPortName;
                    }

                    m_pduManager.PrinterPort = installerPortUsed;

                    installReturnStatus = m_pduManager.Install();
                    // Fixed progress: 98 after the PDU install and 99 before FinishInstall. The
                    // completion event sets 100.
                    m_installPercentComplete = 98;
                    FireStatusEvent("Install", fakeData);

                    //If print port correctly configured, FinishInstall to save install data.
                    if (installReturnStatus.Equals(ReturnStatusType.Success))
                    {
                        m_installPercentComplete = m_maximumPercentCompleteDisplayed;
                        FireStatusEvent("Install", fakeData);
                        // Saves install data and shuts down the connection manager on this thread
                        // before InstallComplete fires.
                        FinishInstall();
                    }

                    m_logger.InstallReportInfo("InstallStatus=" + installReturnStatus);
                }

                this.StopStatusEventUpdateTimer();
            }
            catch (Exception ex)
            {
                m_logger.LogError("Exception Caught: " + ex.Message, LogCat.Solo);
                this.StopStatusEventUpdateTimer();
                this.StopThreadWatchDogTimer();
                throw;
            }

            this.UnSubscribeToPDUMgrEvents();
            this.FireInstallCompleteEvent("Install", new CompletionEventData(StatusEventType.Install, installReturnStatus));
            this.StopThreadWatchDogTimer();
            m_canCancel = true;
            m_logger.LogInfo("Install() thread is complete.", LogCat.Solo);
        }

        private void RestartSpoolerIfNeeded()
        {
            // The flag is not cleared here, so every later install in the same session restarts
            // the spooler again.
            if (m_printerUninstalledRestartSpoolerBeforeInstall)
            {
                m_logger.LogInfo("Going to restart the spooler to get Windows sync'd up with the USB ports (avoid the printer offline problem).", LogCat.Solo);
                // "Spooler" is the service name of the Windows print spooler.
                m_serviceManipulator.RestartService("Spooler", 30, 20);
            }
        }

        /// <summary>
        /// This method does the actual post install work within a new thread.
        /// </summary>
        private void ThreadedPostInstall()
        {
            m_logger.PerfReportTrace("Enter CSI PostInstall", false);
            m_logger.LogInfo("Running PostInstall() on new thread.", LogCat.Solo);

            this.SubscribeToPDUMgrEvents();

            try
            {
                m_pduManager.PostInstallFeaturesSelected = this.PostInstallFeaturesSelected;
                m_pduManager.PostInstall();

            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so PostInstallComplete reports Success, or
                // Canceled after a cancel.
                m_logger.LogError("Exception caught in ThreadedPostInstall()", LogCat.Solo);
                m_logger.LogError(ex, LogCat.Solo);
            }

            this.UnSubscribeToPDUMgrEvents();

            this.FirePostInstallCompleteEvent("PostInstall", new CompletionEventData(StatusEventType.PostInstall, ReturnStatusType.Success));
            m_canCancel = true;
            m_logger.LogInfo("PostInstall() thread is complete.", LogCat.Solo);
        }

        /// <summary>
        /// This method does the actual cleanup work within a new thread.
        /// </summary>
        private void ThreadedCleanup()
        {
            m_logger.LogInfo("Running Cleanup() on new thread.", LogCat.Solo);
            this.SubscribeToPDUMgrEvents();

            ReturnStatusType cleanupReturnStatus = ReturnStatusType.Success;

            try
            {
                m_connectionManager.ReleaseExclusiveLock();

                this.RemoveAllUSBEndPoints();

                m_logger.LogInfo("Calling PDU Manager Cleanup()...", LogCat.Solo);
                m_pduManager.Cleanup();
            }
            catch (Exception ex)
            {
                m_logger.LogError("Exception Caught: " + ex.Message, LogCat.Solo);
                throw;
            }
            
            this.UnSubscribeToPDUMgrEvents();

            // cleanupReturnStatus is never changed, so the event reports Success whenever the try
            // block completes.
            this.FireCleanupCompleteEvent("Cleanup", new CompletionEventData(StatusEventType.Cleanup, cleanupReturnStatus));
            this.StopThreadWatchDogTimer();
            m_canCancel = true;

            m_logger.LogInfo("Shutting down the service marshaller.", LogCat.Solo);
            m_difxServiceClient.ShutDownServiceMarshaller();
            m_logger.LogInfo("Cleanup() thread is complete.  Status = " + cleanupReturnStatus, LogCat.Solo);
        }

        /// <summary>
        /// This method does the actual uninstall work within a new thread.
        /// </summary>
        private void ThreadedUninstall()
        {
            m_logger.PerfReportTrace("Enter Uninstall", false);
            m_logger.LogInfo("Running Uninstall() on new thread.", LogCat.Solo);
            
            this.SubscribeToPDUMgrEvents();

            ReturnStatusType uninstallReturnStatus = ReturnStatusType.Success;

            try
            {
                uninstallReturnStatus = m_pduManager.Uninstall();
                ReturnStatusType cmUninstallReturnStatus = m_connectionManager.Uninstall();

                // Same combination rules as the synchronous path in Uninstall.
                if (cmUninstallReturnStatus == ReturnStatusType.Fail)
                {
                    uninstallReturnStatus = ReturnStatusType.Fail;
                }
                else if (uninstallReturnStatus == ReturnStatusType.Success && cmUninstallReturnStatus == ReturnStatusType.Warning)
                {
                    uninstallReturnStatus = ReturnStatusType.Warning;
                }
            }
            catch (Exception ex)
            {
                m_logger.LogError("Exception Caught: " + ex.Message, LogCat.Solo);
                throw;
            }

            this.UnSubscribeToPDUMgrEvents();
            
            this.FireUninstallCompleteEvent("Uninstall", new CompletionEventData(StatusEventType.Uninstall, uninstallReturnStatus));
            this.StopThreadWatchDogTimer();
            m_canCancel = true;
            m_logger.LogInfo("Shutting down the service marshaller.", LogCat.Solo);
            m_difxServiceClient.ShutDownServiceMarshaller();
            m_logger.LogInfo("Uninstall() thread is complete.", LogCat.Solo);

            m_logger.InstallReportInfo("UninstallStatus=" + uninstallReturnStatus);
            m_logger.PerfReportTrace("Exit Uninstall", true);
        }

        #endregion
        
        #region System Checks

        /// <summary>
        /// This method is used to populate the system checks classification list and
        /// and the system check block list, support list, and minimimum only list.
        /// </summary>
        private bool PopulateSystemChecks()
        {
            bool isPopulated = false;

            if (m_installerConfig.SystemConditionItems != null)
            {
                if (m_installerConfig.SystemConditionItems.Count > 0)
                {
                    if (m_installerConfig.SystemCheckConditions != null)
                    {
                        //  Add block conditions to the System Checks Manager
                        isPopulated = true;
                        m_systemChecksManager.BlockCondtions = m_installerConfig.SystemCheckConditions.BlockCondtions;

                        //  Add supported conditions to the System Checks Manager
                        m_systemChecksManager.SupportedConditions = m_installerConfig.SystemCheckConditions.SupportedConditions;

                        //  Add minimum only conditions to the System Checks Manager
                        m_systemChecksManager.MinimumOnlyCondtions = m_installerConfig.SystemCheckConditions.MinimumOnlyConditions;
                        
                    }
                    else
                    {
                        m_logger.LogInfo("InstallerConfig doesn't call out any SystemCheckConditions.", LogCat.Solo);
                    }
                }
                else
                {
                    m_logger.LogInfo("InstallerConfig doesn't call out any SystemConditionItems.", LogCat.Solo);
                }
            }
            else
            {
                m_logger.LogInfo("InstallerConfig doesn't call out any SystemConditionItems.", LogCat.Solo);
            }

            return isPopulated;
        }

        /// <summary>
        /// This method is used to evaluate the system checks 
        /// performed by the SystemChecksManager. 
        /// </summary>
        private ReturnStatusType EvaluateSystemChecks()
        {
            ReturnStatusType returnStatus;

            // A non-empty validation message from the config fails the checks before any system
            // condition is looked at.
            if (string.IsNullOrEmpty(m_installerConfig.ValidationErrorMessage))
            {
                // Scan instances fail on that server configuration before the block and support
                // lists are consulted.
                if (m_installerConfig.IsScanInstance && m_systemChecksManager.IsWin2k8ServerWithoutDesktopExperience)
                {
                    returnStatus = ReturnStatusType.Fail;
                    m_userErrors.SetError(UserError.Win2k8ServerNoDesktopExperience, string.Empty);
                    m_logger.InstallReportError(UserError.Win2k8ServerNoDesktopExperience + " : InstallManager.EvaluateSystemChecks()");
                    m_logger.LogInfo("Scan instance running on a Windows 2008 Server without Device Experience installed. Returning failure.", LogCat.Solo);
                }
                else if (m_systemChecksManager.IsCurrentSystemBlocked())
                {
                    // Block conditions are tested before support, so a system that matches both
                    // fails.
                    returnStatus = ReturnStatusType.Fail;
                    m_logger.LogInfo("A blocking condition on the current system was detected.", LogCat.Solo);
                }
                else if (m_systemChecksManager.IsCurrentSystemSupported())
                {
                    returnStatus = ReturnStatusType.Success;
                    m_logger.LogInfo("The current system is supported.", LogCat.Solo);

                    // The minimum-only check applies only to supported systems. It trims the
                    // feature lists to critical features.
                    if (m_systemChecksManager.IsCurrentSystemMinimumOnly())
                    {
                        HandleForcedMinimumInstall();
                        m_logger.LogInfo("The current system requires a minimum install.", LogCat.Solo);
                        m_logger.InstallReportInfo("MinimumInstallOS=true");
                    }
                    
                    // Fills the cached smart-install result, so later calls without recheck reuse
                    // it.
                    bool isSmartInstallDeviceConnected = IsSmartInstallDeviceConnected(false);
                    m_logger.LogInfo("IsSmartInstallDeviceConnected = " + isSmartInstallDeviceConnected, LogCat.Solo);

                    if (IsWirelessReConfig || IsReConnect)
                    {
                        if (IsSmartInstallSupported)
                        {
                            m_stopDSServiceForNetwork = !m_serviceManipulator.CheckForRunningService(deviceSwitchServiceName);
                            m_serviceManipulator.MakeServiceAutomaticAndStarted(deviceSwitchServiceName);
                        }
                    }

                    m_pduManager.EvaluateSystemChecks();
                }
                else
                {
                    m_logger.LogInfo("The current system is not supported.", LogCat.Solo);
                    returnStatus = ReturnStatusType.Fail;
                }
                // Runs for every outcome except an invalid config.
                this.TryToRemoveSmartInstallExtractionFolder();
            }
            else
            {
                m_logger.LogInfo("The current InstallerConfig.xml is invalid.", LogCat.Solo);
                m_userErrors.SetError(UserError.InvalidInstaller, m_installerConfig.ValidationErrorMessage);
                m_logger.InstallReportError(UserError.InvalidInstaller + " : InstallManager.EvaluateSystemChecks");
                returnStatus = ReturnStatusType.Fail;
            }

            return returnStatus;
        }

        private void TryToRemoveSmartInstallExtractionFolder()
        {
            if (IsSmartInstallSupported)
            {
                string smartInstallExtractionFolder = this.GetSmartInstallExtractionFolder();

                // Both sides are lower case, so the comparison ignores case. m_currentDirectory is
                // read when the object is constructed, so later changes to the working directory
                // are not seen here.
                if (m_currentDirectory.ToLowerInvariant().Contains(smartInstallExtractionFolder))
                {
                    m_logger.LogInfo("We are running from the SmartInstall folder on the HomePath. Lets mark it for delete", LogCat.Solo);
                    // Only marks the folder for removal at the next reboot. Nothing is deleted
                    // now.
                    bool isDeleted = m_fileManipulator.RunOnceExRmDirOnReboot(smartInstallExtractionFolder);
                    m_logger.LogInfo("DeleteOnReboot Complete: " + isDeleted, LogCat.Solo);
                }
            }
        }


        /// <summary>
        /// This method trys to figure out where we extracted Smart Install's SI.msi in the user's homepath.
        /// It builds and returns that directory name.
        /// </summary>
        private string GetSmartInstallExtractionFolder()
        {
            string folderName = "HP_SI_" + ProductInfo.InstanceID;
            string homeDrive = string.Empty;
            try
            {
                homeDrive = Environment.GetEnvironmentVariable("HomeDrive");
            }
            catch(Exception ex)
            {
                m_logger.LogError("Exception trying to get HomeDrive envVar: " + ex.Message, LogCat.Solo);
            }
            if (string.IsNullOrEmpty(homeDrive))
            {
                m_logger.LogInfo("HomeDrive is null or empty", LogCat.Solo);
                // Falls back to drive C when HomeDrive is unset or empty.
                homeDrive = "c:";
            }

            // The result is the prefixed instance ID folder at the root of the home drive,
            // lower-cased. For example, HomeDrive "D:" gives a path starting "d:\".
            string returnDir = Path.Combine(homeDrive + @"\", folderName).ToLowerInvariant();

            m_logger.LogInfo("SmartInstallExtractFolder: " + returnDir, LogCat.Solo);
            return returnDir;
        }

        /// <summary>
        /// This method empties the InstallFeaturesAvailable and InstallFeaturesSelected
        /// lists to only contain critical features (i.e. single thread install without
        /// MinimumBootBlock).
        /// </summary>
        private void HandleForcedMinimumInstall()
        {
            IsForcedMinimumInstall = true;
            List<CustomerVisibleFeature> newFeatures = new List<CustomerVisibleFeature>();
            // Null or empty lists are left untouched. Otherwise only features marked critical are
            // kept, in their original order.
            if (InstallFeaturesAvailable != null)
            {
                if (InstallFeaturesAvailable.Count != 0)
                {
                    foreach (CustomerVisibleFeature featureAvailable in InstallFeaturesAvailable)
                    {
                        if (featureAvailable.IsCritical)
                        {
                            newFeatures.Add(featureAvailable);
                        }
                    }
                    // Writes through to the PDU manager, replacing its list.
                    InstallFeaturesAvailable = newFeatures;
                }
            }

            newFeatures = new List<CustomerVisibleFeature>();
            if (InstallFeaturesSelected != null)
            {
                if (InstallFeaturesSelected.Count != 0)
                {
                    foreach (CustomerVisibleFeature featuredSelected in InstallFeaturesSelected)
                    {
                        if (featuredSelected.IsCritical)
                        {
                            newFeatures.Add(featuredSelected);
                        }
                        
                    }
                    InstallFeaturesSelected = newFeatures;
                }
            }
        }
        #endregion

        private void CheckHWFirstParam()
        {
            if ((m_installerParams != null))
            {
                string hwFirstValue = m_installerParams.GetOption("HWFirst");

                if (hwFirstValue.IsNotNull())
                {
                    // The comparison ignores case, so "true", "True" and "TRUE" all enable it. Any
                    // other value leaves the current flag as it is.
                    if (hwFirstValue.ToUpperInvariant().Equals("TRUE"))
                    {
                        // Sets the field, not the property. The PDU manager is updated once at the
                        // end of this method.
                        this.m_isHWFirst = true;

                        if (m_connectionManager != null)
                        {
                            // HWFirst forces a USB connection, and an HWFirstPort value becomes
                            // the USB port name.
                            m_connectionManager.CurrentConnection = DeviceConnectionType.USB;

                            string hwFirstPortValue = m_installerParams.GetOption("HWFirstPort");

                            if (!string.IsNullOrEmpty(hwFirstPortValue))
                            {
                                m_connectionManager.CurrentPrinterUSBPortName = hwFirstPortValue;
                                m_logger.LogInfo("hwFirstPortValue received and set: " + hwFirstPortValue, LogCat.Solo);
                            }
                        }
                    }
                }
            }
            
            // Runs even without the HWFirst option, pushing the current flag (false by default) to
            // the PDU manager.
            if (m_pduManager != null)
            {
                m_pduManager.IsHWFirst = m_isHWFirst;
            }
        }

        private bool IsNetworkConnectionSpecified()
        {
            bool isNetworkConnectionSpecified = false;
            
            if (m_installerConfig.ConnectionItems.IsNotNull())
            {
                if (m_installerConfig.ConnectionItems.Count > 0)
                {
                    foreach (IXVEVO.InstallConfig.CSI.ConnectionItem connectionItem in m_installerConfig.ConnectionItems)
                    {
                        // True when any item is wired or wireless. The loop does not stop early,
                        // which does not change the result.
                        if (connectionItem.ConnectionType.Equals(DeviceConnectionType.WiredNetwork) ||
                            connectionItem.ConnectionType.Equals(DeviceConnectionType.Wireless))
                        {
                            isNetworkConnectionSpecified = true;
                        }
                    }
                }
            }
            m_logger.LogInfo("Returning: " + isNetworkConnectionSpecified, LogCat.Solo);
            return isNetworkConnectionSpecified;
        }

        private bool DoesRecoveryShortCutExist()
        {
            bool shortCutExists = false;
            string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.Startup);
            
            m_logger.LogInfo("Checking folderPath = " + folderPath + " for Recovery shortcut name: = " + m_recoveryShortCutName, LogCat.Solo);
            if (Directory.Exists(folderPath))
            {
                DirectoryInfo startUpFolder = new DirectoryInfo(folderPath);
                // The shortcut name is set only by a successful Initialize, so before that this
                // returns false.
                if (m_recoveryShortCutName.IsNotNull())
                {
                    foreach (FileInfo fi in startUpFolder.GetFiles())
                    {
                        // Names are compared without regard to case.
                        if (fi.Name.ToUpperInvariant().Equals(m_recoveryShortCutName.ToUpperInvariant()))
                        {
                            return true;
                        }
                    }
                }
            }
            return shortCutExists;
        }

        private string GetInstallationId(IInstallerConfig ic)
        {
            string installationId = null;

            // Returns null when the config, its product info or its installation info is missing.
            // Initialize only logs the value and writes it to the report.
            if(ic != null && ic.ProductInfo != null && ic.InstallationInfo != null)
            {
                string instanceVersion = ic.ProductInfo.InstanceVersion;
                string instanceID = ic.ProductInfo.InstanceID;
                string uniqueIdString = "InstallationID_" + instanceID + "_";
               
                string filePath = ic.InstallationInfo.InstallDataPathPrefix;

                // CreateDirectory also creates any missing parent folders, so the first run on a
                // machine makes the whole install data path.
                if (!Directory.Exists(filePath))
                {
                    Directory.CreateDirectory(filePath);
                }

                // The pattern matches every "InstallationID_<InstanceID>_" file whatever its
                // instance version, so ID files for other instance versions are seen here as well.
                string[] existingInstFiles = Directory.GetFiles(filePath, uniqueIdString + "*");

                bool psuedoInstalled = false;

                if (existingInstFiles.Count() > 0)
                {
                    int guidLength;
                    foreach (string existingFilePath in existingInstFiles)
                    {
                        // Guid.NewGuid() is called only for the length of its string form, 36
                        // characters. The new GUID itself is discarded.
                        guidLength = Guid.NewGuid().ToString().Length;
                        // The ID is cut from the end of the path. A GUID in its default string
                        // form is 36 characters and ".txt" is 4 more, so for a 100-character path
                        // idStart is 100 - 36 - 4 = 60, and the 36 characters from index 60 are
                        // taken. This arithmetic holds only for names in the shape
                        // CreateInstallationIdFile writes, which end in "<GUID>.txt".
                        int idStart = (existingFilePath.Length - guidLength - 4);
                        string existingInstallationId = existingFilePath.Substring(idStart, guidLength);
                        // GetFiles already filtered by the instance ID prefix, so this test adds a
                        // match on the instance version anywhere in the full path. The first file
                        // that passes is reused and the loop stops, so later files are neither
                        // reused nor reported.
                        if (existingFilePath.Contains(instanceVersion) && existingFilePath.Contains(instanceID))
                        {
                            psuedoInstalled = true;
                            installationId = existingInstallationId;
                            break;
                        }
                        // Only files checked before a match are reported as earlier installation
                        // IDs. A file that matches is reused and is not reported.
                        m_logger.InstallReportInfo("PreviousInstallationId=" + existingInstallationId);
                    }
                }
                 
                // When no file for this instance ID and version exists, a new ID file is written.
                // Later runs find that file and return the same ID for as long as it stays on
                // disk.
                if (!psuedoInstalled)
                {
                    // The resulting name is
                    // "InstallationID_<InstanceID>_<InstanceVersion>_<GUID>.txt", which is the
                    // shape the length arithmetic above depends on.
                    installationId = CreateInstallationIdFile(uniqueIdString + instanceVersion + "_",filePath);
                }
            }
            
            return installationId;
        }

        private string CreateInstallationIdFile(string prefix, string filePath)
        {
            Guid g = Guid.NewGuid();
            // The GUID is upper-cased both in the file name and in the returned value, so the two
            // always agree.
            string fileName = prefix + g.ToString().ToUpper();
            // File.Create returns an open FileStream. Close releases the handle at once, leaving
            // an empty file whose name alone carries the ID.
            File.Create(Path.Combine(filePath, fileName + ".txt")).Close();
            return (g.ToString().ToUpper());
        }
    }
}

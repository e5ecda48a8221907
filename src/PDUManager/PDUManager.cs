 /*
  * Drives a list of install engines through the phases of an installation and turns their PDU
  * lists into the feature lists offered to the user. Engines are resolved once in the constructor.
  * Initialize activates them, drops those that report Warning, sums their step totals and builds
  * the install and post-install feature lists. Assigning InstallFeaturesSelected then rebuilds the
  * PDU list and its selection flags, and PrepareToInstall, Install, FinishInstall, PostInstall and
  * Cleanup each run the engines in list order. During each engine call the manager subscribes to
  * the engine's StatusEvent, counts finished steps for the percent-complete properties and
  * re-raises the event through its own StatusEvent.
  */
 using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;

using System.Collections;
using System.Text;
using System.Xml.Serialization;

using IXVEVO.PDUObjects.CSI;
using IXVEVO.InstallConfig.CSI;
using IXVEVO.CommonTools.CSI;

namespace IXVEVO.InstallManager.CSI
{
    /// <summary>
    /// One instance carries a whole installation. The feature lists, step totals, step counts and
    /// started flags are fields shared by all phase methods, and later phases read what earlier
    /// ones left behind. For example, FinishInstall filters the post-install list that Initialize
    /// built and the selection setter adjusted.
    /// </summary>
    public class PDUManager : IPDUManager
    {
        #region member vars

        ILogger m_logger;
        IInstallerConfig m_installerConfig;
        IUserErrors m_userErrors;

        /// <summary>
        /// Engines resolved in the constructor. ActivateAllPDUs removes those whose activation
        /// returned Warning. Every phase, every write-only flag setter and every name search walks
        /// this list in its order.
        /// </summary>
        List<IPDUEngine> m_installablePDUEngineList;
        private readonly IStringLookup m_stringLookup;
        private readonly IRegistryManipulator m_registryManipulator;
        /// <summary>
        /// Holds InstallablePDU objects. BuildFeatureList fills it from the engines' PDU lists
        /// while it is empty. The InstallFeaturesSelected setter replaces it with the reordered
        /// list returned by SetPDUsToInstall.
        /// </summary>
        ArrayList m_installablePDUList;

        /// <summary>
        /// Install-time feature lists built by BuildFeatureList. The Selected lists hold clones, so
        /// changing IsSelected on an Available entry does not change the Selected entry with the
        /// same name.
        /// </summary>
        List<CustomerVisibleFeature> m_installFeaturesAvailable;
        List<CustomerVisibleFeature> m_installFeaturesSelected;
        /// <summary>
        /// Post-install lists. FinishInstall rebuilds them to drop features whose dependencies were
        /// not installed. PostInstall copies the selected names back onto the PDUs before the
        /// engines run.
        /// </summary>
        List<CustomerVisibleFeature> m_postInstallFeaturesAvailable;
        List<CustomerVisibleFeature> m_postInstallFeaturesSelected;
        /// <summary>
        /// Only a cache: the InstalledPDUs getter overwrites it on every read.
        /// </summary>
        List<string> m_installedPDUs;

        /// <summary>
        /// Per-phase progress. The NumSteps total is summed from activated engines in
        /// UpdateNumSteps, and the StepCount grows by one for each status event with a final
        /// status. The Started flag keeps the matching percent property at 0 until the phase method
        /// has been called.
        /// </summary>
        private int m_numStepsPrepareToInstall;
        private int m_stepCountPrepareToInstall;
        private bool m_prepareToInstallStarted;

        private int m_numStepsInstall;
        private int m_stepCountInstall;
        private bool m_installStarted;

        private int m_numStepsCleanup;
        private int m_stepCountCleanup;
        private bool m_cleanupStarted;

        private int m_numStepsUninstall;
        private int m_stepCountUninstall;
        private bool m_uninstallStarted;

        /// <summary>
        /// Raised once for each status event an engine fires while the manager is subscribed, with
        /// the engine's ToString() as sender and the engine's StatusEventData passed through
        /// unchanged.
        /// </summary>
        public event EventHandler StatusEvent;

        #endregion

        #region public methods
        /// <summary>
        /// Set to true only when ActivateAllPDUs returns Success, and never reset.
        /// </summary>
        bool m_isInitialized = false;

        /// <summary>
        /// Resolves the engine list once. Nothing is activated here, so Initialize must run before
        /// any phase method. ConnectionSelection starts at NotSelected and is copied onto each
        /// engine in EngineInstall.
        /// </summary>
        public PDUManager(ILogger logger, IInstallerConfig installerConfig, IUserErrors userErrors, IPDUEngineProvider pduEngineProvider, IStringLookup stringLookup, IRegistryManipulator registryManipulator)
        {
            m_logger = logger;
            m_installerConfig = installerConfig;
            m_userErrors = userErrors;
            m_installablePDUEngineList = pduEngineProvider.ResolveAll();
            m_stringLookup = stringLookup;
            m_installedPDUs = new List<string>();
            m_registryManipulator = registryManipulator;

            ConnectionSelection = DeviceConnectionType.NotSelected;
        }

        #region properties

        public bool IsInitialized
        {
            get
            {
                return m_isInitialized;
            }
        }

        /// <summary>
        /// True as soon as any engine in the current list reports that a reboot is needed. False
        /// with no engines. Engines dropped by Initialize are no longer asked.
        /// </summary>
        public bool IsRebootNeeded
        {
            get
            {
                if (m_installablePDUEngineList.IsNotNull())
                {
                    foreach (InstallPDUEngine engine in m_installablePDUEngineList)
                    {
                        if (engine.IsRebootNeeded)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Write-only and not stored in the manager: the value is pushed to every engine currently
        /// in the list. The four setters below work the same way, so a value set before Initialize
        /// also reaches engines that Initialize removes afterwards.
        /// </summary>
        public bool IsReConnect
        {
            set
            {
                if (m_installablePDUEngineList.IsNotNull())
                {
                    foreach (InstallPDUEngine engine in m_installablePDUEngineList)
                    {
                        engine.IsReConnect = value;
                    }
                }
            }
        }

        public bool IsWirelessReConfig
        {
            set
            {
                if (m_installablePDUEngineList.IsNotNull())
                {
                    foreach (InstallPDUEngine engine in m_installablePDUEngineList)
                    {
                        engine.IsWirelessReConfig = value;
                    }
                }
            }
        }

        public bool IsHWFirst
        {
            set
            {
                if (m_installablePDUEngineList.IsNotNull())
                {
                    foreach (InstallPDUEngine engine in m_installablePDUEngineList)
                    {
                        engine.IsHWFirst = value;
                    }
                }
            }
        }

        public bool IsNetworkHWFirst
        {
            set
            {
                if (m_installablePDUEngineList.IsNotNull())
                {
                    foreach (InstallPDUEngine engine in m_installablePDUEngineList)
                    {
                        engine.IsNetworkHWFirst = value;
                    }
                }
            }
        }

        public bool IsNetworkHWFirstDeviceNotFound
        {
            set
            {
                if (m_installablePDUEngineList.IsNotNull())
                {
                    foreach (InstallPDUEngine engine in m_installablePDUEngineList)
                    {
                        engine.IsNetworkHWFirstDeviceNotFound = value;
                    }
                }
            }
        }

        /// <summary>
        /// Read by the InstallFeaturesSelected setter at assignment time. It must be set before the
        /// selection is assigned to have any effect; the same holds for IsForcedMinimumInstall.
        /// </summary>
        public bool IsMinimumInstall
        {
            get;
            set;
        }

        public bool IsForcedMinimumInstall
        {
            get;
            set;
        }

        /// <summary>
        /// Plain accessors. Assigning here does not re-run any selection logic, unlike
        /// InstallFeaturesSelected.
        /// </summary>
        public List<CustomerVisibleFeature> InstallFeaturesAvailable
        {
            get
            {
                return m_installFeaturesAvailable;
            }

            set
            {
                m_installFeaturesAvailable = value;
            }
        }

        public List<CustomerVisibleFeature> InstallFeaturesSelected
        {
            get
            {
                return m_installFeaturesSelected;
            }

            // Assigning does all of the selection work. SetPDUsToInstall rewrites IsSelected on
            // the PDUs and returns the new m_installablePDUList. Then either the minimum or the
            // recommended handler adjusts the post-install selection. Assigning the same list
            // again repeats all of it.
            set
            {
                m_installFeaturesSelected = value;
                // Must run before the handlers below, because they walk the list returned here.
                m_installablePDUList = SetPDUsToInstall();

                // handle the cases where user requested localized or plain lj install
                if (IsMinimumInstall || IsForcedMinimumInstall)
                {
                    HandleMinimumInstall();
                }
                else
                {
                    HandleRecommendedInstall();
                }
            }
        }

        /// <summary>
        /// Plain accessors. FinishInstall later replaces the field with a rebuilt list, so
        /// references taken earlier point at the old list.
        /// </summary>
        public List<CustomerVisibleFeature> PostInstallFeaturesAvailable
        {
            get
            {
                return m_postInstallFeaturesAvailable;
            }

            set
            {
                m_postInstallFeaturesAvailable = value;
            }
        }

        public List<CustomerVisibleFeature> PostInstallFeaturesSelected
        {
            get
            {
                return m_postInstallFeaturesSelected;
            }

            set
            {
                m_postInstallFeaturesSelected = value;
            }
        }


        /// <summary>
        /// Rebuilt from the engines on every read, replacing the previous field value. Engines
        /// whose InstalledPDUs is null or empty add nothing. Names are kept as given, duplicates
        /// included, in engine order.
        /// </summary>
        public List<string> InstalledPDUs
        {
            get
            {
                m_installedPDUs = new List<string>();

                foreach (IPDUEngine engine in m_installablePDUEngineList)
                {
                    if (engine.InstalledPDUs != null)
                    {
                        if (engine.InstalledPDUs.Count > 0)
                        {
                            foreach (string iPDU in engine.InstalledPDUs)
                            {
                                m_installedPDUs.Add(iPDU);
                            }
                        }
                    }
                }

                return m_installedPDUs;
            }
        }

        /// <summary>
        /// Copied onto each engine's ConnectionType in EngineInstall, before both the critical and
        /// the non-critical install calls.
        /// </summary>
        public DeviceConnectionType ConnectionSelection
        {
            get; set;
        }

        /// <summary>
        /// Passed to every engine's Install through EngineInstall. When non-null it is also
        /// assigned to the engine's PrinterPort before the non-critical pass.
        /// </summary>
        public Installer_NetworkPrinterPort PrinterPort
        {
            get;
            set;
        }

        public Installer_NetworkPrinter NetworkPrinter
        {
            get;
            set;
        }

        /// <summary>
        /// Returns the first non-null value in engine order, or null when no engine has one.
        /// Nothing is cached, so each read searches the engines again.
        /// </summary>
        public string PrintDriverModelName
        {
            get
            {
                string printerName;
                if (m_installablePDUEngineList != null)
                {
                    foreach (InstallPDUEngine consumerPDUEngine in m_installablePDUEngineList)
                    {
                        printerName = consumerPDUEngine.PrintDriverModelName;
                        if (printerName != null)
                        {
                            return printerName;
                        }
                    }
                }
                return null;

            }
        }

        /// <summary>
        /// Uses the same first-non-null search as PrintDriverModelName. FinishInstall relies on it
        /// to copy the name that was found onto engines whose own value is null.
        /// </summary>
        public string PrinterFriendlyName
        {
            get
            {
                string printerName;
                if (m_installablePDUEngineList != null)
                {
                    foreach (InstallPDUEngine consumerPDUEngine in m_installablePDUEngineList)
                    {
                        printerName = consumerPDUEngine.PrinterFriendlyName;
                        if (printerName != null)
                        {
                            return printerName;
                        }
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Returns 0 until PrepareToInstall has been called, then the result of
        /// ComputePercentComplete, which stays between 5 and 99. After a successful
        /// PrepareToInstall the step count equals the total, so this reads 99 when the total is
        /// positive.
        /// </summary>
        public int PrepareToInstallPercentComplete
        {
            get
            {
                if (m_prepareToInstallStarted)
                {
                    m_logger.LogInfo("m_stepCountPrepareToInstall = " + m_stepCountPrepareToInstall + ", m_numStepsPrepareToInstall = " + m_numStepsPrepareToInstall, LogCat.SampleDebug);
                    return ComputePercentComplete(m_stepCountPrepareToInstall, m_numStepsPrepareToInstall);
                }
                else return 0;
            }
        }

        /// <summary>
        /// Same rule for the install phase. Counts come only from status events raised while
        /// EngineInstall is subscribed to an engine.
        /// </summary>
        public int InstallPercentComplete
        {
            get
            {
                if (m_installStarted)
                {
                    m_logger.LogInfo("m_stepCountInstall = " + m_stepCountInstall + ", m_numStepsInstall = " + m_numStepsInstall, LogCat.SampleDebug);
                    return ComputePercentComplete(m_stepCountInstall, m_numStepsInstall);
                }
                else return 0;
            }
        }

        /// <summary>
        /// Cleanup and uninstall use the same scheme as the two properties above, without logging.
        /// </summary>
        public int CleanupPercentComplete
        {
            get
            {
                if (m_cleanupStarted)
                {
                    return ComputePercentComplete(m_stepCountCleanup, m_numStepsCleanup);
                }
                else return 0;
            }
        }

        public int UninstallPercentComplete
        {
            get
            {
                if (m_uninstallStarted)
                {
                    return ComputePercentComplete(m_stepCountUninstall, m_numStepsUninstall);
                }
                else return 0;
            }
        }

        /// <summary>
        /// Set to true by EvaluateSystemChecks when any engine asks for the toolbar. That method
        /// never sets it to false.
        /// </summary>
        public bool IncludeToolbar
        {
            get;
            set;
        }


        /// <summary>
        /// Copied to every engine right before its PostInstall call, as is CurrentConnection.
        /// </summary>
        public string USBPortName
        {
            get;
            set;
        }

        public DeviceConnectionType CurrentConnection
        {
            get;
            set;
        }

        #endregion properties

        /*
*  Initialize():  
*     - Find the PDU Engines installed
*     - Check installer.config to see whether PDU should be activated.
*     - add PDUs to a list for this PDU Engine
*     - if any of this is critical, bail out
*     - Calculate the number of Install steps this PDU Engine will take and store in PDU Engine.
*/
        public ReturnStatusType Initialize()
        {
            // Succeeds only when the config exists, at least one engine was resolved and
            // ActivateAllPDUs returns Success. With a null config or no engines the result stays
            // Failure. ActivateAllPDUs can also return another status; for example, when every
            // engine returns Warning it returns Warning, which records the warning user error and
            // leaves m_isInitialized false.
            m_logger.LogInfo("Entry.", LogCat.CSManager);

            var rtnValue = ReturnStatusType.Failure;

            // Make sure InstallerConfig has been successfully initialized.
            if (m_installerConfig != null)
            {
                // An empty engine list counts as failure before any activation is tried.
                if (m_installablePDUEngineList.Count > 0)
                {
                    rtnValue = ActivateAllPDUs();
                    if (rtnValue.Equals(ReturnStatusType.Success))
                    {
                        m_isInitialized = true;
                    }
                }
                else
                {
                    rtnValue = ReturnStatusType.Failure;
                }

            }
            // Only Failure and Warning are reported to the user. Any other status that is not
            // Success, such as NoOp, passes through without a user error.
            switch (rtnValue)
            {
                case ReturnStatusType.Failure:
                    m_userErrors.SetError(UserError.PDUManagerInitializeFailure);
                    m_logger.InstallReportError(UserError.PDUManagerInitializeFailure + " : PDUManager.Initialize()");
                    break;
                case ReturnStatusType.Warning:
                    m_userErrors.SetError(UserError.PDUManagerInitializeWarning);
                    break;
            }

            m_logger.LogInfo("returning " + rtnValue, LogCat.InstallProfile);

            return rtnValue;
        }

        /*
         *  PrepareToInstall():  
         *     - Loop through all PDU Engines calling their PrepareToInstall() method
         */
        public ReturnStatusType PrepareToInstall()
        {
            // Runs the engines in order and stops at the first Failure. A Warning does not stop
            // the loop, but the whole phase still ends as Failure. The generic user error is set
            // only when no error has been recorded yet, so a more specific error set earlier is
            // kept.
            m_logger.LogInfo("Entry.", LogCat.InstallProfile);
            // Set before the loop so PrepareToInstallPercentComplete reports progress while the
            // engines run.
            m_prepareToInstallStarted = true;
            ReturnStatusType rtnValue;

            bool isWarning = false;
            bool isError = false;

            foreach (InstallPDUEngine engine in m_installablePDUEngineList)
            {
                // Subscribing only around the call keeps exactly one handler per engine. Without
                // the matching unsubscribe, each later phase would add another handler and count
                // every step more than once.
                SubscribeToPDUEngineEvents(engine);
                m_logger.LogInfo("Calling PrepareToInstall() for PDU Engine: " + engine.PDUEngineName, LogCat.InstallProfile);
                rtnValue = engine.PrepareToInstall();
                UnSubscribeToPDUEngineEvents(engine);

                if (rtnValue.Equals(ReturnStatusType.Failure))
                {
                    isError = true;
                    m_logger.LogInfo("Error encountered during PrepareToInstall phase.", LogCat.InstallProfile);
                    break;
                }
                else if (rtnValue.Equals(ReturnStatusType.Warning))
                {
                    isWarning = true;
                    m_logger.LogInfo("Warning encountered during PrepareToInstall phase.  This will be reported as an error.", LogCat.InstallProfile);
                }
            }

            if (isError || isWarning)
            {
                rtnValue = ReturnStatusType.Failure;
                if (!m_userErrors.IsUserErrorPresent)
                {
                    m_userErrors.SetError(UserError.PDUManagerPrepareToInstallFailure, "strRebootAndRestart");
                    m_logger.InstallReportError(UserError.PDUManagerPrepareToInstallFailure + " : PDUManager.PrepareToInstall()");
                }
            }
            else
            {
                // Forces progress to the full total after success. PrepareToInstallPercentComplete
                // then returns 99 even if the engines sent fewer step events than they declared,
                // or 5 when the total is 0.
                m_stepCountPrepareToInstall = m_numStepsPrepareToInstall;
                rtnValue = ReturnStatusType.Success;
            }

            m_logger.LogInfo("returning " + rtnValue, LogCat.InstallProfile);
            return rtnValue;
        }

        /*
         *  Install():  
         *     - Loop through all PDU Engines calling their Install() method
         *     - The PDU Engine will loop through all of its PDU objects calling Install() on each one.
         *     - If the result of any Install() is failure, stop and return with failure.
         */
        public ReturnStatusType Install()
        {
            // Makes two passes over the same engines. First each engine's Install is called with
            // criticalInstall true, in order, and any result other than Success stops the loop and
            // fails the phase. Only after every engine succeeds does the second pass call Install
            // with criticalInstall false on every engine.
            m_logger.LogInfo("Entry.", LogCat.InstallPhase);
            m_installStarted = true;

            // Stays Success when there are no engines, since neither pass then runs.
            ReturnStatusType returnStatus = ReturnStatusType.Success;

            //critical PDUs need to be installed first and sequentially so that the Print Queue exists before trying
            //to install the rest of the PDUs.
            m_logger.LogInfo("Calling Install() for Critial PDUs", LogCat.InstallProfile);
            foreach (IPDUEngine consumerPDUEng in m_installablePDUEngineList)
            {
                var instPDUEngine = (InstallPDUEngine) consumerPDUEng;
                returnStatus = EngineInstall(instPDUEngine, true);
                // A Warning counts as failure here and is rewritten to Failure before the loop
                // breaks.
                if (!(returnStatus.Equals(ReturnStatusType.Success)))
                {
                    returnStatus = ReturnStatusType.Failure;
                    m_userErrors.SetError(UserError.PDUManagerInstallFailure, "strErrorDetailClickCancelToCancel");
                    m_logger.InstallReportError(UserError.PDUManagerInstallFailure + ": PDUManager.Install()");
                    break;
                }
            }

            //Non-critical PDUs can be installed in any order.
            if (returnStatus.Equals(ReturnStatusType.Success))
            {
                m_logger.LogInfo("Calling Install() for Non-Critial PDUs", LogCat.InstallProfile);
                foreach (IPDUEngine consumerPDUEng in m_installablePDUEngineList)
                {
                    var instPDUEngine = (InstallPDUEngine)consumerPDUEng;
                    // EngineInstall also hands PrinterPort to Install as an argument. Here it is
                    // additionally stored on the engine before the non-critical call.
                    if (PrinterPort != null)
                    {
                        m_logger.LogInfo("Setting Up instPDUEngine Port to: " + PrinterPort.PortName, LogCat.InstallProfile);
                        instPDUEngine.PrinterPort = PrinterPort;
                    }
                    // The result of the non-critical call is not captured, so it does not change
                    // returnStatus.
                    EngineInstall(instPDUEngine, false);
                }
            }

            m_logger.LogInfo("returning " + returnStatus, LogCat.InstallProfile);

            return returnStatus;
        }

        /*
         * FinishInstall()
         * 1.  Set the PrintFriendlyName. The PDUManager's PrinterFriendlyName is
         *     propagated down into the engines that have no name set yet.
         */

        public void FinishInstall()
        {
            // Copies the first engine-reported friendly name onto engines that have none, then
            // rebuilds both post-install feature lists from m_installablePDUList. A feature is
            // kept only if its PDU is visible post-install, every name in its DependentUponPDU
            // appears in InstalledPDUs, and the current available list has a feature with that
            // name. Kept entries are clones, and the selected list follows each old available
            // entry's IsSelected, not the old selected list.
            m_logger.LogInfo("Entry.", LogCat.InstallPhase);

            // Propagate the PrinterFriendlyName to the PDU engines
            if (this.PrinterFriendlyName != null)
            {
                // The property searches the engines each time it is read. Because it returns the
                // first non-null name, the engine that supplied the name is left unchanged by the
                // loop below.
                m_logger.LogInfo(string.Format("In FinishInstall(), PrinterFriendlyName is {0}", this.PrinterFriendlyName), LogCat.InstallProfile);
                foreach (InstallPDUEngine iPDUEngine in m_installablePDUEngineList)
                {
                    // If the printer name is not set on the instPDUEngine, set it with the PDUManager's PrinterFriendlyName
                    if (iPDUEngine.PrinterFriendlyName.IsNull())
                    {
                        m_logger.LogInfo(string.Format("In FinishInstall(), PrinterFriendlyName for instPDUEngine, {0}, null", iPDUEngine.PDUEngineName), LogCat.InstallProfile);
                        iPDUEngine.PrinterFriendlyName = this.PrinterFriendlyName;
                    }
                    else
                    {
                        m_logger.LogInfo(string.Format("In FinishInstall(), PrinterFriendlyName for instPDUEngine, {0}, is not null", iPDUEngine.PDUEngineName), LogCat.InstallProfile);
                    }
                }
            }
            else
            {
                m_logger.LogInfo("In FinishInstall(), PrinterFriendlyName is null", LogCat.InstallProfile);
            }

            // Add CVFs to lookup dictionary so we can quickly see which CVFs we can use to re-create the
            // m_postInstallFeaturesAvailable list.
            var availablePostInstallCvfLookup = new Dictionary<string, CustomerVisibleFeature>(StringComparer.OrdinalIgnoreCase);
            // The lookup ignores case. A later feature with the same name overwrites an earlier
            // one.
            foreach (CustomerVisibleFeature cvf in m_postInstallFeaturesAvailable)
            {
                availablePostInstallCvfLookup[cvf.Name] = cvf;
                m_logger.LogInfo("In FinishInstall(), added Post Install CVF to dictionary: " + cvf.Name, LogCat.InstallProfile);
            }

            var newPostInstallFeaturesAvailable = new List<CustomerVisibleFeature>();
            var newPostInstallFeaturesSelected = new List<CustomerVisibleFeature>();

            // Loop through installablePDUList so that we can check for dependencies and see if 
            // newly installed PDUs or ones that were already present prior to install.
            // Only include CVF for Post Install if all PDU dependencies were installed. 
            bool isMissingDep;
            CustomerVisibleFeature tempCVF;
            // Walks the list last produced by SetPDUsToInstall, or by BuildFeatureList if no
            // selection was ever assigned.
            foreach (InstallablePDU instPDU in m_installablePDUList)
            {
                isMissingDep = false;
                if (instPDU.IsCustomerVisiblePostInstall)
                {
                    // A PDU with a null or empty dependency list passes the check.
                    if (instPDU.DependentUponPDU.IsNotNull() && instPDU.DependentUponPDU.Count > 0)
                    {
                        foreach (string depName in instPDU.DependentUponPDU)
                        {
                            // InstalledPDUs is rebuilt from the engines on each access, and
                            // List.Contains compares names exactly, unlike the case-insensitive
                            // lookup. Example: dependencies [X, Y] with only X installed log a
                            // warning for Y and drop the feature.
                            if (!(this.InstalledPDUs.Contains(depName)))
                            {
                                isMissingDep = true;
                                m_logger.LogWarning("A required dependency " + depName + " was not installed for " + instPDU.PDUName, LogCat.InstallProfile);
                                break;
                            }
                            else
                            {
                                m_logger.LogInfo("A required dependency " + depName + " was successfully installed for " + instPDU.PDUName, LogCat.InstallProfile);
                            }
                        }
                    }

                    if (!isMissingDep)
                    {
                        // A PDU that is visible post-install but missing from the available list,
                        // for example because the list was replaced, adds nothing.
                        if (availablePostInstallCvfLookup.ContainsKey(instPDU.PDUName))
                        {
                            tempCVF = availablePostInstallCvfLookup[instPDU.PDUName];
                            newPostInstallFeaturesAvailable.Add(tempCVF.Clone());
                            m_logger.LogInfo("Added Post Install CVF to new m_postInstallFeaturesAvailable list: " + tempCVF.Name, LogCat.InstallProfile);

                            // Reads the old available entry, so selections made through
                            // HandleRecommendedInstall or HandleMinimumInstall carry over into the
                            // new lists.
                            if (tempCVF.IsSelected)
                            {
                                newPostInstallFeaturesSelected.Add(tempCVF.Clone());
                                m_logger.LogInfo("Post Install CVF was selected, so added to new m_postInstallFeaturesSelected list: " + tempCVF.Name, LogCat.InstallProfile);
                            }
                        }
                    }
                }
            }

            // Replacing both fields discards the old CustomerVisibleFeature objects. Callers that
            // still hold the previous lists do not see the filtered result.
            m_postInstallFeaturesAvailable = newPostInstallFeaturesAvailable;
            m_postInstallFeaturesSelected = newPostInstallFeaturesSelected;


            m_logger.LogInfo("Returning ", LogCat.InstallProfile);
        }


        /*
         *  PostInstall():  
         *     - Loop through all PDU Engines calling their PostInstall() method
         */
        public ReturnStatusType PostInstall()
        {
            // Unlike PrepareToInstall, every engine runs even after a failure. The result is the
            // worst status seen, with Failure above Warning above Success. No percent-complete
            // property covers this phase.
            m_logger.LogInfo("Entry.", LogCat.InstallPhase);
            ReturnStatusType rtnValue;

            bool isWarning = false;
            bool isError = false;

            // Copies the user's post-install choices onto each PDU's IsSelected before any engine
            // runs, so the engines see choices made after FinishInstall.
            UpdatePostInstallFeaturesSelected();

            foreach (InstallPDUEngine engine in m_installablePDUEngineList)
            {
                SubscribeToPDUEngineEvents(engine);

                // Set right before each call, so every engine gets the manager's current values.
                engine.USBPortName = USBPortName;
                engine.CurrentConnection = CurrentConnection;
                rtnValue = engine.PostInstall();

                UnSubscribeToPDUEngineEvents(engine);

                if (rtnValue.Equals(ReturnStatusType.Failure))
                {
                    isError = true;
                }
                else if (rtnValue.Equals(ReturnStatusType.Warning))
                {
                    isWarning = true;
                }
            }


            if (isError)
            {
                rtnValue = ReturnStatusType.Failure;
            }
            else if (isWarning)
            {
                rtnValue = ReturnStatusType.Warning;
            }
            else
            {
                rtnValue = ReturnStatusType.Success;
            }

            m_logger.LogInfo("returning " + rtnValue, LogCat.InstallProfile);

            return rtnValue;
        }

        /*  Cleanup():   */
        public ReturnStatusType Cleanup()
        {
            // Uses the same run-all, worst-status rule as PostInstall. The started flag lets
            // CleanupPercentComplete leave 0.
            m_logger.LogInfo("Entry.", LogCat.InstallProfile);
            m_cleanupStarted = true;

            ReturnStatusType rtnValue;

            bool isWarning = false;
            bool isError = false;

            foreach (InstallPDUEngine instPDUEngine in m_installablePDUEngineList)
            {
                SubscribeToPDUEngineEvents(instPDUEngine);

                rtnValue = instPDUEngine.Cleanup();

                UnSubscribeToPDUEngineEvents(instPDUEngine);

                if (rtnValue.Equals(ReturnStatusType.Failure))
                {
                    isError = true;
                }
                else if (rtnValue.Equals(ReturnStatusType.Warning))
                {
                    isWarning = true;
                }
            }


            if (isError)
            {
                rtnValue = ReturnStatusType.Failure;
            }
            else if (isWarning)
            {
                rtnValue = ReturnStatusType.Warning;
            }
            else
            {
                rtnValue = ReturnStatusType.Success;
            }
            m_logger.LogInfo("returning " + rtnValue, LogCat.InstallProfile);
            return rtnValue;
        }

        public ReturnStatusType Uninstall()
        {
            // Uses the same run-all, worst-status rule as PostInstall. Status events of type
            // Uninstall feed UninstallPercentComplete through the subscription.
            m_logger.LogInfo("Entry.", LogCat.InstallProfile);
            m_uninstallStarted = true;

            ReturnStatusType rtnValue;

            bool isWarning = false;
            bool isError = false;

            foreach (InstallPDUEngine engine in m_installablePDUEngineList)
            {
                SubscribeToPDUEngineEvents(engine);

                rtnValue = engine.Uninstall();

                UnSubscribeToPDUEngineEvents(engine);

                if (rtnValue.Equals(ReturnStatusType.Failure))
                {
                    isError = true;
                }
                else if (rtnValue.Equals(ReturnStatusType.Warning))
                {
                    isWarning = true;
                }
            }

            if (isError)
            {
                rtnValue = ReturnStatusType.Failure;
            }
            else if (isWarning)
            {
                rtnValue = ReturnStatusType.Warning;
            }
            else
            {
                rtnValue = ReturnStatusType.Success;
            }
            m_logger.LogInfo("returning " + rtnValue, LogCat.InstallProfile);
            return rtnValue;
        }


        public ReturnStatusType EvaluateSystemChecks()
        {
            // Calls every engine's EvaluateSystemChecks and ignores their results, so this method
            // returns Success unless something throws. The toolbar decision is an OR over all
            // engines: one engine with IncludeToolbar true keeps the toolbar features.
            m_logger.LogInfo("Entry.", LogCat.InstallProfile);
            ReturnStatusType rtnValue = ReturnStatusType.Success;
            bool include_toolbar = false;

            foreach (InstallPDUEngine engine in m_installablePDUEngineList)
            {
                m_logger.LogInfo("Calling EvaluateSystemChecks() for PDU Engine: " + engine.PDUEngineName, LogCat.InstallProfile);
                engine.EvaluateSystemChecks();
                if (engine.IncludeToolbar == true)
                {
                    include_toolbar = true;
                }
            }

            if (include_toolbar == true)
            {
                this.IncludeToolbar = true;
                m_logger.LogInfo("Toolbar will be included.", LogCat.InstallProfile);
            }
            else
            {
                // Removes toolbar entries from the two install lists only. The post-install lists
                // and m_installablePDUList keep them.
                RemoveToolbarFromInstallFeatures();
                m_logger.LogInfo("Toolbar will *not* be included.", LogCat.InstallProfile);
            }

            return rtnValue;
        }

        public bool DisableSNP(string printerFriendlyName)
        {
            // Returns true only when a name was given and the registry write reports success. A
            // null name does nothing and returns false.
            var retVal = false;
            if (printerFriendlyName != null)
            {
                m_logger.LogInfo("Attempting to Disable SNP on Printer = " + printerFriendlyName, LogCat.InstallProfile);
                // Disable SNP by adding a registry key to the OXPd Settings folder
                if (m_registryManipulator.SetSNPAlertsSettingToDisabled(printerFriendlyName))
                {
                    m_logger.LogInfo("Successfully wrote registry key to disable SNP.", LogCat.SampleDebug);
                    retVal = true;
                }
                else
                {
                    m_logger.LogInfo("Attempt to disable SNP failed.", LogCat.SampleDebug);
                }
            }
            else
            {
                m_logger.LogInfo("No printer friendly name set.  No action taken.", LogCat.SampleDebug);
            }

            return retVal;
        }

        public ReturnStatusType UninstallUSBSOWPrinter(string portName)
        {
            // Every engine is tried with the same model name and port. The result is Success if at
            // least one engine returned Success, and Failure otherwise, including when there are
            // no engines or every engine returned Warning.
            var returnValue = ReturnStatusType.Failure;

            m_logger.LogInfo("starting to UninstallUSBSOWPrinter ", LogCat.InstallProfile);
            

            // The first non-null model name among the engines, which may be null and is then
            // passed on as is.
            var printerName = this.PrintDriverModelName;
            foreach (InstallPDUEngine instPDUEngine in m_installablePDUEngineList)
            {
                var tmpRetVal = instPDUEngine.UninstallUSBSOWPrinter(printerName, portName);
                m_logger.LogInfo("UninstallUSBSOWPrinter returned " + tmpRetVal, LogCat.InstallProfile);
                if (ReturnStatusType.Success == tmpRetVal)
                {
                    m_logger.LogInfo("UninstallUSBSOWPrinter saw success" + tmpRetVal, LogCat.InstallProfile);
                    returnValue = tmpRetVal;
                }
            }



            m_logger.LogInfo("UninstallUSBSOWPrinter returning " + returnValue, LogCat.InstallProfile);
            return returnValue;
        }

        public ReturnStatusType UninstallPrintQueues()
        {
            // Uses the same any-success rule as UninstallUSBSOWPrinter, passing only the model
            // name.
            var returnValue = ReturnStatusType.Failure;

            m_logger.LogInfo("starting to UninstallPrintQueues ", LogCat.InstallProfile);
   
            var printerName = this.PrintDriverModelName;
            foreach (InstallPDUEngine instPDUEngine in m_installablePDUEngineList)
            {
                var tmpRetVal = instPDUEngine.UninstallPrintQueues(printerName);
                m_logger.LogInfo("UninstallPrintQueues returned " + tmpRetVal, LogCat.InstallProfile);
                if (ReturnStatusType.Success == tmpRetVal)
                {
                    m_logger.LogInfo("UninstallPrintQueues saw success" + tmpRetVal, LogCat.InstallProfile);
                    returnValue = tmpRetVal;
                }
            }
            
                

            m_logger.LogInfo("UninstallPrintQueues returning " + returnValue, LogCat.InstallProfile);
            return returnValue;
        }

        /// <summary>
        /// Update the localized names of the PDUs and features.   This can be called
        /// after the UI language has been changed and we want to reflect that change.
        /// </summary>
        public void UpdateLocStrings()
        {
            // Does nothing until the PDU list exists. For each PDU the name is looked up again by
            // LocalizationKey, falling back to PDUName. Only when it has changed are entries with
            // the same Name in all four feature lists updated, using an exact, case-sensitive
            // match, because those entries hold their own copy of the localized name.
            if (m_installablePDUList != null)
            {
                string originalLocName;
                foreach (InstallablePDU pdu in m_installablePDUList)
                {
                    originalLocName = pdu.LocalizedName;
                    pdu.LocalizedName = GetLocStringIfAvailable(pdu.LocalizationKey, pdu.PDUName);
                    if (!(pdu.LocalizedName.Equals(originalLocName)))
                    {
                        if (InstallFeaturesAvailable != null)
                        {
                            foreach (CustomerVisibleFeature cvf in InstallFeaturesAvailable)
                            {
                                if (cvf.Name.Equals(pdu.PDUName))
                                {
                                    cvf.LocalizedName = pdu.LocalizedName;
                                }
                            }
                        }

                        if (InstallFeaturesSelected != null)
                        {
                            foreach (CustomerVisibleFeature cvf in InstallFeaturesSelected)
                            {
                                if (cvf.Name.Equals(pdu.PDUName))
                                {
                                    cvf.LocalizedName = pdu.LocalizedName;
                                }
                            }
                        }

                        if (PostInstallFeaturesAvailable != null)
                        {
                            foreach (CustomerVisibleFeature cvf in PostInstallFeaturesAvailable)
                            {
                                if (cvf.Name.Equals(pdu.PDUName))
                                {
                                    cvf.LocalizedName = pdu.LocalizedName;
                                }
                            }

                        }

                        if (PostInstallFeaturesSelected != null)
                        {
                            foreach (CustomerVisibleFeature cvf in PostInstallFeaturesSelected)
                            {
                                if (cvf.Name.Equals(pdu.PDUName))
                                {
                                    cvf.LocalizedName = pdu.LocalizedName;
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region private methods

        //==========================================================================================================
        //
        // From here down is the private interface used for implementation
        //
        //==========================================================================================================


        private ReturnStatusType EngineInstall(InstallPDUEngine instPDUEngine, bool criticalInstall)
        {
            // Pushes the current connection type and network printer onto the engine before every
            // call, so changes to these properties between the critical and non-critical passes
            // reach the engine. Step events are counted only while the engine's Install runs.
            instPDUEngine.ConnectionType = ConnectionSelection;
            instPDUEngine.NetworkPrinter = NetworkPrinter;

            SubscribeToPDUEngineEvents(instPDUEngine);
            ReturnStatusType rtnvalue = instPDUEngine.Install(PrinterPort, criticalInstall);
            UnSubscribeToPDUEngineEvents(instPDUEngine);

            return rtnvalue;
        }

        private ArrayList GetFullPDUEngineList()
        {
            // Copies the engine list into a separate ArrayList. When the list is unset the copy is
            // empty.
            var pduEngineList = new ArrayList();

            if (m_installablePDUEngineList != null)
            {
                foreach (IPDUEngine engine in m_installablePDUEngineList)
                {
                    pduEngineList.Add(engine);
                }
            }
            return pduEngineList;
        }
        private ReturnStatusType ActivateAllPDUs()
        {
            // Starts at NoOp so that, with no Success and no Failure, the last engine's status is
            // returned instead of Success. Engines returning Warning are collected and removed
            // after the loop, and only Success engines add their step totals. The first Failure
            // stops the loop and skips both removal and feature building. Example: results
            // [Warning, Success] remove the first engine and return Success; [Warning, Warning]
            // remove both and return Warning.
            ReturnStatusType rtnVal = ReturnStatusType.NoOp;

            var unusedPDUEngines = new ArrayList();

            bool fatalError = false;
            bool anyEngineActivated = false;
            // Iterating a copy keeps this loop apart from the list that CleanUpUnusedPDUEngines
            // edits afterwards.
            var pduEngineList = GetFullPDUEngineList();

            foreach (IPDUEngine engine in pduEngineList)
            {
                rtnVal = engine.ActivatePDUsForThisEngine();
                // Any other status only overwrites rtnVal. That engine stays in the list without
                // adding step totals.
                switch (rtnVal)
                {
                    case ReturnStatusType.Failure:
                        fatalError = true;
                        break;
                    case ReturnStatusType.Warning:
                        unusedPDUEngines.Add(engine);
                        break;
                    case ReturnStatusType.Success:
                        UpdateNumSteps(engine);
                        anyEngineActivated = true;
                        break;
                }

                if (fatalError)
                {
                    break;
                }
            }

            if (fatalError)
            {
                rtnVal = ReturnStatusType.Failure;
            }
            else
            {
                CleanUpUnusedPDUEngines(unusedPDUEngines);
                // Built after the removal, so PDUs of dropped engines never become features.
                BuildFeatureList();
                if (anyEngineActivated)
                {
                    rtnVal = ReturnStatusType.Success;
                }
            }

            return rtnVal;
        }

        private void CleanUpUnusedPDUEngines(ArrayList unusedPDUEngines)
        {
            foreach (PDUEngine engine in unusedPDUEngines)
            {
                m_installablePDUEngineList.Remove(engine);
            }
        }

        private void BuildFeatureList()
        {
            // Fills m_installablePDUList only while it is empty, so a list already replaced by
            // SetPDUsToInstall is kept. The feature lists are created on first use and appended
            // to, not cleared.
            if (m_installablePDUList == null)
                m_installablePDUList = new ArrayList();

            if (m_installablePDUList.Count.Equals(0))
            {
                // Every PDU from every remaining engine goes in. The loop below then treats each
                // one as an InstallablePDU.
                foreach (IPDUEngine consumerPDUEngine in m_installablePDUEngineList)
                {
                    if (consumerPDUEngine.PDUList.IsNotNull())
                    {
                        foreach (IXVEVO.PDUObjects.CSI.PDU p in consumerPDUEngine.PDUList)
                        {
                            m_installablePDUList.Add(p);
                        }
                    }
                }
            }

            if (m_installFeaturesAvailable == null)
            {
                m_installFeaturesAvailable = new List<CustomerVisibleFeature>();
            }

            if (m_installFeaturesSelected == null)
            {
                m_installFeaturesSelected = new List<CustomerVisibleFeature>();
            }

            if (m_postInstallFeaturesAvailable == null)
            {
                m_postInstallFeaturesAvailable = new List<CustomerVisibleFeature>();
            }

            if (m_postInstallFeaturesSelected == null)
            {
                m_postInstallFeaturesSelected = new List<CustomerVisibleFeature>();
            }

            CustomerVisibleFeature tempCVFInstall;
            CustomerVisibleFeature tempCVFPostInstall;

            // Each PDU yields an install entry, a post-install entry, both or neither, depending
            // on its two visibility flags. The PDU's IsSelected decides whether a clone also goes
            // into the matching selected list.
            foreach (InstallablePDU instPDU in m_installablePDUList)
            {
                tempCVFInstall = new CustomerVisibleFeature();
                tempCVFPostInstall = new CustomerVisibleFeature();
                if (instPDU.IsCustomerVisibleAtInstall == true)
                {
                    tempCVFInstall.Name = instPDU.PDUName;

                    // A null LocalizedName falls back to PDUName, for both entries.
                    if (instPDU.LocalizedName == null)
                    {
                        tempCVFInstall.LocalizedName = instPDU.PDUName;
                    }
                    else
                    {
                        tempCVFInstall.LocalizedName = instPDU.LocalizedName;
                    }

                    tempCVFInstall.IsCritical = instPDU.IsCritical;
                    tempCVFInstall.IsCustomerVisibleAtInstall = instPDU.IsCustomerVisibleAtInstall;
                    tempCVFInstall.IsCustomerVisiblePostInstall = instPDU.IsCustomerVisiblePostInstall;
                    tempCVFInstall.IsIndividuallySelectable = instPDU.IsIndividuallySelectable;
                    tempCVFInstall.IsSelected = instPDU.IsSelected;
                    tempCVFInstall.IsInternetComponent = instPDU.IsInternetComponent;
                    tempCVFInstall.IsToolbar = instPDU.IsToolbar;
                    m_installFeaturesAvailable.Add(tempCVFInstall);
                    if (instPDU.IsSelected == true)
                    {
                        m_installFeaturesSelected.Add(tempCVFInstall.Clone());
                    }

                }
                if (instPDU.IsCustomerVisiblePostInstall == true)
                {
                    tempCVFPostInstall.Name = instPDU.PDUName;

                    if (instPDU.LocalizedName == null)
                    {
                        tempCVFPostInstall.LocalizedName = instPDU.PDUName;
                    }
                    else
                    {
                        tempCVFPostInstall.LocalizedName = instPDU.LocalizedName;
                    }

                    tempCVFPostInstall.IsCritical = instPDU.IsCritical;
                    tempCVFPostInstall.IsCustomerVisibleAtInstall = instPDU.IsCustomerVisibleAtInstall;
                    tempCVFPostInstall.IsCustomerVisiblePostInstall = instPDU.IsCustomerVisiblePostInstall;
                    tempCVFPostInstall.IsIndividuallySelectable = instPDU.IsIndividuallySelectable;
                    tempCVFPostInstall.IsSelected = instPDU.IsSelected;

                    tempCVFPostInstall.IsInternetComponent = instPDU.IsInternetComponent;

                    tempCVFPostInstall.IsToolbar = instPDU.IsToolbar;

                    // IsVisibleOnReconfig becomes true if any post-install action is visible on
                    // reconfig. It is never set to false here, so otherwise it stays as
                    // constructed.
                    if (instPDU.PostInstallActions != null && instPDU.PostInstallActions.Count > 0)
                    {
                        foreach (PDUEngineActionItem action in instPDU.PostInstallActions)
                        {
                            if (action.VisibleOnReconfig)
                            {
                                tempCVFPostInstall.IsVisibleOnReconfig = action.VisibleOnReconfig;
                            }
                        }
                    }

                    m_postInstallFeaturesAvailable.Add(tempCVFPostInstall);
                    if (instPDU.IsSelected == true)
                    {
                        m_postInstallFeaturesSelected.Add(tempCVFPostInstall.Clone());
                    }
                }
            }
        }

        private void UpdatePostInstallFeaturesSelected()
        {
            // Resets IsSelected to false on every post-install-visible PDU, then sets it back to
            // true when a feature in PostInstallFeaturesSelected has the same Name, by exact
            // match. A null selected list leaves all those PDUs deselected. PDUs that are not
            // visible post-install keep the flag set by the install selection.
            if (m_installablePDUEngineList.IsNotNull())
            {
                foreach (InstallablePDU instPDU in m_installablePDUList)
                {
                    if (instPDU.IsNotNull())
                    {
                        if (instPDU.IsCustomerVisiblePostInstall == true)
                        {
                            //default to false, then update
                            instPDU.IsSelected = false;

                            if (this.PostInstallFeaturesSelected.IsNotNull())
                            {
                                foreach (CustomerVisibleFeature cvf in this.PostInstallFeaturesSelected)
                                {
                                    if (cvf.IsNotNull())
                                    {
                                        if (cvf.Name.Equals(instPDU.PDUName))
                                        {
                                            instPDU.IsSelected = true;
                                        }
                                    }
                                    else
                                    {
                                        m_logger.LogInfo("Null found cvf", LogCat.InstallProfile);
                                    }
                                }
                            }
                            else
                            {
                                m_logger.LogInfo("Null found PostInstallFeaturesSelected", LogCat.InstallProfile);
                            }
                        }
                    }
                    else
                    {
                        m_logger.LogInfo("Null found instPDU", LogCat.InstallProfile);
                    }
                }
            }
            else
            {
                m_logger.LogInfo("Null found m_installablePDUEngineList", LogCat.InstallProfile);
            }
        }

        /// <summary>
        /// SetPDUsToInstall goes through the list of CVFs which consists of what
        /// is displayed to the user.  There could be dependent PDUs that the user doesn't
        /// see so SetPDUsToInstall will turn on the IsSelected field for any dependent PDU.
        /// </summary>
        private ArrayList SetPDUsToInstall()
        {
            // Returns a new list holding every PDU of m_installablePDUList, reordered. Each
            // selected feature's dependencies come first, then the PDU itself, and then all PDUs
            // not yet added, in their old order. Dependencies are followed one level only.
            // Example: unselected D and selected A both depend on B. Pass one sets B false, pass
            // two sets B true again and adds it, so the result starts [B, A].
            var pdusToInstall = new ArrayList();

            m_logger.LogInfo("In SetPDUsToInstall(), # items in m_installablePDUList = " + m_installablePDUList.Count, LogCat.InstallProfile);

            // Setup a look up based on instPDU name
            var installablePduLookup = new Dictionary<string, InstallablePDU>(StringComparer.OrdinalIgnoreCase);
            // The lookup ignores case and holds only non-critical PDUs, so a dependency name that
            // matches only a critical PDU is not found in it.
            foreach (InstallablePDU instPDU in m_installablePDUList)
            {
                // We don't want to do anything with critical PDUs b/c those will always be installed
                // A critical PDU cannot have dependencies, so skip it.
                if (!instPDU.IsCritical)
                {
                    // A later PDU with the same name replaces an earlier one in the lookup.
                    installablePduLookup[instPDU.PDUName] = instPDU;
                }
                else
                {
                    m_logger.LogInfo("In SetPDUsToInstall(), skipping over Critical PDU: " + instPDU.PDUName, LogCat.InstallProfile);
                }
            }

            // Set the instPDUs of unselected CVFs (and their dependencies) to unselected.

            // m_installFeaturesAvailable represents the entire set of CVFs for PreInstall
            foreach (CustomerVisibleFeature cvf in m_installFeaturesAvailable)
            {
                // Pass one switches off every offered feature that is missing from the selection,
                // together with its direct dependencies. Names are compared exactly here, while
                // the lookup ignores case.
                bool found = false;
                // m_installFeaturesSelected represents what the user has selected for installation
                foreach (CustomerVisibleFeature cvfSelected in m_installFeaturesSelected)
                {
                    if (cvf.Name.Equals(cvfSelected.Name))
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    if (installablePduLookup.ContainsKey(cvf.Name))
                    {
                        var instPDU = installablePduLookup[cvf.Name];
                        instPDU.IsSelected = false;
                        m_logger.LogInfo("Setting IsSelected to false for unselected CVF:" + instPDU.PDUName, LogCat.InstallProfile);

                        // Because pass two runs afterwards, a dependency shared with a selected
                        // feature is switched back on there.
                        if (instPDU.DependentUponPDU.IsNotNull() && (instPDU.DependentUponPDU.Count > 0))
                        {
                            foreach (string dependencyName in instPDU.DependentUponPDU)
                            {
                                if (installablePduLookup.ContainsKey(dependencyName))
                                {
                                    var depPDU = installablePduLookup[dependencyName];
                                    depPDU.IsSelected = false;
                                    m_logger.LogInfo("Setting IsSelected to false for dependency:" + dependencyName, LogCat.InstallProfile);
                                }
                            }
                        }
                    }
                }
            }

            // Pass two skips selected features whose PDU is critical or unknown, because they are
            // not in the lookup. Critical PDUs are still added by the final pass.
            foreach (CustomerVisibleFeature cvf in m_installFeaturesSelected)
            {
                if (installablePduLookup.ContainsKey(cvf.Name))
                {
                    var instPDU = installablePduLookup[cvf.Name];
                    if (instPDU.DependentUponPDU.IsNotNull() && (instPDU.DependentUponPDU.Count > 0))
                    {
                        m_logger.LogInfo("In SetPDUsToInstall(), found a dependency for " + instPDU.PDUName, LogCat.InstallProfile);
                        // A PDU that was already added, for example as another feature's
                        // dependency, is not visited again, so its own dependencies are not walked
                        // from here.
                        if (!pdusToInstall.Contains(instPDU))
                        {
                            bool allDepdendenciesFoundInStandardConfigXml = true;

                            foreach (string dependencyName in instPDU.DependentUponPDU)
                            {
                                if (installablePduLookup.ContainsKey(dependencyName))
                                {
                                    var depPDU = installablePduLookup[dependencyName];
                                    if (!pdusToInstall.Contains(depPDU))
                                    {
                                        depPDU.IsSelected = true;
                                        pdusToInstall.Add(depPDU);
                                        m_logger.LogInfo("In SetPDUsToInstall(), added dependency " + dependencyName + " to list of PDUs to install and set IsSelected", LogCat.InstallProfile);
                                    }
                                }
                                else
                                {
                                    // A missing dependency leaves the PDU deselected and out of
                                    // the list, but dependencies found before it stay added and
                                    // selected.
                                    allDepdendenciesFoundInStandardConfigXml = false;
                                    instPDU.IsSelected = false;
                                    m_logger.LogError("In SetPDUsToInstall(), error in InstallerConfig.xml, PDU " + dependencyName + " in dependency list for " + instPDU.PDUName + " was not found .", LogCat.InstallProfile);
                                }
                            }

                            // Only include this instPDU in the list of PDUs to install
                            // if we found all dependencies in standardconfig.xml
                            if (allDepdendenciesFoundInStandardConfigXml)
                            {
                                pdusToInstall.Add(instPDU);
                                instPDU.IsSelected = true;
                                m_logger.LogInfo("In SetPDUsToInstall(), added PDU with dependency " + instPDU.PDUName + " to list of PDUs to install and set IsSelected", LogCat.InstallProfile);
                            }

                        }
                    }
                    else  // No dependency, so add to the list of PDUs to install
                    {
                        if (!pdusToInstall.Contains(instPDU))
                        {
                            pdusToInstall.Add(instPDU);
                            instPDU.IsSelected = true;
                            m_logger.LogInfo("In SetPDUsToInstall(), added PDU without any dependencies " + instPDU.PDUName + " to list of PDUs to install and set IsSelected", LogCat.InstallProfile);
                        }
                    }
                }
            }

            // add critical PDUs
            foreach (InstallablePDU instPDU in m_installablePDUList)
            {
                // Adds every PDU not already present, critical or not. Deselected PDUs are
                // included with IsSelected false, so callers must check that flag rather than list
                // membership.
                if (!pdusToInstall.Contains(instPDU))
                {
                    pdusToInstall.Add(instPDU);
                }
            }

            m_logger.LogInfo("In SetPDUsToInstall(), # items in *new* m_installablePDUList = " + pdusToInstall.Count, LogCat.InstallProfile);
            return pdusToInstall;
        }


        /// <summary>
        /// Deselects all offered post-install features and replaces the selected list with a new
        /// empty one. It then deselects every non-critical PDU, undoing what SetPDUsToInstall
        /// selected. Critical PDUs keep their flag.
        /// </summary>
        private void HandleMinimumInstall()
        {
            //deselect all post install CVFs and clear the list
            foreach (CustomerVisibleFeature cvf in this.PostInstallFeaturesAvailable)
            {
                cvf.IsSelected = false;
            }
            // A new list, so references to the old selected list keep their entries.
            this.PostInstallFeaturesSelected = new List<CustomerVisibleFeature>();

            // deselect all non critical CVFs
            foreach (InstallablePDU pdu in m_installablePDUList)
            {
                if (!pdu.IsCritical)
                {
                    pdu.IsSelected = false;
                    m_logger.LogInfo("In HandleMinimumInstall(), deselecting non-critical PDU: " + pdu.LocalizedName, LogCat.InstallProfile);
                }
                else
                {
                    m_logger.LogInfo("In HandleMinimumInstall(), critical PDU will be installed: " + pdu.LocalizedName, LogCat.InstallProfile);
                }
                
            }
        }

        /// <summary>
        /// Only adds selections. For each selected PDU that is visible post-install, the available
        /// feature with the same name is marked selected, and the selected list gets a clone unless
        /// an entry with that name already exists, which is then marked selected. Nothing is
        /// deselected, so earlier post-install choices for unselected PDUs remain.
        /// </summary>
        private void HandleRecommendedInstall()
        {
            m_logger.LogInfo("In HandleRecommendedInstall()", LogCat.InstallProfile);
            bool found; 
            // Any VC should be selected by default (e.g. for a toolbar, etc.)
            foreach (InstallablePDU instPDU in m_installablePDUList)
            {
                if (instPDU.IsCustomerVisiblePostInstall)
                {
                    foreach (CustomerVisibleFeature cvf in PostInstallFeaturesAvailable)
                    {
                        // Match found
                        if (instPDU.PDUName.Equals(cvf.Name))
                        {
                            if (instPDU.IsSelected)
                            {
                                cvf.IsSelected = true;
                                m_logger.LogInfo("Set IsSelected to True for PostInstallFeaturesAvailable " + instPDU.PDUName, LogCat.InstallProfile);


                                // Check if this CVF is already represented in the list of selected post install CVFs
                                found = false;
                                foreach (CustomerVisibleFeature cvfSelected in PostInstallFeaturesSelected)
                                {
                                    if (instPDU.PDUName.Equals(cvfSelected.Name))
                                    {
                                        cvfSelected.IsSelected = true;
                                        found = true;
                                        break;
                                    }
                                }

                                // If not found, add it to the list
                                if (!found)
                                {
                                    // The clone keeps the selected entry separate from the
                                    // available one, as BuildFeatureList does.
                                    PostInstallFeaturesSelected.Add(cvf.Clone());
                                    m_logger.LogInfo("Adding PDU " + instPDU.PDUName + " to PostInstallFeaturesSelected.", LogCat.InstallProfile);
                                }
                            }

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes the toolbar features from the install feature lists.
        /// </summary>
        private void RemoveToolbarFromInstallFeatures()
        {
            // Both lists must be non-null. BuildFeatureList creates them during Initialize.
            InstallFeaturesAvailable.RemoveAll(new Predicate<CustomerVisibleFeature>(IsAToolbar));
            InstallFeaturesSelected.RemoveAll(new Predicate<CustomerVisibleFeature>(IsAToolbar));
        }

        // Required for RemoveAll above to work
        private static bool IsAToolbar(CustomerVisibleFeature cvf)
        {
            return cvf.IsToolbar;
        }



        /// <summary>
        /// Gets the value of the key specified if it exists, otherwise the default is returned.
        /// </summary>
        /// <param name="key">The key you want to get the value from.</param>
        /// <param name="defaultString">The value to return if value was not found.</param>
        /// <returns>The value matching the specified key; passed in defaultString otherwise.</returns>
        private string GetLocStringIfAvailable(string key, string defaultString)
        {
            // A null or empty key returns defaultString without a lookup. A null lookup result
            // also falls back to defaultString, and any other result is returned as is.
            if (string.IsNullOrEmpty(key))
            {
                return defaultString;
            }
            else
            {
                string str = m_stringLookup.GetString(key);
                if (str.IsNull())
                {
                    str = defaultString;
                }

                return str;
            }
        }



        #region PDUEngineEvents members
        /// <summary>
        /// Paired with UnSubscribeToPDUEngineEvents around each engine call. += adds the handler
        /// again on every call, so each subscribe needs its unsubscribe.
        /// </summary>
        private void SubscribeToPDUEngineEvents(InstallPDUEngine instPDUEng)
        {
            instPDUEng.StatusEvent += OnStatusEvent;
        }

        private void UnSubscribeToPDUEngineEvents(InstallPDUEngine instPDUEng)
        {
            instPDUEng.StatusEvent -= OnStatusEvent;
        }

        private void OnStatusEvent(object sender, EventArgs eArgs)
        {
            // Engines must pass StatusEventData. The direct cast throws InvalidCastException for
            // any other EventArgs type.
            var statusData = (StatusEventData)eArgs;
            // Only events carrying a final status of Success, Warning or Failure advance a step
            // counter. Events with any other status are forwarded without being counted.
            if (statusData.CurrentStatus.Equals(ReturnStatusType.Success) || statusData.CurrentStatus.Equals(ReturnStatusType.Warning) || statusData.CurrentStatus.Equals(ReturnStatusType.Failure))
            {
                UpdateStepCount(statusData.EventType);
            }
            // Every event is forwarded, whether it was counted or not.
            PDUMgrFireStatusEvent(sender.ToString(), statusData);
        }

        private void PDUMgrFireStatusEvent(string sender, StatusEventData statusData)
        {
            // With no subscribers, nothing is raised.
            if (this.StatusEvent != null)
            {
                StatusEvent(sender, statusData);
            }
        }


        #endregion

        #region progress related methods
        private int ComputePercentComplete(int stepsComplete, int numSteps)
        {
            // Gives an integer percent clamped to 5..99. It returns 5 when numSteps is not
            // positive or progress is below 5, and 99 once the steps reach the total. Examples: 3
            // of 40 gives 300/40 = 7; 1 of 40 gives 2, shown as 5; 45 of 40 gives 112, shown as
            // 99.
            int percentComplete = 5;
            if (numSteps > 0)
            {
                int newPercent = (100 * stepsComplete) / numSteps;
                if (newPercent >= 100)
                {
                    percentComplete = 99;
                }
                else if (newPercent > percentComplete)
                {
                    percentComplete = newPercent;
                }
            }
            return percentComplete;
        }

        private void UpdateStepCount(StatusEventType eventType)
        {
            // Counts one finished step for the phase named by the event type. Global,
            // PDUCollection and any type without a case leave all counters unchanged.
            switch (eventType)
            {
                case (StatusEventType.PrepareToInstall):
                    m_stepCountPrepareToInstall = m_stepCountPrepareToInstall + 1;
                    break;
                case (StatusEventType.Install):
                    m_stepCountInstall = m_stepCountInstall + 1;
                    break;
                case (StatusEventType.Cleanup):
                    m_stepCountCleanup = m_stepCountCleanup + 1;
                    break;
                case (StatusEventType.Uninstall):
                    m_stepCountUninstall = m_stepCountUninstall + 1;
                    break;
                case (StatusEventType.Global):
                    // do nothing -- we don't want to increment step
                    break;
                case (StatusEventType.PDUCollection):
                    // do nothing -- we don't want to increment step
                    break;
            }
        }

        private void UpdateNumSteps(IPDUEngine engine)
        {
            // Called once for each engine whose activation returned Success. Totals accumulate
            // into the fields and are never reset, so each phase's percentage is measured against
            // the sum over the activated engines.
            m_numStepsPrepareToInstall = m_numStepsPrepareToInstall + engine.NumStepsPrepareToInstall;
            m_numStepsInstall = m_numStepsInstall + engine.NumStepsInstall;
            m_numStepsCleanup = m_numStepsCleanup + engine.NumStepsCleanup;
            m_numStepsUninstall = m_numStepsUninstall + engine.NumStepsUninstall;
            m_logger.LogInfo("Num Steps  updated.  m_numStepsPrepareToInstall = " + m_numStepsPrepareToInstall, LogCat.SampleDebug);
        }


            #endregion

        #endregion

    }
}

using System;
using System.Collections.Generic;
using IXVEVO.CommonTools;
using IXVEVO.CommonTools.CSI;
using PDUObjects = IXVEVO.PDUObjects.CSI;

namespace IXVEVO.InstallManager.CSI
{
    public interface IPDUManager
    {
        #region Properties
        /// <summary>
        /// The isInitialized flag means the Install Manage has
        /// locked the printer port.
        /// </summary>
        bool IsInitialized { get; }
        bool IsRebootNeeded { get; }
        /// <summary>
        /// Set-only: callers can push these flags but cannot read them back here. IInstallManager
        /// exposes readable members with the same names.
        /// </summary>
        bool IsReConnect { set; }
        bool IsWirelessReConfig { set; }
        bool IsHWFirst { set; }
        bool IsNetworkHWFirst { set; }
        bool IsNetworkHWFirstDeviceNotFound { set; }
        bool IsMinimumInstall { get; set; }
        bool IsForcedMinimumInstall { get; set; }
        List<CustomerVisibleFeature> InstallFeaturesAvailable { get; set; }
        List<CustomerVisibleFeature> InstallFeaturesSelected { get; set; }
        List<CustomerVisibleFeature> PostInstallFeaturesAvailable { get; set; }
        List<CustomerVisibleFeature> PostInstallFeaturesSelected { get; set; }
        /// <summary>
        /// The InstalledPDUs value may be null until Cleanup, if
        /// prior to that has not determined how this UPD was installed,
        /// that it has PDUs. If a new install, it could also be null
        /// until PostInstall performs the enumeration.
        /// 
        /// If not null, it is the collection of installed PDUs.
        /// </summary>
        List<string> InstalledPDUs { get; }
        DeviceConnectionType ConnectionSelection { get; set; }
        /// <summary>
        /// The printer port object for the network printer to install.
        /// </summary>
        Installer_NetworkPrinterPort PrinterPort { get; set; }

        Installer_NetworkPrinter NetworkPrinter { get; set; }

        string PrintDriverModelName { get; }
        string PrinterFriendlyName { get; }
        int PrepareToInstallPercentComplete { get; }
        int InstallPercentComplete { get; }
        int CleanupPercentComplete { get; }
        int UninstallPercentComplete { get; }
        /// <summary>
        /// The appriopriate update of the PrintDriverMerge file controls
        /// the inclusion of the Toolbox.
        /// </summary>
        bool IncludeToolbar { get; set; }
        /// <summary>
        /// If a supported smart install device is connected to the 
        /// PC the port name of the print queue is stored here.
        /// </summary>
        string USBPortName { get; set; }
        /// <summary>
        /// The type of connection that the installer is to use.
        /// </summary>
        DeviceConnectionType CurrentConnection { get; set; }
        #endregion

        #region MethodsAll
        /// <summary>
        /// Initialize the PDU Manager
        /// </summary>
        ReturnStatusType Initialize();

        /// <summary>
        /// Setup the install package.
        /// </summary>
        ReturnStatusType PrepareToInstall();
        /// <summary>
        /// Unlike IInstallManager, these stages take no launchNewThread flag, so any threading is
        /// up to the caller.
        /// </summary>
        ReturnStatusType Install();
        /// <summary>
        /// Returns no status, so a failure cannot be reported through a return value.
        /// </summary>
        void FinishInstall();
        ReturnStatusType PostInstall();
        ReturnStatusType Cleanup();
        ReturnStatusType Uninstall();
        /// <summary>
        /// Takes a name instead of reading PrinterFriendlyName, so it can target a queue other than
        /// the current one.
        /// </summary>
        bool DisableSNP(string printerFriendlyName);
        /// <summary>
        /// Uninstalls associated print queue, taking user data and configuration 
        /// with uninstall.
        /// </summary>
        ReturnStatusType UninstallUSBSOWPrinter(string portName);
        /// <summary>
        /// Uninstalls associated print queue, taking user data and configuration 
        /// with uninstall.
        /// </summary>
        ReturnStatusType UninstallPrintQueues(); 

        void UpdateLocStrings();

        /// <summary>
        /// Installable plug-in pre-commit evaluation matcher chain.
        /// 
        /// All installable plug-in modules evaluate their system checks,
        /// qualifying pre-regeqisites before all plug-in modules are committed
        /// to the install.
        /// </summary>
        ReturnStatusType EvaluateSystemChecks();
        #endregion

        /// <summary>
        /// Handlers receive no payload; progress is read from the PercentComplete properties.
        /// </summary>
        event EventHandler StatusEvent;
    }
}

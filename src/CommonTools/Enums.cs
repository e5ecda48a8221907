namespace IXVEVO.CommonTools.CSI
{
    /// <summary>
    /// The log category a message is written under.
    /// </summary>
    public enum LogCat
    {
        InstallManager,
        INFO_LOG,
        SampleDebug,
        CSManager,
        InstallProfile,
        InstallPhase,
        Solo,
        Device,
        Network,
        NetworkDevice
    }

    /// <summary>
    /// The status returned by the managers and the PDU engines. Failure and Fail are one status under two names.
    /// </summary>
    public enum ReturnStatusType
    {
        Success,
        Fail,
        Failure = Fail,
        Warning,
        NoOp,
        NA,
        InProgress,
        Canceled
    }

    /// <summary>
    /// The errors a user is told about.
    /// </summary>
    public enum UserError
    {
        PDUManagerInitializeFailure,
        PDUManagerInitializeWarning,
        PDUManagerPrepareToInstallFailure,
        PDUManagerInstallFailure,
        RestartOrReboot,
        Win2k8ServerNoDesktopExperience,
        InvalidInstaller
    }

    /// <summary>
    /// The connection a printer is installed on.
    /// </summary>
    public enum DeviceConnectionType
    {
        NotSelected,
        None,
        USB,
        WiredNetwork,
        Wireless
    }

    /// <summary>
    /// The kind of a status event.
    /// </summary>
    public enum StatusEventType
    {
        PrepareToInstall,
        Install,
        Cleanup,
        Uninstall,
        Global,
        PDUCollection,
        SystemChecks,
        EnableDiscoveryNotification,
        UninstallPrintQueues,
        PostInstall,
        PnPConnectionComplete
    }

    /// <summary>
    /// How the web services opt-in is offered.
    /// </summary>
    public enum OptInModelType
    {
        NoDisplay,
        OptIn,
        OptOut
    }

    /// <summary>
    /// The classification of the system checks the installer runs.
    /// </summary>
    public enum SystemCheckClassificationType
    {
        Blocked,
        Supported,
        MinimumOnly
    }
}

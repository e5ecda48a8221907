using System;
using System.Collections.Generic;

namespace IXVEVO.CommonTools.CSI
{
    /// <summary>
    /// Writes the log, the install report and the performance trace.
    /// </summary>
    public interface ILogger
    {
        void LogInfo(string message, LogCat category);
        void LogWarning(string message, LogCat category);
        void LogError(string message, LogCat category);
        void LogError(Exception exception, LogCat category);
        void InstallReportInfo(string message);
        void InstallReportError(string message);
        void PerfReportTrace(string message, bool isEntry);
    }

    /// <summary>
    /// Creates the classes named in InstallerConfig.xml from the instances registered with it.
    /// </summary>
    public interface IDIContainer
    {
        T Resolve<T>(string name);
    }

    /// <summary>
    /// The stack of errors shown to the user.
    /// </summary>
    public interface IUserErrors
    {
        bool IsUserErrorPresent { get; }
        void SetError(UserError error);
        void SetError(UserError error, string detail);
        void ClearErrors();
        string GetErrorTitle();
        List<string> GetErrorStrings();
    }

    /// <summary>
    /// The localized strings of the current locale.
    /// </summary>
    public interface IStringLookup
    {
        string NewLocale { set; }
        string GetString(string key);
    }

    /// <summary>
    /// Writes the installer's registry settings.
    /// </summary>
    public interface IRegistryManipulator
    {
        bool SetSNPAlertsSettingToDisabled(string printerFriendlyName);
    }

    /// <summary>
    /// Drives the Windows services the installer depends on.
    /// </summary>
    public interface IServiceManipulator
    {
        void ModifyStartupMode(string serviceName, System.ServiceProcess.ServiceStartMode startMode);
        void StopService(string serviceName, int timeoutSeconds, int retries);
        bool CheckForRunningService(string serviceName);
        void MakeServiceAutomaticAndStarted(string serviceName);
        void RestartService(string serviceName, int timeoutSeconds, int retries);
    }

    /// <summary>
    /// File operations of the installer.
    /// </summary>
    public interface IFileManipulator
    {
        bool RunOnceExRmDirOnReboot(string folder);
    }
}

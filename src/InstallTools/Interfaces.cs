using System.Collections.Generic;
using IXVEVO.CommonTools.CSI;
using IXVEVO.InstallConfig.CSI;

namespace IXVEVO.InstallTools.CSI
{
    /// <summary>
    /// The free space of the drive the product installs to.
    /// </summary>
    public interface IDiskSpace
    {
        double GetFreeSpaceMB(string drive);
        void SetFreeSpaceReference(string drive);
    }

    /// <summary>
    /// Evaluates the config's system conditions on this system.
    /// </summary>
    public interface ISystemChecksManager
    {
        List<SystemCondition> BlockCondtions { set; }
        List<SystemCondition> SupportedConditions { set; }
        List<SystemCondition> MinimumOnlyCondtions { set; }
        bool IsWin2k8ServerWithoutDesktopExperience { get; }
        bool IsCurrentSystemBlocked();
        bool IsCurrentSystemSupported();
        bool IsCurrentSystemMinimumOnly();
    }

    /// <summary>
    /// The options of the installer's command line.
    /// </summary>
    public interface IInstallerParams
    {
        bool CheckOption(string name);
        string GetOption(string name);
    }

    /// <summary>
    /// The data of the last install, kept in a file for a relaunch and for uninstall.
    /// </summary>
    public interface IInstallData
    {
        string SiConnectionsParam { get; set; }
        bool UploadInstallReportSelection { get; set; }
        bool PonyExpressSelection { get; set; }
        bool PonyExpressAvailable { get; set; }
        OptInModelType WebServicesOptInSelection { get; set; }
        string PrinterPortName { get; set; }
        string ProductName { get; set; }
        string InstallDataFileName { get; }
        bool Exists();
        void CreateData(DeviceConnectionType connection, Installer_NetworkPrinter networkPrinter, string usbPortName, string printerFriendlyName);
        void SetupReadData(string fileName);
        string GetLastInstallPrinterFriendlyName();
        void Store(string driverModelNameKey, string portNameKey, string printerFriendlyNameKey);
        void Delete();
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using IXVEVO.CommonTools.CSI;
using IXVEVO.InstallConfig.CSI;

namespace IXVEVO.InstallTools.CSI
{
    /// <summary>
    /// The data of the last install, kept as named values in one XML file
    /// (&lt;InstallData&gt;&lt;Value Name="..."&gt;value&lt;/Value&gt;&lt;/InstallData&gt;) for a relaunch and for uninstall.
    /// </summary>
    public class InstallData : IInstallData
    {
        private readonly object m_lock = new object();
        private readonly ILogger m_logger;
        private readonly IInstallerConfig m_installerConfig;
        private readonly Dictionary<string, string> m_values = new Dictionary<string, string>();

        /// <summary>
        /// InstallData constructor.
        /// </summary>
        public InstallData(ILogger logger, IInstallerConfig installerConfig)
        {
            m_logger = logger;
            m_installerConfig = installerConfig;
        }

        /// <summary>
        /// The Connections option the installer was started with.
        /// </summary>
        public string SiConnectionsParam { get; set; }

        /// <summary>
        /// Whether the user chose to upload the install report.
        /// </summary>
        public bool UploadInstallReportSelection { get; set; }

        /// <summary>
        /// Whether the user chose Pony Express.
        /// </summary>
        public bool PonyExpressSelection { get; set; }

        /// <summary>
        /// Whether Pony Express was offered.
        /// </summary>
        public bool PonyExpressAvailable { get; set; }

        /// <summary>
        /// The user's web services opt-in selection.
        /// </summary>
        public OptInModelType WebServicesOptInSelection { get; set; }

        /// <summary>
        /// The port of the installed network printer.
        /// </summary>
        public string PrinterPortName { get; set; }

        /// <summary>
        /// The product's name.
        /// </summary>
        public string ProductName { get; set; }

        /// <summary>
        /// InstallData_&lt;InstanceID&gt;.xml in the config's InstallDataPathPrefix folder, or null when the config lacks them.
        /// </summary>
        public string InstallDataFileName
        {
            get
            {
                if (m_installerConfig.InstallationInfo == null || m_installerConfig.ProductInfo == null || m_installerConfig.InstallationInfo.InstallDataPathPrefix == null)
                {
                    return null;
                }
                return Path.Combine(m_installerConfig.InstallationInfo.InstallDataPathPrefix, "InstallData_" + m_installerConfig.ProductInfo.InstanceID + ".xml");
            }
        }

        /// <summary>
        /// True when the install data file exists.
        /// </summary>
        public bool Exists()
        {
            return File.Exists(InstallDataFileName);
        }

        /// <summary>
        /// Writes the install data file: the connection, the printer and the properties set before,
        /// with the values kept by Store.
        /// </summary>
        public void CreateData(DeviceConnectionType connection, Installer_NetworkPrinter networkPrinter, string usbPortName, string printerFriendlyName)
        {
            lock (m_lock)
            {
                m_values["Connection"] = connection.ToString();
                m_values["NetworkPrinterIPv4Address"] = networkPrinter == null ? null : networkPrinter.IPv4Address;
                m_values["NetworkPrinterHardwareAddress"] = networkPrinter == null ? null : networkPrinter.HardwareAddress;
                m_values["USBPortName"] = usbPortName;
                m_values["PrinterFriendlyName"] = printerFriendlyName;
                m_values["ProductName"] = ProductName;
                m_values["PrinterPortName"] = PrinterPortName;
                m_values["WebServicesOptInSelection"] = WebServicesOptInSelection.ToString();
                m_values["SiConnectionsParam"] = SiConnectionsParam;
                m_values["UploadInstallReportSelection"] = UploadInstallReportSelection.ToString();
                m_values["PonyExpressSelection"] = PonyExpressSelection.ToString();
                m_values["PonyExpressAvailable"] = PonyExpressAvailable.ToString();
                Write();
            }
        }

        /// <summary>
        /// Reads the install data file back into the properties and the values.
        /// </summary>
        public void SetupReadData(string fileName)
        {
            lock (m_lock)
            {
                foreach (XElement element in XDocument.Load(fileName).Root.Elements("Value"))
                {
                    m_values[(string)element.Attribute("Name")] = element.Value;
                }
                ProductName = Value("ProductName");
                PrinterPortName = Value("PrinterPortName");
                SiConnectionsParam = Value("SiConnectionsParam");
                WebServicesOptInSelection = (OptInModelType)Enum.Parse(typeof(OptInModelType), Value("WebServicesOptInSelection") ?? OptInModelType.NoDisplay.ToString());
                UploadInstallReportSelection = Value("UploadInstallReportSelection") == bool.TrueString;
                PonyExpressSelection = Value("PonyExpressSelection") == bool.TrueString;
                PonyExpressAvailable = Value("PonyExpressAvailable") == bool.TrueString;
                m_logger.LogInfo("Read install data " + fileName, LogCat.InstallManager);
            }
        }

        /// <summary>
        /// The printer friendly name of the data read or written last, or null.
        /// </summary>
        public string GetLastInstallPrinterFriendlyName()
        {
            lock (m_lock)
            {
                return Value("PrinterFriendlyName");
            }
        }

        /// <summary>
        /// Keeps the values of the last USB install (the product name as driver model, the USB port and the
        /// printer friendly name, read from the file when nothing was read yet) under the given names,
        /// so that a later CreateData does not lose them. Rewrites the file when it exists.
        /// </summary>
        public void Store(string driverModelNameKey, string portNameKey, string printerFriendlyNameKey)
        {
            lock (m_lock)
            {
                if (m_values.Count == 0 && Exists())
                {
                    SetupReadData(InstallDataFileName);
                }
                m_values[driverModelNameKey] = Value("ProductName");
                m_values[portNameKey] = Value("USBPortName");
                m_values[printerFriendlyNameKey] = Value("PrinterFriendlyName");
                if (Exists())
                {
                    Write();
                }
            }
        }

        /// <summary>
        /// Deletes the install data file.
        /// </summary>
        public void Delete()
        {
            if (Exists())
            {
                File.Delete(InstallDataFileName);
                m_logger.LogInfo("Deleted install data " + InstallDataFileName, LogCat.InstallManager);
            }
        }

        /// <summary>
        /// The named value, or null.
        /// </summary>
        private string Value(string name)
        {
            string value;
            return m_values.TryGetValue(name, out value) ? value : null;
        }

        /// <summary>
        /// Writes the values that have one to the install data file, creating its folder.
        /// </summary>
        private void Write()
        {
            string fileName = InstallDataFileName;
            if (fileName == null)
            {
                m_logger.LogError("No InstallDataPathPrefix or InstanceID in the config: install data not written", LogCat.InstallManager);
                return;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(fileName)));
            new XElement("InstallData", m_values.Where(pair => pair.Value != null)
                .Select(pair => new XElement("Value", new XAttribute("Name", pair.Key), pair.Value))).Save(fileName);
            m_logger.LogInfo("Wrote install data " + fileName, LogCat.InstallManager);
        }
    }
}

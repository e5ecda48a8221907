// Stand-in for the printer PDU engine plug-in: the separate product that installs the print driver, the print
// queue and the printer software on Windows. Its PDUs come from PDUEngineData.xml; installing a PDU writes
// <PDUName>.pdu into the install folder, and the print queue it makes is <PrinterFriendlyName>.queue there.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using IXVEVO.CommonTools.CSI;
using IXVEVO.InstallTools.CSI;

namespace IXVEVO.PDUObjects.CSI
{
    /// <summary>
    /// The contents of PDUEngineData.xml: the print driver's model name and the PDUs of the engine.
    /// </summary>
    [XmlRoot("PDUEngineData")]
    public class StubPDUEngineData
    {
        /// <summary>
        /// The model name of the print driver the engine installs.
        /// </summary>
        public string PrintDriverModelName { get; set; }

        /// <summary>
        /// The PDUs the engine installs.
        /// </summary>
        public List<InstallablePDU> PDUs { get; set; }
    }

    /// <summary>
    /// A PDU engine that installs the PDUs of its data file as files in an install folder.
    /// Options: PDUEngineData (the data file; default PDUEngineData.xml beside the program) and
    /// InstallFolder (default IXVEVO/PDUEngine under the temp folder).
    /// </summary>
    public class StubPDUEngine : InstallPDUEngine
    {
        private const string QueueExtension = ".queue";
        private const string PDUExtension = ".pdu";

        private readonly ILogger m_logger;
        private readonly IStringLookup m_stringLookup;
        private readonly string m_dataPath;
        private readonly string m_installFolder;
        private List<InstallablePDU> m_pdus;

        /// <summary>
        /// Creates the engine with the data file and install folder the installer options give.
        /// </summary>
        public StubPDUEngine(ILogger logger, IInstallerParams installerParams, IStringLookup stringLookup)
        {
            m_logger = logger;
            m_stringLookup = stringLookup;
            m_dataPath = GetOption(installerParams, "PDUEngineData", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PDUEngineData.xml"));
            m_installFolder = GetOption(installerParams, "InstallFolder", Path.Combine(Path.GetTempPath(), "IXVEVO", "PDUEngine"));
            m_pdus = new List<InstallablePDU>();
            PDUList = new List<PDU>();
            InstalledPDUs = new List<string>();
        }

        /// <summary>
        /// Loads the PDUs from the data file and sets the step counts: Failure when the file is missing or
        /// invalid, Warning when it has no PDUs.
        /// </summary>
        public override ReturnStatusType ActivatePDUsForThisEngine()
        {
            StubPDUEngineData data;
            try
            {
                using (Stream stream = File.OpenRead(m_dataPath))
                {
                    data = (StubPDUEngineData)new XmlSerializer(typeof(StubPDUEngineData)).Deserialize(stream);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is InvalidOperationException || ex is UnauthorizedAccessException)
            {
                m_logger.LogError("Cannot read the PDU engine data " + m_dataPath + ": " + ex.Message, LogCat.InstallPhase);
                return ReturnStatusType.Failure;
            }

            if (data.PDUs == null || data.PDUs.Count == 0)
            {
                m_logger.LogWarning("No PDUs in " + m_dataPath, LogCat.InstallPhase);
                return ReturnStatusType.Warning;
            }

            m_pdus = data.PDUs;
            foreach (InstallablePDU pdu in m_pdus)
            {
                string name = string.IsNullOrEmpty(pdu.LocalizationKey) ? null : m_stringLookup.GetString(pdu.LocalizationKey);
                pdu.LocalizedName = string.IsNullOrEmpty(name) ? pdu.PDUName : name;
            }
            PDUList = new List<PDU>(m_pdus);
            PrintDriverModelName = data.PrintDriverModelName;
            NumStepsPrepareToInstall = m_pdus.Count;
            NumStepsInstall = m_pdus.Count(p => !p.IsCustomerVisiblePostInstall);
            NumStepsCleanup = m_pdus.Count;
            NumStepsUninstall = m_pdus.Count;
            m_logger.LogInfo("Activated " + m_pdus.Count + " PDUs from " + m_dataPath, LogCat.InstallPhase);
            return ReturnStatusType.Success;
        }

        /// <summary>
        /// Makes the install folder; one step per PDU.
        /// </summary>
        public override ReturnStatusType PrepareToInstall()
        {
            try
            {
                Directory.CreateDirectory(m_installFolder);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                m_logger.LogError("Cannot make the install folder " + m_installFolder + ": " + ex.Message, LogCat.InstallPhase);
                return ReturnStatusType.Failure;
            }
            return RunSteps(StatusEventType.PrepareToInstall, m_pdus, pdu => null);
        }

        /// <summary>
        /// Installs the critical PDUs and then makes the print queue, or installs the selected non-critical PDUs;
        /// one step per install-phase PDU of that criticality.
        /// </summary>
        public override ReturnStatusType Install(Installer_NetworkPrinterPort printerPort, bool criticalInstall)
        {
            var pdus = m_pdus.Where(p => p.IsCritical == criticalInstall && !p.IsCustomerVisiblePostInstall).ToList();
            ReturnStatusType status = RunSteps(StatusEventType.Install, pdus,
                pdu => (criticalInstall || pdu.IsSelected) ? WritePDU(pdu, pdu.LocalizedName) : null);

            if (status == ReturnStatusType.Success && criticalInstall && pdus.Count > 0)
            {
                string portName = (printerPort != null && !string.IsNullOrEmpty(printerPort.PortName)) ? printerPort.PortName : string.Empty;
                string target = portName.Length > 0 ? portName
                    : (NetworkPrinter != null && !string.IsNullOrEmpty(NetworkPrinter.IPv4Address)) ? NetworkPrinter.IPv4Address
                    : ConnectionType.ToString();
                string friendlyName = PrintDriverModelName + " (" + target + ")";
                try
                {
                    File.WriteAllLines(Path.Combine(m_installFolder, friendlyName + QueueExtension), new[] { PrintDriverModelName, portName });
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                    m_logger.LogError("Cannot make the print queue " + friendlyName + ": " + ex.Message, LogCat.InstallPhase);
                    return ReturnStatusType.Failure;
                }
                PrinterFriendlyName = friendlyName;
                m_logger.LogInfo("Made the print queue " + friendlyName, LogCat.InstallPhase);
            }
            return status;
        }

        /// <summary>
        /// Runs the selected post-install PDUs: each writes its actions to its file; one step per post-install PDU.
        /// </summary>
        public override ReturnStatusType PostInstall()
        {
            return RunSteps(StatusEventType.PostInstall, m_pdus.Where(p => p.IsCustomerVisiblePostInstall).ToList(),
                pdu => !pdu.IsSelected ? null
                    : WritePDU(pdu, pdu.PostInstallActions == null ? string.Empty : string.Join(Environment.NewLine, pdu.PostInstallActions.Select(a => a.Name))));
        }

        /// <summary>
        /// Nothing is left to clean; one step per PDU.
        /// </summary>
        public override ReturnStatusType Cleanup()
        {
            return RunSteps(StatusEventType.Cleanup, m_pdus, pdu => null);
        }

        /// <summary>
        /// Removes the PDU files and the print queues of the engine's print driver; one step per PDU.
        /// </summary>
        public override ReturnStatusType Uninstall()
        {
            ReturnStatusType status = RunSteps(StatusEventType.Uninstall, m_pdus, pdu =>
            {
                string path = Path.Combine(m_installFolder, pdu.PDUName + PDUExtension);
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
                InstalledPDUs.Remove(pdu.PDUName);
                return path;
            });
            RemoveQueues(PrintDriverModelName, null);
            return status;
        }

        /// <summary>
        /// The toolbar is included when a toolbar PDU is selected.
        /// </summary>
        public override void EvaluateSystemChecks()
        {
            IncludeToolbar = m_pdus.Any(p => p.IsToolbar && p.IsSelected);
        }

        /// <summary>
        /// Removes the print queues of the driver on the USB port: Success when there was one.
        /// </summary>
        public override ReturnStatusType UninstallUSBSOWPrinter(string printerName, string portName)
        {
            return RemoveQueues(printerName, portName ?? string.Empty) ? ReturnStatusType.Success : ReturnStatusType.Failure;
        }

        /// <summary>
        /// Removes the print queues of the driver: Success when there was one.
        /// </summary>
        public override ReturnStatusType UninstallPrintQueues(string printerName)
        {
            return RemoveQueues(printerName, null) ? ReturnStatusType.Success : ReturnStatusType.Failure;
        }

        /// <summary>
        /// Runs the action of each PDU (it gives the detail of the step, or null when the PDU is skipped) and fires
        /// one status event per PDU; Failure at the first action that cannot write its file.
        /// </summary>
        private ReturnStatusType RunSteps(StatusEventType eventType, List<InstallablePDU> pdus, Func<InstallablePDU, string> action)
        {
            for (int step = 1; step <= pdus.Count; step++)
            {
                InstallablePDU pdu = pdus[step - 1];
                ReturnStatusType status = ReturnStatusType.Success;
                string detail;
                try
                {
                    detail = action(pdu) ?? string.Empty;
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                    m_logger.LogError(eventType + " of " + pdu.PDUName + " failed: " + ex.Message, LogCat.InstallPhase);
                    detail = ex.Message;
                    status = ReturnStatusType.Failure;
                }
                FireStatusEvent(new StatusEventData(eventType, pdu.LocalizedName, status, IsRebootNeeded, pdu.PDUName, detail,
                                                    step, 100 * step / pdus.Count, 100));
                if (status != ReturnStatusType.Success)
                {
                    return status;
                }
            }
            return ReturnStatusType.Success;
        }

        /// <summary>
        /// Writes the PDU's file with the given content and records the PDU as installed; gives the file's path.
        /// </summary>
        private string WritePDU(InstallablePDU pdu, string content)
        {
            string path = Path.Combine(m_installFolder, pdu.PDUName + PDUExtension);
            Directory.CreateDirectory(m_installFolder);
            File.WriteAllText(path, content);
            if (!InstalledPDUs.Contains(pdu.PDUName))
            {
                InstalledPDUs.Add(pdu.PDUName);
            }
            m_logger.LogInfo("Installed " + pdu.PDUName + " to " + path, LogCat.InstallPhase);
            return path;
        }

        /// <summary>
        /// Deletes the queue files of the driver (on the port, when one is given); true when any was deleted.
        /// </summary>
        private bool RemoveQueues(string driverName, string portName)
        {
            bool removed = false;
            if (Directory.Exists(m_installFolder))
            {
                foreach (string file in Directory.GetFiles(m_installFolder, "*" + QueueExtension))
                {
                    string[] lines = File.ReadAllLines(file);
                    if (lines.Length == 2 && lines[0] == driverName && (portName == null || lines[1] == portName))
                    {
                        File.Delete(file);
                        removed = true;
                        m_logger.LogInfo("Removed the print queue " + Path.GetFileNameWithoutExtension(file), LogCat.InstallPhase);
                    }
                }
            }
            return removed;
        }

        /// <summary>
        /// The installer option's value, or the fallback when it is not given.
        /// </summary>
        private static string GetOption(IInstallerParams installerParams, string name, string fallback)
        {
            string value = installerParams.GetOption(name);
            return string.IsNullOrEmpty(value) ? fallback : value;
        }
    }
}

using System;
using System.Collections.Generic;
using IXVEVO.CommonTools.CSI;

namespace IXVEVO.PDUObjects.CSI
{
    /// <summary>
    /// The base of every PDU engine: its name, its PDUs, what it installed and its step counts.
    /// </summary>
    public abstract class PDUEngine : IPDUEngine
    {
        public string PDUEngineName { get; set; }
        public string PDUTypeID { get; set; }
        public string DateCode { get; set; }
        public List<PDU> PDUList { get; protected set; }
        public List<string> InstalledPDUs { get; protected set; }
        public int NumStepsPrepareToInstall { get; protected set; }
        public int NumStepsInstall { get; protected set; }
        public int NumStepsCleanup { get; protected set; }
        public int NumStepsUninstall { get; protected set; }

        /// <summary>
        /// Loads the engine's PDUs and sets its step counts.
        /// </summary>
        public abstract ReturnStatusType ActivatePDUsForThisEngine();
    }

    /// <summary>
    /// The base of the engines that install PDUs for a printer: the install state the PDU manager hands on,
    /// the install phases, and the status event each phase reports its steps through.
    /// </summary>
    public abstract class InstallPDUEngine : PDUEngine
    {
        public bool IsRebootNeeded { get; protected set; }
        public bool IsReConnect { get; set; }
        public bool IsWirelessReConfig { get; set; }
        public bool IsHWFirst { get; set; }
        public bool IsNetworkHWFirst { get; set; }
        public bool IsNetworkHWFirstDeviceNotFound { get; set; }
        public string PrintDriverModelName { get; protected set; }
        public string PrinterFriendlyName { get; set; }
        public Installer_NetworkPrinterPort PrinterPort { get; set; }
        public Installer_NetworkPrinter NetworkPrinter { get; set; }
        public DeviceConnectionType ConnectionType { get; set; }
        public DeviceConnectionType CurrentConnection { get; set; }
        public string USBPortName { get; set; }
        public bool IncludeToolbar { get; protected set; }

        public event EventHandler StatusEvent;

        public abstract ReturnStatusType PrepareToInstall();
        public abstract ReturnStatusType Install(Installer_NetworkPrinterPort printerPort, bool criticalInstall);
        public abstract ReturnStatusType PostInstall();
        public abstract ReturnStatusType Cleanup();
        public abstract ReturnStatusType Uninstall();
        public abstract void EvaluateSystemChecks();
        public abstract ReturnStatusType UninstallUSBSOWPrinter(string printerName, string portName);
        public abstract ReturnStatusType UninstallPrintQueues(string printerName);

        /// <summary>
        /// Reports one step of a phase to the subscribers of StatusEvent.
        /// </summary>
        protected void FireStatusEvent(StatusEventData statusData)
        {
            EventHandler handler = StatusEvent;
            if (handler != null)
            {
                handler(this, statusData);
            }
        }
    }
}

// Stand-in for the USB smart-install device switch, which finds a printer connected on USB in its smart-install
// (mass storage) mode and switches it to its printer mode. These machines have no such device, so it answers
// from the USB devices of the device data file (DeviceData.xml); a switch changes the device in memory only.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using IXVEVO.CommonTools.CSI;
using IXVEVO.ConnectManager.CSI;

namespace IXVEVO.DeviceCommunication.CSI
{
    /// <summary>
    /// Finds smart-install devices on USB and switches them to printer mode, over the device data file.
    /// </summary>
    public class DeviceSwitchMarshaller : IDeviceSwitchMarshaller
    {
        private readonly object m_lock = new object();
        private readonly ILogger m_logger;
        private readonly List<ConnectionManager.UsbDevice> m_usbDevices = new List<ConnectionManager.UsbDevice>();

        /// <summary>
        /// A device switch over the USB devices of the device data file at deviceDataPath.
        /// </summary>
        public DeviceSwitchMarshaller(ILogger logger, string deviceDataPath)
        {
            m_logger = logger;
            try
            {
                m_usbDevices = ConnectionManager.ReadUsb(XDocument.Load(deviceDataPath).Root);
            }
            catch (Exception ex)
            {
                m_logger.LogError("Cannot read the device data " + deviceDataPath + ": " + ex.Message, LogCat.Device);
            }
        }

        /// <summary>
        /// True when a device in smart-install mode with one of the USB ids is on USB
        /// (uniqueVidPids: "VID&amp;PID&amp;PID|VID&amp;PID&amp;PID|...").
        /// </summary>
        public bool IsSmartInstallDeviceConnected(string uniqueVidPids)
        {
            lock (m_lock)
            {
                return SmartInstallDevices(uniqueVidPids).Any();
            }
        }

        /// <summary>
        /// Switches the smart-install devices with one of the USB ids to printer mode; false when there is none.
        /// </summary>
        public bool SwitchConnectedSmartInstallDevice(string uniqueVidPids)
        {
            lock (m_lock)
            {
                List<ConnectionManager.UsbDevice> devices = SmartInstallDevices(uniqueVidPids);
                devices.ForEach(d => d.SmartInstall = false);
                m_logger.LogInfo("Switched " + devices.Count + " smart-install device(s) to printer mode", LogCat.Device);
                return devices.Count > 0;
            }
        }

        private List<ConnectionManager.UsbDevice> SmartInstallDevices(string uniqueVidPids)
        {
            string[] ids = (uniqueVidPids ?? string.Empty).Split('|');
            return m_usbDevices.FindAll(d => d.SmartInstall && ids.Any(id => ConnectionManager.IsUsbIdOf(id, d.VidPid)));
        }
    }
}

// Stand-in for the USB smart-install device switch, which finds a printer connected on USB in its smart-install
// (mass storage) mode and switches it to its printer mode. These machines have no such device, so it answers
// from the USB devices of the device data file (DeviceData.xml); a switch changes the device in memory only.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using IXVEVO.CommonTools.CSI;

namespace IXVEVO.DeviceCommunication.CSI
{
    /// <summary>
    /// Finds smart-install devices on USB and switches them to printer mode, over the device data file.
    /// </summary>
    public class DeviceSwitchMarshaller : IDeviceSwitchMarshaller
    {
        /// <summary>A device on a USB port: its VID&amp;PID and whether it is in smart-install mode.</summary>
        private class UsbDevice
        {
            public string VidPid;
            public bool SmartInstall;
        }

        private readonly object m_lock = new object();
        private readonly ILogger m_logger;
        private readonly List<UsbDevice> m_usbDevices = new List<UsbDevice>();

        /// <summary>
        /// A device switch over the USB devices of the device data file at deviceDataPath.
        /// </summary>
        public DeviceSwitchMarshaller(ILogger logger, string deviceDataPath)
        {
            m_logger = logger;
            try
            {
                m_usbDevices = XDocument.Load(deviceDataPath).Root.Elements("Usb").Select(e => new UsbDevice
                {
                    VidPid = (string)e.Attribute("VidPid") ?? string.Empty,
                    SmartInstall = string.Equals((string)e.Attribute("SmartInstall"), "true", StringComparison.OrdinalIgnoreCase)
                }).ToList();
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
                List<UsbDevice> devices = SmartInstallDevices(uniqueVidPids);
                devices.ForEach(d => d.SmartInstall = false);
                m_logger.LogInfo("Switched " + devices.Count + " smart-install device(s) to printer mode", LogCat.Device);
                return devices.Count > 0;
            }
        }

        private List<UsbDevice> SmartInstallDevices(string uniqueVidPids)
        {
            List<string[]> ids = (uniqueVidPids ?? string.Empty).ToUpperInvariant().Split('|').Select(id => id.Split('&')).ToList();
            return m_usbDevices.FindAll(d =>
            {
                string[] device = d.VidPid.ToUpperInvariant().Split('&');
                return d.SmartInstall && device.Length == 2 && ids.Any(id => id[0] == device[0] && id.Skip(1).Contains(device[1]));
            });
        }
    }
}

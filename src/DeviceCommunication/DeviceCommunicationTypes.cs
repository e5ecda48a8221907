namespace IXVEVO.DeviceCommunication.CSI
{
    /// <summary>
    /// A Wi-Fi network: in the air, or a profile of the PC.
    /// </summary>
    public class WiFiNetworkArchitecture
    {
        public string AccessPointSSID { get; set; }
        public string AccessPointEncryptionType { get; set; }
        public string Passphrase { get; set; }
    }

    /// <summary>
    /// A VSA code of the wireless setup.
    /// </summary>
    public class WirelessVSACode
    {
        public string Code { get; set; }
    }

    /// <summary>
    /// The device discovery the user selected.
    /// </summary>
    public class DeviceDiscoverySelection
    {
        public DeviceDiscoveryType DiscoveryType { get; set; }
        public string SearchString { get; set; }
    }

    /// <summary>
    /// How the network is searched for devices.
    /// </summary>
    public enum DeviceDiscoveryType
    {
        Automatic,
        IPAddress,
        HostName,
        HardwareAddress
    }

    /// <summary>
    /// The logging level of the network SDK.
    /// </summary>
    public enum SdiSdkLoggingLevel
    {
        NoLogging,
        DebugLogging,
        StandardLogging
    }

    /// <summary>
    /// The state of the connection to the device.
    /// </summary>
    public enum ConnectionStatusType
    {
        ConnectionIdle,
        Connecting,
        Connected
    }

    /// <summary>
    /// The access point a device opened for wireless setup over Wi-Fi (WSOW).
    /// </summary>
    public class WsowApInfo
    {
        public string Ssid { get; set; }
        public bool StaConnected { get; set; }
    }

    /// <summary>
    /// Holds the state of the connection to the device.
    /// </summary>
    public interface IConnectionState
    {
        ConnectionStatusType State { get; }
        void SetState(ConnectionStatusType state);
    }

    /// <summary>
    /// Switches a USB smart-install device from its mass storage mode to its printer mode.
    /// </summary>
    public interface IDeviceSwitchMarshaller
    {
        bool IsSmartInstallDeviceConnected(string uniqueVidPids);
        bool SwitchConnectedSmartInstallDevice(string uniqueVidPids);
    }

    /// <summary>
    /// Holds the state of the connection to the device.
    /// </summary>
    public class ConnectionState : IConnectionState
    {
        private readonly object m_lock = new object();
        private ConnectionStatusType m_state = ConnectionStatusType.ConnectionIdle;

        /// <summary>
        /// The current state.
        /// </summary>
        public ConnectionStatusType State
        {
            get
            {
                lock (m_lock)
                {
                    return m_state;
                }
            }
        }

        /// <summary>
        /// Sets the current state.
        /// </summary>
        public void SetState(ConnectionStatusType state)
        {
            lock (m_lock)
            {
                m_state = state;
            }
        }
    }
}

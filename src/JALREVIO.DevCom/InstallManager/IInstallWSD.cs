/*
 * Contract for checking the network, switching discovery on or off and installing a device by
 * address, hardware ID and GUID.
 */
namespace IXVEVO.InstallManager.CSI
{
    public interface IInstallWSD
    {
        bool IsNetworkEnabled();
        bool EnableDiscovery();
        bool DisableDiscovery();
        /// <summary>
        /// Passing portName by ref lets an implementation give back the port it used.
        /// </summary>
        bool InstallDeviceSharingOff(string ipAddress, string hardwareID, string guid, ref string portName);
        bool InstallDeviceSharingOn(string ipAddress, string hardwareID, string guid, ref string portName);
        bool StartProcess(string ipAddress, string hardwareID, string guid, string commnad, ref string portName);
    }
}

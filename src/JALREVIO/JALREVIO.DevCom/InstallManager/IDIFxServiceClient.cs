namespace IXVEVO.InstallManager.CSI
{
    /// <summary>
    /// StartServiceMarshaller waits for an ACK signalled on the named event, so that event must be
    /// created before the call. The DIFx methods return the native results: an int code, or a path
    /// string for GetPath.
    /// </summary>
    public interface IDIFxServiceClient
    {
        /// <summary>
        /// Requests marshaller process be launched, and waits for ACK.
        /// </summary>
        /// <param name="eventName">
        /// The device created named event that is signaled upon ACK to Client.
        /// </param>
        bool StartServiceMarshaller(string eventName);

        /// <summary>
        /// Shutdown the marshaller process via ChannelFactory proxy.
        /// </summary>
        void ShutDownServiceMarshaller();

        /// <summary>
        /// Invoke DIFx public API:
        /// DriverPackageGetPath, following HRESULT indicating not found will
        /// invoke DIFx public API DriverPackageVerifyPath.
        /// </summary>
        /// <param name="infName">
        /// File path of the device OEM .inf file.
        /// </param>
        string DIFxDriverPackageGetPath(string infName);

        /// <summary>
        /// Invoke DIFx public API: DriverPackagePreinstall
        /// </summary>
        int DIFxDriverPackagePreInstall(string infName);

        /// <summary>
        /// Invoke DIFx Public API: DriverPackageUninstall
        /// </summary>
        int DIFxDriverPackageUninstall(string infName);
    }
}

using System;
using System.ServiceModel;
using System.Threading;

namespace IXVEVO.InstallManager.CSI
{
    /// <summary>
    /// The DIFx service of jalrevioServiceMarshaller.exe: runs the DIFx driver package functions for the
    /// installer, which reaches it at net.pipe://localhost/DIFxService.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class DIFxServiceMarshaller : IDIFxServiceMarshaller
    {
        private readonly ManualResetEvent m_shutdownRequested = new ManualResetEvent(false);

        /// <summary>
        /// Signalled when a client has called ShutdownService.
        /// </summary>
        public WaitHandle ShutdownRequested
        {
            get { return m_shutdownRequested; }
        }

        /// <summary>
        /// The path of the .inf in the driver store, or "" when the package is not there.
        /// </summary>
        public string DIFxServiceDriverPackageGetPath(string infName)
        {
            string path = DriverStore.DriverPackageGetPath(infName);
            Console.WriteLine("GetPath " + infName + ": " + path);
            return path;
        }

        /// <summary>
        /// Puts the driver package of the .inf into the driver store; returns the DIFx result code.
        /// </summary>
        public int DIFxServiceDriverPackagePreInstall(string infName)
        {
            int result = DriverStore.DriverPackagePreinstall(infName);
            Console.WriteLine("PreInstall " + infName + ": " + result);
            return result;
        }

        /// <summary>
        /// Removes the driver package of the .inf from the driver store; returns the DIFx result code.
        /// </summary>
        public int DIFxServiceDriverPackageUninstall(string infName)
        {
            int result = DriverStore.DriverPackageUninstall(infName);
            Console.WriteLine("Uninstall " + infName + ": " + result);
            return result;
        }

        /// <summary>
        /// Asks the process to end; it ends after this call has been answered.
        /// </summary>
        public void ShutdownService()
        {
            Console.WriteLine("Shutdown requested");
            m_shutdownRequested.Set();
        }

        /// <summary>
        /// Tells the client that the channel works.
        /// </summary>
        public bool CheckStatus()
        {
            return true;
        }
    }
}

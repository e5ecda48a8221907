using System;
using System.ServiceModel;
using System.Threading;

namespace IXVEVO.InstallManager.CSI
{
    /// <summary>
    /// jalrevioServiceMarshaller.exe eventName: hosts the DIFx service until a client calls ShutdownService.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Opens the service, sets the installer's named event to say it is ready, and waits for shutdown.
        /// </summary>
        private static int Main(string[] args)
        {
            DIFxServiceMarshaller service = new DIFxServiceMarshaller();
            ServiceHost host = new ServiceHost(service, new Uri("net.pipe://localhost/DIFxService"));
            host.AddServiceEndpoint(typeof(IDIFxServiceMarshaller), new NetNamedPipeBinding(), string.Empty);
            host.Open();
            Console.WriteLine("DIFxService open at net.pipe://localhost/DIFxService");

            if (args.Length > 0)
            {
                try
                {
                    EventWaitHandle.OpenExisting(args[0]).Set();
                    Console.WriteLine("Set event " + args[0]);
                }
                catch (Exception ex)
                {
                    // The installer does not wait on the event; named events do not cross processes under Mono.
                    Console.WriteLine("Could not set event " + args[0] + ": " + ex.Message);
                }
            }

            service.ShutdownRequested.WaitOne();
            host.Close();
            Console.WriteLine("DIFxService closed");
            return 0;
        }
    }
}

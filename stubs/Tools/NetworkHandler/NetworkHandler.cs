// Stand-in for NetworkHandlerx32.exe, the tool that reads and turns on the Windows network discovery
// (device sharing) setting. The setting is kept in NetworkDiscovery.txt in the folder named by the
// IXVEVO_STUB_STATE environment variable, else in the tool's own folder.
using System;
using System.IO;

namespace IXVEVO.Tools
{
    /// <summary>
    /// NetworkHandlerx32.exe IsDiscoveryEnabled | EnableDiscovery.
    /// </summary>
    internal static class NetworkHandler
    {
        /// <summary>
        /// The exit code that means "discovery is on".
        /// </summary>
        private const int DiscoveryOn = 101;

        /// <summary>
        /// IsDiscoveryEnabled exits 101 when discovery is on, else 0; EnableDiscovery turns it on and exits 101.
        /// </summary>
        private static int Main(string[] args)
        {
            string folder = Environment.GetEnvironmentVariable("IXVEVO_STUB_STATE");
            string stateFile = Path.Combine(string.IsNullOrEmpty(folder) ? AppDomain.CurrentDomain.BaseDirectory : folder, "NetworkDiscovery.txt");
            string command = args.Length > 0 ? args[0] : string.Empty;

            if (command == "EnableDiscovery")
            {
                File.WriteAllText(stateFile, "on");
                return DiscoveryOn;
            }
            if (command == "IsDiscoveryEnabled")
            {
                return File.Exists(stateFile) && File.ReadAllText(stateFile).Trim() == "on" ? DiscoveryOn : 0;
            }
            Console.WriteLine("Usage: NetworkHandlerx32 IsDiscoveryEnabled | EnableDiscovery");
            return 0;
        }
    }
}

// Stand-in for the Windows shutdown.exe that InstallManager.RebootNow starts as "ShutDown /r /d p:4:2 /t N".
// It never reboots: it appends the request (its arguments) as a line to ShutDown.txt in the folder named by
// the IXVEVO_STUB_STATE environment variable, else in the tool's own folder.
using System;
using System.IO;

namespace IXVEVO.Tools
{
    /// <summary>
    /// ShutDown arguments: records the reboot request.
    /// </summary>
    internal static class ShutDown
    {
        /// <summary>
        /// Appends the arguments to the request file and exits 0.
        /// </summary>
        private static int Main(string[] args)
        {
            string folder = Environment.GetEnvironmentVariable("IXVEVO_STUB_STATE");
            string requestFile = Path.Combine(string.IsNullOrEmpty(folder) ? AppDomain.CurrentDomain.BaseDirectory : folder, "ShutDown.txt");
            File.AppendAllText(requestFile, string.Join(" ", args) + Environment.NewLine);
            return 0;
        }
    }
}

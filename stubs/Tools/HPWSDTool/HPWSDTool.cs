// Stand-in for HPWSDToolx86.exe, the tool that creates the Windows WSD printer port of a network
// printer. The ports are kept in WSDPorts.txt (one "port<TAB>ip<TAB>hardware address" line each) in the
// folder named by the IXVEVO_STUB_STATE environment variable, else in the tool's own folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;

namespace IXVEVO.Tools
{
    /// <summary>
    /// HPWSDToolx86.exe --COMMAND INSTALL|DIRECTED_INSTALL --IPADDRESS ip --HWADDRESS mac.
    /// </summary>
    internal static class HPWSDTool
    {
        /// <summary>
        /// The exit code that means success.
        /// </summary>
        private const int Success = 1;

        /// <summary>
        /// INSTALL / DIRECTED_INSTALL create (or update) the port of the device at the IPv4 address, print its name
        /// last, with nothing after it (the caller takes the output from "WSD" to its end), and exit 1; a bad address exits 0.
        /// </summary>
        private static int Main(string[] args)
        {
            string folder = Environment.GetEnvironmentVariable("IXVEVO_STUB_STATE");
            string stateFile = Path.Combine(string.IsNullOrEmpty(folder) ? AppDomain.CurrentDomain.BaseDirectory : folder, "WSDPorts.txt");
            List<string[]> ports = File.Exists(stateFile)
                ? File.ReadAllLines(stateFile).Where(l => l.Length > 0).Select(l => l.Split('\t')).ToList()
                : new List<string[]>();
            string command = Option(args, "--COMMAND");

            if (command == "INSTALL" || command == "DIRECTED_INSTALL")
            {
                string ip = Option(args, "--IPADDRESS");
                string hardwareAddress = Option(args, "--HWADDRESS");
                IPAddress address;
                if (!IPAddress.TryParse(ip, out address) || address.AddressFamily != AddressFamily.InterNetwork)
                {
                    Console.WriteLine("Not an IPv4 address: " + ip);
                    return 0;
                }
                // The port name stands for the device: from its hardware address, or its IP address when none is given.
                string deviceKey = hardwareAddress.Length > 0 ? hardwareAddress.ToUpperInvariant() : ip;
                string port = "WSD-" + new Guid(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(deviceKey)));
                ports.RemoveAll(p => p[0] == port);
                ports.Add(new[] { port, ip, hardwareAddress });
                Save(stateFile, ports);
                Console.Write("Port created: " + port);
                return Success;
            }
            Console.WriteLine("Unknown command: " + command);
            return 0;
        }

        /// <summary>
        /// The value after the named option, or "" when it is absent.
        /// </summary>
        private static string Option(string[] args, string name)
        {
            int index = Array.IndexOf(args, name);
            return index >= 0 && index + 1 < args.Length ? args[index + 1] : string.Empty;
        }

        /// <summary>
        /// Writes the ports back to the state file.
        /// </summary>
        private static void Save(string stateFile, List<string[]> ports)
        {
            File.WriteAllLines(stateFile, ports.Select(p => string.Join("\t", p)));
        }
    }
}

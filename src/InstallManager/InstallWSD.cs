using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.Windows.Forms;
using IXVEVO.CommonTools.CSI;

namespace IXVEVO.InstallManager.CSI
{
    /// <summary>
    /// Drives the external WSD helper tools. Every call starts a tool, blocks until it exits and
    /// judges the result by its exit code.
    /// </summary>
    class InstallWSD : IInstallWSD
    {
        ILogger m_logger = null;

        public InstallWSD(ILogger logger)
        {
            m_logger = logger;
        }

        /// <summary>
        /// IsNetworkEnabled is to find out the WSD is enabled to allow
        /// the printer driber collect the WSD printer port during installation. 
        /// </summary>
        /// <returns>True if WSD is enabled/not. Else return false.</returns>
        public bool IsNetworkEnabled()
        {
            bool bRetVal = false;
            int dwRetVal = 0;

            Process process = new Process();
            ProcessStartInfo processStartInfo;
            // Windows sets PROCESSOR_ARCHITEW6432 only for a 32-bit process running on 64-bit
            // Windows. In that case the x64 helper is started, otherwise the x32 one.
            if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432")))
            {
                processStartInfo = new ProcessStartInfo("NetworkHandlerx64.exe", "IsDiscoveryEnabled");
            }
            else
            {
                processStartInfo = new ProcessStartInfo("NetworkHandlerx32.exe", "IsDiscoveryEnabled");
            }
            processStartInfo.RedirectStandardOutput = true;
            processStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            // UseShellExecute must be false for RedirectStandardOutput, otherwise Process.Start
            // throws InvalidOperationException.
            processStartInfo.UseShellExecute = false;
            processStartInfo.CreateNoWindow = true;
            process.StartInfo = processStartInfo;
            // There is no try here, so a helper that cannot be started throws to the caller.
            process.Start();
            process.WaitForExit();
            dwRetVal = process.ExitCode;
            process.Dispose();

            // Only exit code 101 counts as enabled. Any other code gives false.
            if (dwRetVal == 101) bRetVal = true;
            else bRetVal = false;

            return bRetVal;
        }
        
        /// <summary>
        /// EnableDiscovery is to enable the discovery of the printer with WSD transport
        /// </summary>
        public bool EnableDiscovery()
        {
            bool bRetVal = false;
            int dwRetVal=0;

            Process process = new Process();
            m_logger.LogInfo("InstalWSD:EnableDiscovery", LogCat.INFO_LOG);
            ProcessStartInfo processStartInfo;
            if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432")))
            {
                processStartInfo = new ProcessStartInfo("NetworkHandlerx64.exe", "EnableDiscovery");
            }
            else
            {
                processStartInfo = new ProcessStartInfo("NetworkHandlerx32.exe", "EnableDiscovery");
            }
            try
            {
                processStartInfo.RedirectStandardOutput = true;
                processStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                processStartInfo.UseShellExecute = false;
                processStartInfo.CreateNoWindow = true;
                process.StartInfo = processStartInfo;
                process.Start();
                process.WaitForExit();
                dwRetVal = process.ExitCode;
            }
            catch (Exception ex)
            {
                // A failed start leaves dwRetVal at 0, so the result below is false.
                m_logger.LogInfo("InstalWSD:EnableDiscovery - error :" + ex, LogCat.INFO_LOG);
                bRetVal = false;
            }
            process.Dispose();


            // Same success code as IsNetworkEnabled: only 101 counts as done.
            if (dwRetVal == 101) bRetVal = true;
            else bRetVal = false;
            m_logger.LogInfo("InstalWSD:EnableDiscovery", LogCat.INFO_LOG);
            return bRetVal;
        }

        /// <summary>
        /// DisableDiscovery is to disable the discovery of printers with WSD transport.
        /// </summary>
        /// <returns>True if discovery is successfully disabled. Else return false</returns>
        public bool DisableDiscovery()
        {
            return true;
        }

        /// <summary>
        /// InstallDeviceSharingOff is to install device with device sharing off using WSD transport
        /// </summary>
        /// <param name="hardwareID">Printer MAC address received in the discovery packet</param>
        /// <param name="guid">Driver GUID</param>
        /// <param name="portName">port name in registry path that this function found</param>
        public bool InstallDeviceSharingOff(string ipAddress, string hardwareID, string guid, ref string portName)
        {
            m_logger.LogInfo("InstalWSD:InstallDeviceSharingOff with IP Address: " + ipAddress, LogCat.INFO_LOG);
            // The tools are named without a path, so Windows looks for them first in this
            // application's folder.
            m_logger.LogInfo("InstalWSD:InstallDeviceSharingOff Current directory: " + Path.GetDirectoryName(Application.ExecutablePath), LogCat.INFO_LOG);
            return StartProcess(ipAddress, hardwareID, guid, "DIRECTED_INSTALL", ref portName);
        }

        /// <summary>
        /// InstallDeviceSharingOn is to install device with device sharing ON using WSD transport
        /// </summary>
        /// <param name="hardwareID">Printer MAC address received in discovery packets</param>
        /// <param name="guid">Driver GUID</param>
        /// <param name="portName">port name in registry path that this function found</param>
        public bool InstallDeviceSharingOn(string ipAddress, string hardwareID, string guid, ref string portName)
        {
            m_logger.LogInfo("InstalWSD:InstallDeviceSharingOn with IP Address: " + ipAddress, LogCat.INFO_LOG);
            m_logger.LogInfo("InstalWSD:InstallDeviceSharingOn Current directory: " + Path.GetDirectoryName(Application.ExecutablePath), LogCat.INFO_LOG);
            return StartProcess(ipAddress, hardwareID, guid, "INSTALL", ref portName);
        }

        /// <summary>
        /// This function will create the process for HPWSDTool with the following input.
        /// </summary>
        /// <param name="ipAddress">printer IpAddress.</param>
        /// <param name="hardwareID">Printer Mac address</param>
        /// <param name="guid">driver GUID</param>
        /// <param name="commnad">INSTALL or DIRECTED_INSTALL</param>
        /// <param name="portName">port name created in the registry</param>
        public bool StartProcess(string ipAddress,string hardwareID,string guid,string commnad,ref string portName)
        {
            bool bRetVal=false;
            Process process = new Process();
            ProcessStartInfo processInfo;
            string toolOutput = string.Empty;
            string strArgument = string.Empty;

            // Without an IP address no tool runs and the result is false.
            if (!string.IsNullOrEmpty(ipAddress))
            {
                // Each value is quoted so that spaces or quotes in it stay one argument. A null
                // hardwareID is passed as an empty argument "".
                strArgument = "--COMMAND " + commnad + " --IPADDRESS " + QuoteArgument(ipAddress) + " --HWADDRESS " + QuoteArgument(hardwareID);

                m_logger.LogInfo("InstalWSD:StartProcess Parameter: " + strArgument, LogCat.INFO_LOG);

                if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432")))
                {
                    processInfo = new ProcessStartInfo("HPWSDToolx64.exe", strArgument);
                }
                else
                {
                    processInfo = new ProcessStartInfo("HPWSDToolx86.exe", strArgument);
                }
                try
                {
                    processInfo.RedirectStandardOutput = true;
                    processInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    processInfo.UseShellExecute = false;
                    processInfo.CreateNoWindow = true;
                    processInfo.RedirectStandardError = true;
                    process.StartInfo = processInfo;
                    process.Start();
                    // Standard output is read to the end before WaitForExit. Waiting first could
                    // block for good once the tool fills the output pipe.
                    toolOutput = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    // This tool reports success with exit code 1, not the 101 of the network
                    // handler.
                    if (process.ExitCode == 1)
                    {
                        // The port name is the output from the first "WSD" on, trimmed: "Port
                        // created: WSD-abc\r\n" gives "WSD-abc". Output without "WSD" makes
                        // Substring throw; the catch turns that into false, and portName keeps its
                        // old value.
                        portName = toolOutput.Substring(toolOutput.IndexOf("WSD")).Trim();
                        bRetVal = true;
                    }
                    else
                        bRetVal = false;
                }
                catch (Exception ex)
                {
                    m_logger.LogInfo("InstalWSD:InstallDeviceSharingOn - error :" + ex, LogCat.INFO_LOG);
                    // The finally block still disposes the process after this return.
                    return false;
                }
                finally
                {
                    process.Dispose();
                }
            }
            return bRetVal;
        }

        /// <summary>
        /// Wraps a value in quotes so that it is passed to the tool as a single argument.
        /// </summary>
        private static string QuoteArgument(string value)
        {
            // Null becomes an empty quoted argument, so the option before it still gets a value.
            if (value == null)
                return "\"\"";

            // Follows the Windows command-line rules: backslashes are literal unless a quote
            // follows them. So each run is counted and written only once the next character is
            // known.
            StringBuilder sb = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in value)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                if (c == '"')
                {
                    // A run of n backslashes before a quote becomes 2n+1 backslashes plus the
                    // quote, which reads back as n backslashes and a literal quote. For example,
                    // a\"b is written a\\\"b.
                    sb.Append('\\', backslashes * 2 + 1);
                    sb.Append('"');
                }
                else
                {
                    // Backslashes not followed by a quote are read literally, so they are copied
                    // unchanged.
                    sb.Append('\\', backslashes);
                    sb.Append(c);
                }
                backslashes = 0;
            }
            // A trailing run is doubled so that it does not escape the closing quote. For example,
            // C:\dir\ is written "C:\dir\\".
            sb.Append('\\', backslashes * 2);
            sb.Append('"');
            return sb.ToString();
        }

        #region IInstallWSD Members

        /// <summary>
        /// DeleteDevice() is to uninstall the printer with the given model name.
        /// </summary>
        /// <param name="modelName">Modelname of the printer we want to uninstall</param>
        public bool DeleteDevice(string modelName)
        {
            bool bRetVal=false;
            Process process = new Process();
            m_logger.LogInfo("InstalWSD:DeleteDevice Model Name: " + modelName, LogCat.INFO_LOG);
            // An empty model name runs no tool and gives false.
            if (!string.IsNullOrEmpty(modelName))
            {
                ProcessStartInfo processStartInfo;
                if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432")))
                {
                    processStartInfo = new ProcessStartInfo("HPWSDToolx64.exe", "--COMMAND UNINSTALL --MODELNAME " + QuoteArgument(modelName));
                }
                else
                {
                    processStartInfo = new ProcessStartInfo("HPWSDToolx86.exe", "--COMMAND UNINSTALL --MODELNAME " + QuoteArgument(modelName));
                }
                try
                {
                    processStartInfo.RedirectStandardOutput = true;
                    processStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    processStartInfo.UseShellExecute = false;
                    processStartInfo.CreateNoWindow = true;
                    process.StartInfo = processStartInfo;
                    process.Start();
                    process.WaitForExit();
                    // The uninstall also reports success with exit code 1.
                    if (process.ExitCode == 1)
                        bRetVal = true;
                    else
                        bRetVal = false;
                }
                catch (Exception ex)
                {
                    m_logger.LogInfo("InstalWSD:InstallDeviceSharingOn - error :" + ex, LogCat.INFO_LOG);
                    return false;
                }
                finally
                {
                    process.Dispose();
                }

            }
            return bRetVal;
        }

        #endregion
    }
}

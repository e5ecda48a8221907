// Stand-in for the Windows service control manager (System.ServiceProcess.ServiceController and the service
// configuration), which Mono does not implement. Each service's start mode and running state are kept in a state
// file, one "name|StartMode|Running or Stopped" line each; a service not in the file is Manual and stopped.
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceProcess;

namespace IXVEVO.CommonTools.CSI
{
    /// <summary>
    /// Starts, stops and configures the Windows services the installer depends on.
    /// </summary>
    public class ServiceManipulator : IServiceManipulator
    {
        private readonly ILogger m_logger;
        private readonly string m_stateFilePath;

        /// <summary>
        /// ServiceManipulator constructor: the services' states are kept in the file at stateFilePath.
        /// </summary>
        public ServiceManipulator(ILogger logger, string stateFilePath)
        {
            m_logger = logger;
            m_stateFilePath = stateFilePath;
        }

        /// <summary>
        /// True when the service is running.
        /// </summary>
        public bool CheckForRunningService(string serviceName)
        {
            bool running = Read(serviceName).Value;
            m_logger.LogInfo("Service " + serviceName + " running: " + running, LogCat.InstallManager);
            return running;
        }

        /// <summary>
        /// Sets the service to start automatically and starts it.
        /// </summary>
        public void MakeServiceAutomaticAndStarted(string serviceName)
        {
            Write(serviceName, ServiceStartMode.Automatic, true);
        }

        /// <summary>
        /// Sets the service's start mode.
        /// </summary>
        public void ModifyStartupMode(string serviceName, ServiceStartMode startMode)
        {
            Write(serviceName, startMode, Read(serviceName).Value);
        }

        /// <summary>
        /// Stops the service.
        /// </summary>
        public void StopService(string serviceName, int timeoutSeconds, int retries)
        {
            Write(serviceName, Read(serviceName).Key, false);
        }

        /// <summary>
        /// Stops the service and starts it again; a disabled service cannot be started and stays stopped.
        /// </summary>
        public void RestartService(string serviceName, int timeoutSeconds, int retries)
        {
            ServiceStartMode startMode = Read(serviceName).Key;
            if (startMode == ServiceStartMode.Disabled)
            {
                m_logger.LogError("Service " + serviceName + " is disabled and cannot be started", LogCat.InstallManager);
            }
            Write(serviceName, startMode, startMode != ServiceStartMode.Disabled);
        }

        /// <summary>
        /// The service's start mode and whether it runs: as in the state file, else Manual and stopped.
        /// </summary>
        private KeyValuePair<ServiceStartMode, bool> Read(string serviceName)
        {
            string[] fields;
            if (!ReadAll().TryGetValue(serviceName.ToUpperInvariant(), out fields))
            {
                fields = new[] { serviceName, ServiceStartMode.Manual.ToString(), "Stopped" };
            }
            return new KeyValuePair<ServiceStartMode, bool>((ServiceStartMode)Enum.Parse(typeof(ServiceStartMode), fields[1]), fields[2] == "Running");
        }

        /// <summary>
        /// Records the service's start mode and running state in the state file.
        /// </summary>
        private void Write(string serviceName, ServiceStartMode startMode, bool running)
        {
            Dictionary<string, string[]> services = ReadAll();
            services[serviceName.ToUpperInvariant()] = new[] { serviceName, startMode.ToString(), running ? "Running" : "Stopped" };
            List<string> lines = new List<string>();
            foreach (string[] fields in services.Values)
            {
                lines.Add(string.Join("|", fields));
            }
            File.WriteAllLines(m_stateFilePath, lines);
            m_logger.LogInfo("Service " + serviceName + ": " + startMode + ", " + (running ? "Running" : "Stopped"), LogCat.InstallManager);
        }

        /// <summary>
        /// All services of the state file by upper-case name (service names are case-insensitive).
        /// </summary>
        private Dictionary<string, string[]> ReadAll()
        {
            Dictionary<string, string[]> services = new Dictionary<string, string[]>();
            if (File.Exists(m_stateFilePath))
            {
                foreach (string line in File.ReadAllLines(m_stateFilePath))
                {
                    string[] fields = line.Split('|');
                    if (fields.Length == 3)
                    {
                        services[fields[0].ToUpperInvariant()] = fields;
                    }
                }
            }
            return services;
        }
    }
}

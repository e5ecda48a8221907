using System;
using System.Threading;
using System.Threading.Tasks;
using System.ComponentModel;
using IXVEVO.CommonTools.CSI;
using System.Diagnostics;

namespace IXVEVO.InstallManager.CSI
{
    /// <summary>
    /// The ServiceMarshallerProcessManager manages the actual ServiceMarshaller process. There should only be one instance of
    /// this object per overall process.
    /// </summary>
    public class ServiceMarshallerProcessManager : IServiceMarshallerProcessManager
    {
        /// <summary>
        /// Used without ".exe" for GetProcessesByName and with ".exe" when starting the process.
        /// </summary>
        const string m_serviceName = "jalrevioServiceMarshaller";
        Process m_serviceProcess;
        Task<string> m_serviceOutput;
        Task<string> m_serviceErrorOutput;
        ILogger m_logger;
        /// <summary>
        /// These three values are in seconds.
        /// </summary>
        int m_numberOfSecondsBeforeKill = 8;
        int m_waitInterval = 2;
        int m_numberOfSecondsToWaitToStart = 12;
        Thread m_smpmThread;
        private ServiceMarshallerState m_smState;

        /// <summary>
        /// The states move Stopped → Started (StartService) → Running (ReportChannelOk) → Stopping
        /// (ShutDownService) → Stopped (watcher thread).
        /// </summary>
        enum ServiceMarshallerState
        {
            Started,
            Stopped,
            Running,
            Stopping
        }

        /// <summary>
        /// ServiceMarshallerProcessManager.ServiceMarshallerProcessManager constructor.
        /// </summary>
        /// <param name="logger"></param>
        public ServiceMarshallerProcessManager(ILogger logger)
        {
            m_logger = logger;
            m_smState = ServiceMarshallerState.Stopped;
        }

        /// <summary>
        /// ServiceMarshallerProcessManger wrapper around Process.HasExited().
        /// </summary>
        /// <returns></returns>
        public bool IsRunning()
        {
            bool results = m_smState == ServiceMarshallerState.Started ||
                           ServiceMarshallerState.Running == m_smState;

            if (null != m_serviceProcess)
            {
                // The state alone is not enough: a process that has exited counts as not running,
                // even while the state says Started or Running.
                return m_serviceProcess.HasExited ? false : results;
            }

            return false;
        }

        /// <summary>
        /// ServiceMarshallerProcessManger Sets the state machine to Running if it is started.
        /// </summary>
        /// <returns></returns>
        public void ReportChannelOk()
        {
            if (ServiceMarshallerState.Started == m_smState)
            {
                m_smState = ServiceMarshallerState.Running;
            }
        }

        /// <summary>
        /// ServiceMarshallerProcessManger wrapper around Starting the Process.
        /// </summary>
        /// <returns></returns>
        public bool StartService(string eventName)
        {
            if (IsRunning())
            {
                m_logger.LogInfo("ServiceMarshaller is already running, Returning true", LogCat.InstallManager);
                return true;
            }

            int val = 0;
            // Stopped is only set by the watcher thread. This gives up after 13 one-second sleeps
            // (val 13 > 12) and returns false.
            while(ServiceMarshallerState.Stopping == m_smState)
            {
                m_logger.LogInfo("ServiceMarshaller restart requested, but we are in the process of stopping. count: " + val, LogCat.InstallManager);
                System.Threading.Thread.Sleep(1000);
                val++;
                if (val > m_numberOfSecondsToWaitToStart)
                {
                    m_logger.LogError("ServiceMarshaller restart requested, but it did not timeout after count. returning false", LogCat.InstallManager);
                    return false;
                }
            }

            //check if the SM is running that we didn't create
            Process[] serviceProcesses = Process.GetProcessesByName(m_serviceName);

            //if it's already running but we don't know about it, then kill it.
            foreach(Process proc in serviceProcesses)
            {
                try
                {
                    // Any process with the service name is killed, including ones not started by
                    // this manager. A process that has already exited or can't be killed is only
                    // logged.
                    proc.Kill();
                    m_logger.LogError("existing Service detected, killed it", LogCat.InstallManager);
                }
                catch (Exception ex) when (ex is InvalidOperationException || ex is Win32Exception)
                {
                    m_logger.LogError(ex, LogCat.InstallManager);
                }
                finally
                {
                    proc.Dispose();
                }
            }

            //start the service.
            if (null != m_serviceProcess)
            {
                // Releases the handle of the previous process before it is replaced.
                m_serviceProcess.Dispose();
            }
            m_serviceProcess = new Process();
            // The event name is the whole argument string of the service.
            ProcessStartInfo processStartInfo = new ProcessStartInfo(m_serviceName + ".exe", eventName);

            processStartInfo.RedirectStandardOutput = true;
            processStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            // Redirecting the output streams requires UseShellExecute to be false.
            processStartInfo.UseShellExecute = false;
            processStartInfo.CreateNoWindow = true;
            processStartInfo.RedirectStandardError = true;
            processStartInfo.RedirectStandardOutput = true;
            m_logger.LogInfo("Starting Service with EventName: " + eventName, LogCat.InstallManager);
            m_serviceProcess.StartInfo = processStartInfo;
            bool retVal = false;

            try
            {
                retVal = m_serviceProcess.Start();

                if (retVal)
                {
                    m_smState = ServiceMarshallerState.Started;
                    //read the output while it runs, so that a full pipe never blocks the service.
                    m_serviceOutput = m_serviceProcess.StandardOutput.ReadToEndAsync();
                    m_serviceErrorOutput = m_serviceProcess.StandardError.ReadToEndAsync();
                }
            }
            catch (Win32Exception win32e)
            {
                m_logger.LogError(win32e, LogCat.InstallManager);
                m_serviceProcess = null; //never started: IsRunning() can't ask it HasExited.
                //It was likely eaten by delegation to BPM. 
                //ignore and let exe requests go.
            }
            return retVal;
        }

        /// <summary>
        /// ServiceMarshallerProcessManger kicks off the thread that initiates the Stop state of the ServiceMarshaller
        /// </summary>
        /// <returns></returns>
        public void ShutDownService()
        {
            // Repeated requests while stopping or stopped are only logged, so at most one watcher
            // thread runs per shutdown.
            if (ServiceMarshallerState.Stopping == m_smState || ServiceMarshallerState.Stopped == m_smState)
            {
                m_logger.LogInfo("ShutDownServiceMarshaller Stop Requested, State: " + m_smState.ToString(), LogCat.InstallManager);
            }
            else
            {
                m_smState = ServiceMarshallerState.Stopping;
                m_smpmThread = new Thread(new ThreadStart(WatchForServiceShutDown));
                m_smpmThread.Start();
                m_logger.LogInfo("ShutDownServiceMarshaller Started with Timeout " + m_numberOfSecondsBeforeKill, LogCat.InstallManager);
            }
        }

        /// <summary>
        /// ServiceMarshaller.WatchForServiceShutDown
        /// </summary>
        private void WatchForServiceShutDown()
        {
            try
            {
                //give the Service Marshaller some time to stop.
                int secondsWaited = 0;

                // If the last start failed, m_serviceProcess is null. This throws, and the catch
                // still sets Stopped.
                while (!m_serviceProcess.HasExited)
                {
                    //take a nap and then check again.
                    if (secondsWaited > m_numberOfSecondsBeforeKill)
                    {
                        //time to kill it.
                        m_logger.LogWarning("Request to Stop Service, Process has not exited. Attempting to Kill.", LogCat.InstallManager);
                        if (!m_serviceProcess.HasExited)
                        {
                            m_serviceProcess.Kill();
                            m_serviceProcess.WaitForExit(m_waitInterval * 1000);
                        }
                        break;
                    }
                    m_logger.LogInfo("Waiting for service to exit " + secondsWaited.ToString(), LogCat.InstallManager);
                    m_serviceProcess.WaitForExit(m_waitInterval * 1000);
                    secondsWaited += m_waitInterval;
                }
                m_logger.LogInfo("Service Output: ", LogCat.InstallManager);
                // Result blocks until both output readers finish, which happens when the process
                // closes its streams at exit.
                m_logger.LogInfo(Environment.NewLine + m_serviceOutput.Result + m_serviceErrorOutput.Result, LogCat.InstallManager);
                m_logger.LogInfo("ServiceStopped", LogCat.InstallManager);

                // Setting Stopped here is what ends the wait loop in StartService.
                m_smState = ServiceMarshallerState.Stopped;
            }
            catch (Exception ex)
            {
                m_logger.LogError("Caught exception while trying to stop service. Setting state to Stopped. " + ex.Message, LogCat.InstallManager);
                m_logger.LogError(ex, LogCat.InstallManager);
                m_smState = ServiceMarshallerState.Stopped;
            }
        }


    }//end class ServiceMarshallerProcessManager
}

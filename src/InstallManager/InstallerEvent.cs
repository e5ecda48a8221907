/*
 * Three helpers for the install engine are defined here. InstallerEvent opens a named auto-reset
 * wait handle, with its name taken from the installer config or from the caller. PDUEngineProvider
 * turns each configured PDU engine entry into an object resolved by class name from the DI
 * container. DIFxServiceClient starts the ServiceMarshaller helper process and talks to it over a
 * WCF named-pipe channel; the channel is built on a thread-pool thread, and every call waits for
 * it through FixChannel, which probes the service and rebuilds a faulted channel.
 * StartServiceMarshaller must run first, because it stores the event name and begins channel
 * creation.
 */
using System;
using System.Threading;
using IXVEVO.CommonTools.CSI;
using IXVEVO.InstallConfig.CSI;

namespace IXVEVO.InstallManager.CSI
{
    #region Classes

    #region InstallerEvent

    /// <summary>
    /// Object for creating a named event for the installers.
    /// </summary>
    public class InstallerEvent : IInstallerEvent
    {
        /// <summary>
        /// The handle stays open from CreateEvent until CloseEvent or the next CreateEvent, so the
        /// named event exists for as long as this object holds it.
        /// </summary>
        private EventWaitHandle m_event;
        private ILogger m_logger;
        private IInstallerConfig m_installerConfig;

        /// <summary>
        /// The string representation of the event
        /// </summary>
        public string EventName { get; private set; }

        /// <summary>
        /// InstallerEvent constructor
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="installerconfig"></param>
        public InstallerEvent(ILogger logger, IInstallerConfig installerconfig)
        {
            // A null EventName means no handle is open, and CreateEvent relies on that.
            EventName = null;
            m_logger = logger;
            m_installerConfig = installerconfig;
        }

        /// <summary>
        /// Closes the event
        /// </summary>
        public void CloseEvent()
        {
            m_logger.LogInfo("Closing Installer Event = " + EventName, LogCat.InstallManager);
            try
            {
                // The name is cleared before Close, so the next CreateEvent sees no open event
                // even if Close throws.
                EventName = null;
                if (m_event != null)
                {
                    m_event.Close();
                }
            }
            catch (Exception e)
            {
                //info only
                m_logger.LogInfo("Caught exception when trying to close the event " + EventName + ". will continue", LogCat.InstallManager);
                m_logger.LogError(e, LogCat.InstallManager);
            }
        }

        /// <summary>
        /// InstallerEvent.CreateEvent creates a named event, either from the installer config or from the passed name
        /// </summary>
        /// <returns></returns>
        public string CreateEvent(bool isEventFromInstallerConfig, string eventName)
        {
            m_logger.LogInfo("InstallerEvent.CreateEvent ENTER", LogCat.InstallManager);
            if (isEventFromInstallerConfig)
                m_logger.LogInfo("Creating Installer Event from installerconfig.xml ", LogCat.InstallManager);
            // A name left over from an earlier call means a handle is still open, so it is closed
            // before a new one replaces m_event.
            if (EventName.IsNotNull())
            {
                m_logger.LogInfo("Event still exists, so we'll close it before creating another", LogCat.InstallManager);
                CloseEvent();
            }
            try
            {
                // A true flag ignores the eventName argument and reads InstallerEventName from the
                // config.
                EventName = isEventFromInstallerConfig ? GetEvent() : eventName;
                // An empty name creates no handle and falls through to return String.Empty.
                if (EventName != String.Empty)
                {
                    // On Windows Vista and later (major version 6 and up), the Global\ prefix puts
                    // the name in the global kernel namespace, so processes in other sessions open
                    // the same event. For example, Setup becomes Global\Setup.
                    if (Environment.OSVersion.Version.Major >= 6)
                        //ensure the event is created in the global namespace
                        EventName = "Global\\" + EventName;
                    m_logger.LogInfo("Creating Installer Event = " + EventName, LogCat.InstallManager);
                    //install event that will be signaled when installation is complete
                    m_event = new EventWaitHandle(false, EventResetMode.AutoReset, EventName);
                    m_logger.LogInfo("InstallerEvent.CreateEvent EXIT return event name", LogCat.InstallManager);
                    // The returned name includes any Global\ prefix, and this full name is what
                    // other processes must use.
                    return EventName;
                }
                m_logger.LogInfo("EventName was empty", LogCat.InstallManager);
            }
            catch (Exception e)
            {
                m_logger.LogInfo("Caught exception when trying to set the event " + EventName + ". will continue without an event", LogCat.InstallManager);
                m_logger.LogError(e, LogCat.InstallManager);
                // The exception is rethrown after logging. EventName then keeps the attempted
                // name, so the next CreateEvent calls CloseEvent first.
                throw;
            }
            m_logger.LogInfo("InstallerEvent.CreateEvent EXIT", LogCat.InstallManager);
            return String.Empty;
        }
        /// <summary>
        /// InstallerEvent.GetEvent gets the configured event name from the installer config
        /// </summary>
        /// <returns></returns>
        private string GetEvent()
        {
            // A missing InstallationInfo section throws here, and CreateEvent logs and rethrows
            // that exception.
            if (!m_installerConfig.InstallationInfo.IsNotNull())
            {
                throw new ApplicationException("Install Config missing InstallationInfo section");
            }
            if (m_installerConfig.InstallationInfo.InstallerEventName.IsNotNull())
            {
                string eventName = m_installerConfig.InstallationInfo.InstallerEventName;
                if (eventName.Length == 0)
                {
                    m_logger.LogInfo("Not setting event, EventName is empty.", LogCat.InstallManager);
                }
                else
                {
                    return eventName;
                }
            }
            else
            {
                m_logger.LogInfo("InstallerEventName is null, Not creating event", LogCat.InstallManager);
            }
            // A null name and an empty name both end here, so CreateEvent creates no event in
            // either case.
            return String.Empty;
        }
    }
    #endregion

    #region PduEngineProvider
    /// <summary>
    /// The PDUEngineProvider object creates PDUEngine objects
    /// </summary>
    public class PDUEngineProvider : IPDUEngineProvider
    {
        ILogger m_logger;
        IDIContainer m_diContainer;
        IInstallerConfig m_installerConfig;

        /// <summary>
        /// PDUEngineProvider Constructor.
        /// </summary>
        public PDUEngineProvider(ILogger logger, IDIContainer diContainer, IInstallerConfig installerConfig)
        {
            m_logger = logger;
            m_diContainer = diContainer;
            m_installerConfig = installerConfig;
        }

        /// <summary>
        /// PDUEngineProvider.ResolveAll Creates all PDUEngine objects from Configured DI Container.
        /// </summary>
        /// <returns></returns>
        public System.Collections.Generic.List<IXVEVO.PDUObjects.CSI.IPDUEngine> ResolveAll()
        {

            var pduEngineList = new System.Collections.Generic.List<IXVEVO.PDUObjects.CSI.IPDUEngine>();
            try
            {
                // A missing engine list yields an empty list, not an error.
                if (m_installerConfig.PDUEngineItems != null)
                {
                    foreach (PDUEngineItem item in m_installerConfig.PDUEngineItems)
                    {
                        // Each engine type is picked by the ClassName string in the config entry.
                        // The name, PDU type ID and date code are then copied from the same entry
                        // onto the resolved engine.
                        IXVEVO.PDUObjects.CSI.IPDUEngine pduEngine = m_diContainer.Resolve<IXVEVO.PDUObjects.CSI.IPDUEngine>(item.ClassName);
                        pduEngine.PDUEngineName = item.Name;
                        pduEngine.PDUTypeID = item.PDUTypeID;
                        pduEngine.DateCode = item.DateCode;
                        pduEngineList.Add(pduEngine);
                    }
                }

            }
            catch (Exception ex)
            {
                // Any failure drops the engines already resolved. For example, with three entries
                // where the second fails to resolve, the caller gets an empty list, not one
                // engine.
                m_logger.LogError(ex, LogCat.InstallManager);
                return new System.Collections.Generic.List<IXVEVO.PDUObjects.CSI.IPDUEngine>();
            }
            return pduEngineList;

        }
    }
    #endregion

    #region DIFxServiceClient
    /// <summary>
    /// The DIFxServiceClient object Provides the ability to call a Service Marshaller that uses DIFxAPI.
    /// </summary>
    public class DIFxServiceClient : IDIFxServiceClient
    {
        ILogger m_logger;
        IServiceMarshallerProcessManager m_serviceMarshallerProcessManager;
        /// <summary>
        /// This proxy is replaced in FixChannel whenever it is found faulted.
        /// </summary>
        IDIFxServiceMarshallerChannel m_difxServiceProxy;
        /// <summary>
        /// The factory is kept so that FixChannel can create replacement channels without
        /// rebuilding the binding.
        /// </summary>
        System.ServiceModel.ChannelFactory<IDIFxServiceMarshallerChannel> m_difxServicePipeFactory;
        /// <summary>
        /// Kept so that the driver-package calls can restart the ServiceMarshaller with the same
        /// event name.
        /// </summary>
        string m_eventName;
        /// <summary>
        /// Each call over the channel may take up to 8 minutes before it times out.
        /// </summary>
        TimeSpan m_timeOut = new TimeSpan(0, 8, 0);
        /// <summary>
        /// FixChannel sleeps one second per failed probe. With 40, it gives up after 41 failed
        /// probes, about 41 seconds plus the probe time.
        /// </summary>
        int m_channelRetryTimeout = 40; //we'll retry for 40 seconds
        /// <summary>
        /// Written by CreateChannel on a pool thread and polled by WaitForInitialCreateChannel.
        /// </summary>
        bool m_channelInitiallyCreated = false;

        /// <summary>
        /// DIFxServiceClient Constructor.
        /// </summary>
        public DIFxServiceClient(ILogger logger, IServiceMarshallerProcessManager serviceMarshallerProcessManager)
        {
            m_logger = logger;
            m_serviceMarshallerProcessManager = serviceMarshallerProcessManager;
        }

        /// <summary>
        /// DIFxServiceMarshaller.StartServiceMarshaller Starts the service marshaller itself and does various setup.
        /// </summary>
        /// <returns></returns>
        public bool StartServiceMarshaller(string eventName)
        {
            m_eventName = eventName;
            bool bResults = false;
            // first Start the Service Marshaller. Pass it the ability to wait for it to start using the passed event.
            if (m_serviceMarshallerProcessManager.StartService(m_eventName))
            {
                bResults = true;
                m_logger.LogInfo("Started ServiceMarshaller", LogCat.InstallManager);
            }
            else
            {
                m_logger.LogError("ServiceMarshaller Did not start. requesting shutdown", LogCat.InstallManager);
                // ShutDownService sets the Stopping state and returns while a watcher thread waits
                // for the process. StartService then waits up to about 12 seconds for that state
                // to clear before launching again.
                m_serviceMarshallerProcessManager.ShutDownService();
                bResults = m_serviceMarshallerProcessManager.StartService(m_eventName);
                m_logger.LogError("ServiceMarshaller restarting returned: " + bResults, LogCat.InstallManager);
            }

            m_logger.LogInfo("Creating the channel for the first time.  This will be done on a seperate worker thread.", LogCat.InstallManager);
            // The flag is reset before queuing, so FixChannel waits for this new channel rather
            // than using the old proxy. The channel is built whether or not the process started.
            m_channelInitiallyCreated = false;
            System.Threading.ThreadPool.QueueUserWorkItem(o => CreateChannel());

            return bResults;
        }

        /// <summary>
        /// DIFxServiceClient.ShutDownServiceMarshaller Sends Shutdown message to Service Marshaller and waits for it to shut
        /// down.  This is needed to ensure that BPM does not try to install an additional PDU Engine when there may be current
        /// installs in process. (See DSD Bug DS_04430)
        /// </summary>
        public void ShutDownServiceMarshaller()
        {
            // The shutdown request goes over the channel first. The process manager then watches
            // the process and kills it if it hasn't exited within its timeout.
            ShutdownProxyService();
            m_serviceMarshallerProcessManager.ShutDownService();
        }

        /// <summary>
        /// DIFxServiceClient.FixChannel Tries to fix the channel if it is faulted.
        /// </summary>
        /// <returns></returns>
        private bool FixChannel()
        {
            // Nothing below can use m_difxServiceProxy until the pool thread has assigned it.
            if (!WaitForInitialCreateChannel())
            {
                m_logger.LogWarning("CreateChannel() failed to create object.", LogCat.InstallManager);
                return false;
            }

            // If the process is not running, the method returns false without probing, and the
            // callers then restart it.
            if (!m_serviceMarshallerProcessManager.IsRunning())
            {
                m_logger.LogWarning("ServiceMarshaller is Not Running.", LogCat.InstallManager);
                return false;
            }

            int count = 0;

            while (!CheckStatus())
            {
                //service is not ready, sleep for a second up to retry timeout

                m_logger.LogInfo("ServiceMarshaller did not respond", LogCat.InstallManager);
                System.Threading.Thread.Sleep(1000);

                // Once the retry count reaches m_channelRetryTimeout, the process is asked to shut
                // down and the caller gets false.
                if (count >= m_channelRetryTimeout)
                {
                    m_serviceMarshallerProcessManager.ShutDownService();
                    //we are at the end of the timeout, return false.
                    return false;
                }

                count++; //increment the retry count

                //We seem to fall out of the channel when impersonating a user. This will
                //recreate the channel.                    
                if (m_difxServiceProxy.State == System.ServiceModel.CommunicationState.Faulted)
                {
                    m_logger.LogInfo("Oops, channel is faulted, recreating", LogCat.InstallManager);
                    m_difxServiceProxy.Abort();
                    m_difxServiceProxy = m_difxServicePipeFactory.CreateChannel();
                    m_difxServiceProxy.OperationTimeout = m_timeOut;
                    m_logger.LogInfo("Channel is fixed", LogCat.InstallManager);
                }
            }//end while not Check Status

            m_logger.LogInfo("Channel appears to be ok", LogCat.InstallManager);
            // A successful probe moves the process manager from Started to Running.
            m_serviceMarshallerProcessManager.ReportChannelOk();
            return true;
        }

        /// <summary>
        /// DIFxServiceClient.CreateChannel Creates the initial channel.
        /// </summary>
        private void CreateChannel()
        {
            m_logger.LogInfo("Entering CreatingChannel()", LogCat.InstallManager);
            // service setup
            m_difxServicePipeFactory =
                new System.ServiceModel.ChannelFactory<IDIFxServiceMarshallerChannel>(new System.ServiceModel.NetNamedPipeBinding(),
                                                                               new System.ServiceModel.EndpointAddress(
                                                                                   "net.pipe://localhost/DIFxService"));
            m_logger.LogInfo("Creating Channel", LogCat.InstallManager);
            m_difxServiceProxy = m_difxServicePipeFactory.CreateChannel();
            m_difxServiceProxy.OperationTimeout = m_timeOut;
            // Set only after the proxy and its timeout are assigned, because waiters use the proxy
            // as soon as this is true.
            m_channelInitiallyCreated = true;
            m_logger.LogInfo("Done Creating Channel", LogCat.InstallManager);
        }

        /// <summary>
        /// DIFxServiceClient.WaitForInitialCreateChannel
        /// </summary>
        /// <returns></returns>
        private bool WaitForInitialCreateChannel()
        {
            int count = 0;

            m_logger.LogInfo("Checking to see if the Channel has been created.", LogCat.InstallManager);
            while (!m_channelInitiallyCreated)
            {
                // 120 checks at 500 ms apart give a wait of about 60 seconds.
                if (count >= 120) // DS_16341
                {
                    m_logger.LogWarning("Time out while waiting for the Channel to be created.", LogCat.InstallManager);
                    return false;
                }
                count++;
                m_logger.LogWarning("Waiting for the Channel to be created...", LogCat.InstallManager);
                System.Threading.Thread.Sleep(500);
            }
            if (count > 0)
            {
                m_logger.LogInfo("Done Waiting for the waiting for the Channel to be created.", LogCat.InstallManager);
            }
            return true;
        }


        /// <summary>
        /// DIFxServiceClient.ShutdownProxyService
        /// </summary>
        private void ShutdownProxyService()
        {
            // When the channel can't be confirmed, no shutdown message is sent, and
            // ShutDownServiceMarshaller still asks the process manager to stop the process.
            if (!FixChannel())
            {
                m_logger.LogInfo("Channel not available, we are probably shutting down or shut down - returning", LogCat.InstallManager);
                return;
            }
            m_logger.LogInfo("Sending shutdown to Proxy Service", LogCat.InstallManager);
            // close proxy
            m_logger.LogInfo("Shuting down Service", LogCat.InstallManager);
            try
            {
                m_difxServiceProxy.ShutdownService();
                m_logger.LogInfo("Shutdown Sent", LogCat.InstallManager);
            }
            catch (System.ServiceModel.CommunicationObjectFaultedException ex1)
            {
                m_logger.LogError("pipe is faulted: " + ex1.Message, LogCat.InstallManager);
                m_logger.LogInfo("pipeFactory: " + m_difxServicePipeFactory.State, LogCat.InstallManager);
                m_logger.LogInfo("proxy State: " + m_difxServiceProxy.State, LogCat.InstallManager);
                // A faulted pipe is aborted rather than closed, because closing a faulted channel
                // object throws.
                m_difxServicePipeFactory.Abort();
            }
            catch (Exception ex)
            {
                m_logger.LogError("Caught Generic Exception", LogCat.InstallManager);
                m_logger.LogError("Exception Message: " + ex.Message, LogCat.InstallManager);
                m_logger.LogError(ex, LogCat.InstallManager);
            }
        }

        /// <summary>
        /// DIFxServiceClient.CheckStatus Returns true if the SM is alive, false if it's not.
        /// </summary>
        /// <returns></returns>
        private bool CheckStatus()
        {
            bool ret;
            try
            {
                m_logger.LogInfo("Checking status of Service", LogCat.InstallManager);
                // Any exception, such as a timeout or a missing pipe, counts as not alive, so
                // FixChannel's loop keeps retrying.
                ret = m_difxServiceProxy.CheckStatus();
            }
            catch (Exception e)
            {
                m_logger.LogError("Exception: ServiceProxy was not ready: " + e.Message, LogCat.InstallManager);
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// DIFxServiceClient.DIFxDriverPackageGetPath Gets the Driver Package path from the inf file using the DIFxServiceProxy.
        /// </summary>
        /// <param name="infName"></param>
        /// <returns></returns>
        public string DIFxDriverPackageGetPath(string infName)
        {
            // On failure the ServiceMarshaller is started again and the channel checked once more.
            // The call below goes ahead whatever that second check returns, and its result is only
            // logged.
            if (!FixChannel())
            {
                m_logger.LogInfo("Could not FixChannel, will start SM & try to fix channel again", LogCat.InstallManager);
                StartServiceMarshaller(m_eventName);
                m_logger.LogInfo("FixChannel (2nd call) results: " + FixChannel(), LogCat.InstallManager);
            }

            // Callers get this empty string whenever the call throws.
            string Retval = "";

            try
            {
                Retval = m_difxServiceProxy.DIFxServiceDriverPackageGetPath(infName);
                m_logger.LogInfo("RESULTS: " + Retval, LogCat.InstallManager);
            }
            catch (System.ServiceModel.FaultException<System.ServiceModel.ExceptionDetail> ex1)
            {
                m_logger.LogError("Caught Fault Exception", LogCat.InstallManager);
                m_logger.LogError("Exception Detail Message: " + ex1.Detail.Message, LogCat.InstallManager);
                m_logger.LogError("Exception Message: " + ex1.Message, LogCat.InstallManager);
                m_logger.LogError(ex1, LogCat.InstallManager);
                m_logger.LogInfo("proxy State: " + m_difxServiceProxy.State, LogCat.InstallManager);
            }
            catch (System.ServiceModel.FaultException ex2)
            {
                m_logger.LogError("Caught Generic Fault Exception", LogCat.InstallManager);
                m_logger.LogError("Exception Message: " + ex2.Message, LogCat.InstallManager);
                m_logger.LogError(ex2, LogCat.InstallManager);
                m_logger.LogInfo("proxy State: " + m_difxServiceProxy.State, LogCat.InstallManager);
            }
            catch (Exception ex)
            {
                m_logger.LogError("Caught Generic Exception", LogCat.InstallManager);
                m_logger.LogError("Exception Message: " + ex.Message, LogCat.InstallManager);
                m_logger.LogError(ex, LogCat.InstallManager);
                m_logger.LogInfo("proxy State: " + m_difxServiceProxy.State, LogCat.InstallManager);
            }

            return Retval;
        }


        /// <summary>
        /// DIFxDriverPackagePreInstall Calls the DIFxServiceMarshaller to Pre install driver packages
        /// </summary>
        /// <param name="infName"></param>
        /// <returns>int-- > long</returns>
        public int DIFxDriverPackagePreInstall(string infName)
        {
            if (!FixChannel())
            {
                m_logger.LogInfo("Could not FixChannel, will start SM & try to fix channel again", LogCat.InstallManager);
                StartServiceMarshaller(m_eventName);
                m_logger.LogInfo("FixChannel (2nd call) results: " + FixChannel(), LogCat.InstallManager);
            }

            // This -1 is returned only when the call throws. Otherwise the service's own code is
            // returned, logged both as a number and as ErrorString text.
            int retVal = -1;

            try
            {
                retVal = m_difxServiceProxy.DIFxServiceDriverPackagePreInstall(infName);
                m_logger.LogInfo("RESULTS: " + retVal, LogCat.InstallManager);
                m_logger.LogInfo("RESULTS: " + ErrorString.GetErrorString(retVal), LogCat.InstallManager);
            }
            catch (System.ServiceModel.FaultException<System.ServiceModel.ExceptionDetail> ex1)
            {
                m_logger.LogError("Caught Fault Exception", LogCat.InstallManager);
                m_logger.LogError("Exception Detail Message: " + ex1.Detail.Message, LogCat.InstallManager);
                m_logger.LogError("Exception Message: " + ex1.Message, LogCat.InstallManager);
                m_logger.LogError(ex1, LogCat.InstallManager);
                m_logger.LogInfo("proxy State: " + m_difxServiceProxy.State, LogCat.InstallManager);
                // Pre-install failures are also sent through InstallReportError, which the other
                // two calls don't do.
                m_logger.InstallReportError("Exception in DIFxDriverPackagePreInstall(): " + ex1.Message);
            }
            catch (System.ServiceModel.FaultException ex2)
            {
                m_logger.LogError("Caught Generic Fault Exception", LogCat.InstallManager);
                m_logger.LogError("Exception Message: " + ex2.Message, LogCat.InstallManager);
                m_logger.LogError(ex2, LogCat.InstallManager);
                m_logger.LogInfo("proxy State: " + m_difxServiceProxy.State, LogCat.InstallManager);
                m_logger.InstallReportError("Exception in DIFxDriverPackagePreInstall()" + ex2.Message);
            }
            catch (Exception ex)
            {
                m_logger.LogError("Caught Generic Exception", LogCat.InstallManager);
                m_logger.LogError("Exception Message: " + ex.Message, LogCat.InstallManager);
                m_logger.LogError(ex, LogCat.InstallManager);
                m_logger.LogInfo("proxy State: " + m_difxServiceProxy.State, LogCat.InstallManager);
                m_logger.InstallReportError("Exception in DIFxDriverPackagePreInstall()" + ex.Message);
            }

            return retVal;
        }

        /// <summary>
        /// DIFxDriverPackageUninstall calls the DIFxServicemarshaller to unistall the passed inf.
        /// </summary>
        /// <param name="infName"></param>
        /// <returns></returns>
        public int DIFxDriverPackageUninstall(string infName)
        {

            if (!FixChannel())
            {
                m_logger.LogInfo("Could not FixChannel, will start SM & try to fix channel again", LogCat.InstallManager);
                StartServiceMarshaller(m_eventName);
                m_logger.LogInfo("FixChannel (2nd call) results: " + FixChannel(), LogCat.InstallManager);
            }
            // -1 is returned only when the call throws. Otherwise the service's uninstall code is
            // passed through.
            int retVal = -1;
            try
            {
                retVal = m_difxServiceProxy.DIFxServiceDriverPackageUninstall(infName);
                m_logger.LogInfo("RESULTS: " + retVal, LogCat.InstallManager);
                m_logger.LogInfo("RESULTS: " + ErrorString.GetErrorString(retVal), LogCat.InstallManager);
            }
            catch (System.ServiceModel.FaultException<System.ServiceModel.ExceptionDetail> ex1)
            {
                m_logger.LogError("Caught Fault Exception", LogCat.InstallManager);
                m_logger.LogError("Exception Detail Message: " + ex1.Detail.Message, LogCat.InstallManager);
                m_logger.LogError("Exception Message: " + ex1.Message, LogCat.InstallManager);
                m_logger.LogError(ex1, LogCat.InstallManager);
                m_logger.LogInfo("proxy State: " + m_difxServiceProxy.State, LogCat.InstallManager);
            }
            catch (System.ServiceModel.FaultException ex2)
            {
                m_logger.LogError("Caught Generic Fault Exception", LogCat.InstallManager);
                m_logger.LogError("Exception Message: " + ex2.Message, LogCat.InstallManager);
                m_logger.LogError(ex2, LogCat.InstallManager);
                m_logger.LogInfo("proxy State: " + m_difxServiceProxy.State, LogCat.InstallManager);
            }
            catch (Exception ex)
            {
                m_logger.LogError("Caught Generic Exception", LogCat.InstallManager);
                m_logger.LogError("Exception Message: " + ex.Message, LogCat.InstallManager);
                m_logger.LogError(ex, LogCat.InstallManager);
                m_logger.LogInfo("proxy State: " + m_difxServiceProxy.State, LogCat.InstallManager);
            }
            return retVal;
        }

    }
    #endregion
    #endregion

}

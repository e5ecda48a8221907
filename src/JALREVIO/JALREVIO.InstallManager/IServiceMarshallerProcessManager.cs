using System;


namespace IXVEVO.InstallManager.CSI
{
    // Delegate type for for cancel subscriber - allows caller to receive
    // cancellation request and optionally call back to cancel method.
    //
    public delegate void SubscribeForCancel();

    public interface IServiceMarshallerProcessManager
    {
        void ShutDownService();

        bool StartService(string eventName);

        /// <summary>
        /// Lets a caller check the process state before calling StartService or ShutDownService.
        /// </summary>
        bool IsRunning();

        // Request service call back to client's event-source ready event.
        //
        void  ReportChannelOk();

    }

}

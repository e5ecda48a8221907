using System.ServiceModel;


namespace IXVEVO.InstallManager.CSI
{
    // DIFx wrapper public API:
    // This service contract will expose the DIFx functions as service operations.
    // The FaultContract will contain the marshaller-exception formatted CLR
    // exception.
    [ServiceContract()]
    public interface IDIFxServiceMarshaller
    {
        /// <summary>
        /// Returns array of both the DIFx error code and the installed .inf for
        /// the matching device installed, or not found.
        /// 
        /// The method in turn uses both the DIFxAPI 
        /// DriverPackageGetPath and DriverPackageVerifyPath methods to
        /// either determine if the named driver package may already
        /// be installed on the system, and failing that then
        /// calling DriverPackageVerifyPath for additional verification
        /// of the presence of the named driver.
        /// </summary>
        [OperationContract()]
        [FaultContract(typeof(ExceptionDetail))]
        string DIFxServiceDriverPackageGetPath(string infName);

        // Invoke DIFx public API: DriverPackagePreinstall
        [OperationContract()]
        [FaultContract(typeof(ExceptionDetail))]
        int DIFxServiceDriverPackagePreInstall(string infName);

        /// <summary>
        /// Invoke DIFx public API: DriverPackageUninstall. As with the other DIFx operations, a
        /// failure reaches WCF callers as FaultException&lt;ExceptionDetail&gt; carrying the
        /// formatted CLR exception, not as the original exception type, so callers must catch that
        /// fault type.
        /// </summary>
        [OperationContract()]
        [FaultContract(typeof(ExceptionDetail))]
        int DIFxServiceDriverPackageUninstall(string infName);


        //  INTERNAL contract operations

        // Shutdown the marshaller process with this contracted method
        // not to be confused with the similar internal client method.
        //
        [OperationContract]
        void ShutdownService();


        // Client calls this to verify the communication channel is working.
        [OperationContract]
        bool CheckStatus();


    }


}

namespace IXVEVO.InstallManager.CSI
{
    /// <summary>
    /// The client channel to the DIFx service marshaller: its contract and the channel's state and timeout.
    /// </summary>
    public interface IDIFxServiceMarshallerChannel : IDIFxServiceMarshaller, System.ServiceModel.IClientChannel
    {
    }
}

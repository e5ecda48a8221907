namespace IXVEVO.PDU.Base.CSI
{
    /// <summary>
    /// A user interface of the installer: it starts and runs until the user ends it.
    /// </summary>
    public interface IUserInterface
    {
        string Name { get; }
        int Start();
    }
}

namespace IXVEVO.CommonTools.CSI
{
    /// <summary>
    /// The port a network printer is installed on.
    /// </summary>
    public class Installer_NetworkPrinterPort
    {
        public string PortName { get; set; }
        public string HostNameOrIPAddress { get; set; }
    }

    /// <summary>
    /// A printer found on the network.
    /// </summary>
    public class Installer_NetworkPrinter
    {
        public string ModelName { get; set; }
        public string IPv4Address { get; set; }
        public string IPv6Addresses { get; set; }
        public string HostName { get; set; }
        public string DomainName { get; set; }
        public string HardwareAddress { get; set; }
    }
}

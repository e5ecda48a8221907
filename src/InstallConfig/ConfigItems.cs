using System.Collections.Generic;
using System.Xml.Serialization;
using IXVEVO.CommonTools.CSI;

namespace IXVEVO.InstallConfig.CSI
{
    /// <summary>
    /// A PDU engine the installer loads: its name and the class that implements it.
    /// </summary>
    public class PDUEngineItem
    {
        [XmlAttribute]
        public string Name { get; set; }
        [XmlAttribute]
        public string ClassName { get; set; }
        [XmlAttribute]
        public string PDUTypeID { get; set; }
        [XmlAttribute]
        public string DateCode { get; set; }
    }

    /// <summary>
    /// A connection the product supports.
    /// </summary>
    public class ConnectionItem
    {
        [XmlAttribute]
        public DeviceConnectionType ConnectionType { get; set; }
    }

    /// <summary>
    /// An action a PDU engine runs after install.
    /// </summary>
    public class PDUEngineActionItem
    {
        [XmlAttribute]
        public string Name { get; set; }
        [XmlAttribute]
        public bool VisibleOnReconfig { get; set; }
    }

    /// <summary>
    /// A condition on the system: the OS platform, a version range and the bitness it applies to.
    /// </summary>
    public class SystemCondition
    {
        [XmlAttribute]
        public string Platform { get; set; }
        [XmlAttribute]
        public string MinVersion { get; set; }
        [XmlAttribute]
        public string MaxVersion { get; set; }
        [XmlAttribute]
        public string Is64Bit { get; set; }
    }

    /// <summary>
    /// The system conditions that block the install, support it, or allow only a minimum install.
    /// </summary>
    public class SystemCheckConditions
    {
        public List<SystemCondition> BlockCondtions { get; set; }
        public List<SystemCondition> SupportedConditions { get; set; }
        public List<SystemCondition> MinimumOnlyConditions { get; set; }
    }
}

using System.Collections.Generic;
using System.Xml.Serialization;
using IXVEVO.InstallConfig.CSI;

namespace IXVEVO.PDUObjects.CSI
{
    /// <summary>
    /// A PDU: a unit that a PDU engine installs.
    /// </summary>
    public class PDU
    {
        [XmlAttribute]
        public string PDUName { get; set; }
    }

    /// <summary>
    /// A PDU that the customer may see and select, with its dependencies and post-install actions.
    /// </summary>
    public class InstallablePDU : PDU
    {
        [XmlAttribute]
        public string LocalizedName { get; set; }
        [XmlAttribute]
        public string LocalizationKey { get; set; }
        [XmlAttribute]
        public bool IsSelected { get; set; }
        [XmlAttribute]
        public bool IsCritical { get; set; }
        [XmlAttribute]
        public bool IsCustomerVisibleAtInstall { get; set; }
        [XmlAttribute]
        public bool IsCustomerVisiblePostInstall { get; set; }
        [XmlAttribute]
        public bool IsIndividuallySelectable { get; set; }
        [XmlAttribute]
        public bool IsInternetComponent { get; set; }
        [XmlAttribute]
        public bool IsToolbar { get; set; }
        [XmlArrayItem("PDUName")]
        public List<string> DependentUponPDU { get; set; }
        public List<PDUEngineActionItem> PostInstallActions { get; set; }
    }
}

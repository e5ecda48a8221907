using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace IXVEVO.CommonTools.CSI
{
    /// <summary>
    /// A model of the product: its name and its USB id (VID&amp;PID).
    /// </summary>
    public class ModelInfoData
    {
        [XmlAttribute]
        public string DeviceModelName { get; set; }
        [XmlAttribute]
        public string UsbID { get; set; }
    }

    /// <summary>
    /// A page of the installer's navigation.
    /// </summary>
    public class NavigationPageItem
    {
        [XmlAttribute]
        public string Name { get; set; }
    }

    /// <summary>
    /// Something the installer can launch: a file relative to the program or a URL.
    /// </summary>
    public class LaunchActionItem
    {
        [XmlAttribute]
        public string Name { get; set; }
        [XmlAttribute]
        public string Target { get; set; }

        /// <summary>
        /// True when the target can be reached: a URL, or a file that exists (relative to the program's folder).
        /// </summary>
        [XmlIgnore]
        public bool IsReachable
        {
            get
            {
                if (string.IsNullOrEmpty(Target))
                {
                    return false;
                }
                if (Target.StartsWith("http://") || Target.StartsWith("https://"))
                {
                    return true;
                }
                return File.Exists(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, Target));
            }
            set { }
        }
    }

    /// <summary>
    /// The product section of InstallerConfig.xml.
    /// </summary>
    public class ProductInformationData
    {
        public string ProductName { get; set; }
        public string InstanceID { get; set; }
        public string InstanceVersion { get; set; }
        public List<ModelInfoData> Models { get; set; }
        public bool SupportsSmartInstall { get; set; }
        public bool DocumentationOnlyInstall { get; set; }
        public OptInModelType WebServicesOptInType { get; set; }
        public string FinishScreenCommentString { get; set; }
        /// <summary>
        /// The string key of the localized product name (empty: ProductName is not localized).
        /// </summary>
        public string ProductNameKey { get; set; }
        /// <summary>
        /// The string key of the localized finish screen comment (empty: not localized).
        /// </summary>
        public string FinishScreenCommentKey { get; set; }
    }

    /// <summary>
    /// The installation section of InstallerConfig.xml.
    /// </summary>
    public class InstallationInfoData
    {
        public string InstallerEventName { get; set; }
        public int ThreadTimeoutSeconds { get; set; }
        public int PrepareToInstallThreadTimeoutSeconds { get; set; }
        public int InstallThreadTimeoutSeconds { get; set; }
        public string InstallDataPathPrefix { get; set; }
        public LaunchActionItem PrepareToInstallContentLaunchItem { get; set; }
        public List<LaunchActionItem> HelpLaunchItems { get; set; }
    }
}

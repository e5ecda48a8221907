using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using IXVEVO.CommonTools.CSI;

namespace IXVEVO.InstallConfig.CSI
{
    /// <summary>
    /// The installer's configuration, read from InstallerConfig.xml. A file that is missing, does not parse
    /// or lacks a required section leaves a ValidationErrorMessage instead of throwing.
    /// </summary>
    public class InstallerConfig : IInstallerConfig
    {
        private readonly ILogger m_logger;
        private readonly IStringLookup m_stringLookup;

        /// <summary>
        /// The installation section.
        /// </summary>
        public InstallationInfoData InstallationInfo { get; private set; }

        /// <summary>
        /// The product section.
        /// </summary>
        public ProductInformationData ProductInfo { get; private set; }

        /// <summary>
        /// The PDU engines the installer loads.
        /// </summary>
        public List<PDUEngineItem> PDUEngineItems { get; private set; }

        /// <summary>
        /// The pages of the installer's navigation.
        /// </summary>
        public List<NavigationPageItem> NavPageItems { get; private set; }

        /// <summary>
        /// The system checks classification list.
        /// </summary>
        public List<SystemCheckClassificationType> SystemConditionItems { get; private set; }

        /// <summary>
        /// The block, supported and minimum-only conditions.
        /// </summary>
        public SystemCheckConditions SystemCheckConditions { get; private set; }

        /// <summary>
        /// The connections the product supports.
        /// </summary>
        public List<ConnectionItem> ConnectionItems { get; private set; }

        /// <summary>
        /// Empty for a good file; otherwise what is wrong with it.
        /// </summary>
        public string ValidationErrorMessage { get; private set; }

        /// <summary>
        /// True when this installer is a scan instance.
        /// </summary>
        public bool IsScanInstance { get; private set; }

        /// <summary>
        /// Reads the configuration file at configPath and localizes its texts.
        /// </summary>
        public InstallerConfig(ILogger logger, IStringLookup stringLookup, string configPath)
        {
            m_logger = logger;
            m_stringLookup = stringLookup;
            ValidationErrorMessage = string.Empty;

            if (!File.Exists(configPath))
            {
                ValidationErrorMessage = "InstallerConfig.xml not found: " + configPath;
            }
            else
            {
                try
                {
                    var doc = new XmlDocument();
                    doc.Load(configPath);
                    XmlElement root = doc.DocumentElement;
                    ProductInfo = ReadSection<ProductInformationData>(root, "ProductInfo");
                    InstallationInfo = ReadSection<InstallationInfoData>(root, "InstallationInfo");
                    PDUEngineItems = ReadSection<List<PDUEngineItem>>(root, "PDUEngineItems");
                    NavPageItems = ReadSection<List<NavigationPageItem>>(root, "NavPageItems");
                    ConnectionItems = ReadSection<List<ConnectionItem>>(root, "ConnectionItems");
                    SystemConditionItems = ReadSection<List<SystemCheckClassificationType>>(root, "SystemConditionItems");
                    SystemCheckConditions = ReadSection<SystemCheckConditions>(root, "SystemCheckConditions");
                    IsScanInstance = ReadSection<bool>(root, "IsScanInstance");
                }
                catch (Exception ex) when (ex is XmlException || ex is InvalidOperationException || ex is IOException || ex is UnauthorizedAccessException)
                {
                    ValidationErrorMessage = "InstallerConfig.xml could not be read: " + ex.Message
                        + (ex.InnerException != null ? " " + ex.InnerException.Message : string.Empty);
                    ProductInfo = null;
                    InstallationInfo = null;
                }

                if (ValidationErrorMessage.Length == 0 && ProductInfo == null)
                {
                    ValidationErrorMessage = "InstallerConfig.xml has no ProductInfo section.";
                }
                if (ValidationErrorMessage.Length == 0 && InstallationInfo == null)
                {
                    ValidationErrorMessage = "InstallerConfig.xml has no InstallationInfo section.";
                }
            }

            if (ValidationErrorMessage.Length > 0)
            {
                // The system checks (their threads are made from InstallationInfo) must still run so that they report
                // the invalid installer.
                m_logger.LogError(ValidationErrorMessage, LogCat.InstallManager);
                InstallationInfo = InstallationInfo ?? new InstallationInfoData { InstallDataPathPrefix = Path.GetTempPath() };
                SystemConditionItems = new List<SystemCheckClassificationType>((SystemCheckClassificationType[])Enum.GetValues(typeof(SystemCheckClassificationType)));
                SystemCheckConditions = new SystemCheckConditions
                {
                    BlockCondtions = new List<SystemCondition>(),
                    SupportedConditions = new List<SystemCondition>(),
                    MinimumOnlyConditions = new List<SystemCondition>()
                };
                return;
            }

            if (!string.IsNullOrEmpty(InstallationInfo.InstallDataPathPrefix))
            {
                // A relative folder is taken under the temp folder.
                InstallationInfo.InstallDataPathPrefix = Path.Combine(Path.GetTempPath(), InstallationInfo.InstallDataPathPrefix);
            }
            UpdateLocStrings();
            m_logger.LogInfo("Read " + configPath + " for product " + ProductInfo.ProductName, LogCat.InstallManager);
        }

        /// <summary>
        /// Re-reads the texts the config gives by string key from the current locale's strings.
        /// </summary>
        public void UpdateLocStrings()
        {
            if (ProductInfo == null)
            {
                return;
            }
            ProductInfo.ProductName = LookUp(ProductInfo.ProductNameKey, ProductInfo.ProductName);
            ProductInfo.FinishScreenCommentString = LookUp(ProductInfo.FinishScreenCommentKey, ProductInfo.FinishScreenCommentString);
        }

        /// <summary>
        /// The string of the key, or the current text when there is no key or no string for it.
        /// </summary>
        private string LookUp(string key, string currentText)
        {
            if (string.IsNullOrEmpty(key))
            {
                return currentText;
            }
            string text = m_stringLookup.GetString(key);
            return string.IsNullOrEmpty(text) ? currentText : text;
        }

        /// <summary>
        /// Deserializes the root's child element of the given name, or gives the default when it is absent.
        /// </summary>
        private static T ReadSection<T>(XmlElement root, string name)
        {
            XmlElement section = root[name];
            if (section == null)
            {
                return default(T);
            }
            var serializer = new XmlSerializer(typeof(T), new XmlRootAttribute(name));
            return (T)serializer.Deserialize(new XmlNodeReader(section));
        }
    }
}

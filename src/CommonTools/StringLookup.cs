using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace IXVEVO.CommonTools.CSI
{
    /// <summary>
    /// The localized strings of the current locale, read from the table &lt;locale&gt;.xml
    /// (&lt;Strings&gt;&lt;String Key="..."&gt;text&lt;/String&gt;&lt;/Strings&gt;) in the strings folder.
    /// </summary>
    public class StringLookup : IStringLookup
    {
        private const string DefaultLocale = "en-us";
        private readonly ILogger m_logger;
        private readonly string m_stringsFolder;
        private Dictionary<string, string> m_strings;

        /// <summary>
        /// StringLookup constructor: starts on the en-us table of the strings folder.
        /// </summary>
        public StringLookup(ILogger logger, string stringsFolder)
        {
            m_logger = logger;
            m_stringsFolder = stringsFolder;
            NewLocale = DefaultLocale;
        }

        /// <summary>
        /// Loads the table of the locale (e.g. "fr-fr"), or the en-us table when that locale has none.
        /// </summary>
        public string NewLocale
        {
            set
            {
                string file = Path.Combine(m_stringsFolder, (value ?? DefaultLocale).ToLowerInvariant() + ".xml");
                if (!File.Exists(file))
                {
                    m_logger.LogWarning("No string table " + file + ", using " + DefaultLocale, LogCat.InstallManager);
                    file = Path.Combine(m_stringsFolder, DefaultLocale + ".xml");
                }
                Dictionary<string, string> strings = new Dictionary<string, string>();
                foreach (XElement element in XDocument.Load(file).Root.Elements("String"))
                {
                    strings[(string)element.Attribute("Key")] = element.Value;
                }
                m_strings = strings;
                m_logger.LogInfo("Loaded string table " + file, LogCat.InstallManager);
            }
        }

        /// <summary>
        /// The string of the key in the current locale, or null for an unknown key.
        /// </summary>
        public string GetString(string key)
        {
            string text;
            return key != null && m_strings.TryGetValue(key, out text) ? text : null;
        }
    }
}

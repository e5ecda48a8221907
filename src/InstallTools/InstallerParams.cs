using System;
using System.Collections.Generic;

namespace IXVEVO.InstallTools.CSI
{
    /// <summary>
    /// The options of the installer's command line: /Name (a flag) or /Name=value, names case-insensitive.
    /// </summary>
    public class InstallerParams : IInstallerParams
    {
        private readonly Dictionary<string, string> m_options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// InstallerParams constructor: reads the options from the command line's arguments.
        /// </summary>
        public InstallerParams(string[] args)
        {
            foreach (string arg in args ?? new string[0])
            {
                if (arg.StartsWith("/") && arg.Length > 1)
                {
                    int equals = arg.IndexOf('=');
                    if (equals < 0)
                    {
                        m_options[arg.Substring(1)] = string.Empty;
                    }
                    else
                    {
                        m_options[arg.Substring(1, equals - 1)] = arg.Substring(equals + 1);
                    }
                }
            }
        }

        /// <summary>
        /// True when the option is given, as a flag or with a value.
        /// </summary>
        public bool CheckOption(string name)
        {
            return m_options.ContainsKey(name);
        }

        /// <summary>
        /// The value of the option, or string.Empty when it is absent or given as a flag.
        /// </summary>
        public string GetOption(string name)
        {
            string value;
            return m_options.TryGetValue(name, out value) ? value : string.Empty;
        }
    }
}

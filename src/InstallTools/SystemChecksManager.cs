using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using IXVEVO.CommonTools.CSI;
using IXVEVO.InstallConfig.CSI;

namespace IXVEVO.InstallTools.CSI
{
    /// <summary>
    /// Evaluates the config's system conditions on this system. A condition matches when every attribute
    /// it gives matches: Platform (Environment.OSVersion.Platform, case-insensitive), MinVersion and MaxVersion
    /// (the OS version compared on the fields the bound gives, so MaxVersion "6.1" takes 6.1.7601)
    /// and Is64Bit ("true"/"false"). An empty attribute matches anything.
    /// </summary>
    public class SystemChecksManager : ISystemChecksManager
    {
        private readonly ILogger m_logger;

        /// <summary>
        /// SystemChecksManager constructor.
        /// </summary>
        public SystemChecksManager(ILogger logger)
        {
            m_logger = logger;
        }

        /// <summary>
        /// The conditions that block the install.
        /// </summary>
        public List<SystemCondition> BlockCondtions { private get; set; }

        /// <summary>
        /// The conditions under which the install is supported.
        /// </summary>
        public List<SystemCondition> SupportedConditions { private get; set; }

        /// <summary>
        /// The conditions under which only a minimum install is allowed.
        /// </summary>
        public List<SystemCondition> MinimumOnlyCondtions { private get; set; }

        /// <summary>
        /// True on a Windows Server 2008 / 2008 R2 (NT 6.0 / 6.1) without the Desktop Experience,
        /// i.e. without its WIA service (wiaservc.dll) that scanning needs.
        /// </summary>
        public bool IsWin2k8ServerWithoutDesktopExperience
        {
            get
            {
                Version version = Environment.OSVersion.Version;
                if (Environment.OSVersion.Platform != PlatformID.Win32NT || version.Major != 6 || version.Minor > 1)
                {
                    return false;
                }
                string product = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ProductName", null) as string;
                return (product ?? string.Empty).Contains("Server") && !File.Exists(Path.Combine(Environment.SystemDirectory, "wiaservc.dll"));
            }
        }

        /// <summary>
        /// True when a block condition matches this system.
        /// </summary>
        public bool IsCurrentSystemBlocked()
        {
            return AnyMatches(BlockCondtions, "block");
        }

        /// <summary>
        /// True when a supported condition matches this system.
        /// </summary>
        public bool IsCurrentSystemSupported()
        {
            return AnyMatches(SupportedConditions, "supported");
        }

        /// <summary>
        /// True when a minimum-only condition matches this system.
        /// </summary>
        public bool IsCurrentSystemMinimumOnly()
        {
            return AnyMatches(MinimumOnlyCondtions, "minimum-only");
        }

        /// <summary>
        /// True when one of the conditions (none when null) matches this system.
        /// </summary>
        private bool AnyMatches(List<SystemCondition> conditions, string kind)
        {
            bool matches = conditions != null && conditions.Any(Matches);
            m_logger.LogInfo("System " + Environment.OSVersion + (matches ? " matches" : " matches no") + " " + kind + " condition", LogCat.InstallManager);
            return matches;
        }

        /// <summary>
        /// True when every attribute the condition gives matches this system.
        /// </summary>
        private static bool Matches(SystemCondition condition)
        {
            Version version = Environment.OSVersion.Version;
            return (string.IsNullOrEmpty(condition.Platform) || string.Equals(condition.Platform, Environment.OSVersion.Platform.ToString(), StringComparison.OrdinalIgnoreCase))
                && (string.IsNullOrEmpty(condition.MinVersion) || Compare(version, condition.MinVersion) >= 0)
                && (string.IsNullOrEmpty(condition.MaxVersion) || Compare(version, condition.MaxVersion) <= 0)
                && (string.IsNullOrEmpty(condition.Is64Bit) || bool.Parse(condition.Is64Bit) == Environment.Is64BitOperatingSystem);
        }

        /// <summary>
        /// Compares the version with a bound such as "6.1" on the fields the bound gives.
        /// </summary>
        private static int Compare(Version version, string bound)
        {
            int[] fields = { version.Major, version.Minor, version.Build, version.Revision };
            string[] boundFields = bound.Split('.');
            for (int i = 0; i < boundFields.Length && i < fields.Length; i++)
            {
                int difference = fields[i].CompareTo(int.Parse(boundFields[i]));
                if (difference != 0)
                {
                    return difference;
                }
            }
            return 0;
        }
    }
}

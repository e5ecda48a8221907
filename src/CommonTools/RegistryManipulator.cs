using System;
using Microsoft.Win32;

namespace IXVEVO.CommonTools.CSI
{
    /// <summary>
    /// Writes the installer's settings to the registry.
    /// </summary>
    public class RegistryManipulator : IRegistryManipulator
    {
        private const string OXPdSettingsKey = @"Software\IXVEVO\OXPd Settings\";
        private readonly ILogger m_logger;

        /// <summary>
        /// RegistryManipulator constructor.
        /// </summary>
        public RegistryManipulator(ILogger logger)
        {
            m_logger = logger;
        }

        /// <summary>
        /// Writes SNPAlertsEnabled=0 (DWORD) under HKLM\Software\IXVEVO\OXPd Settings\&lt;printer&gt;.
        /// Returns whether it was written.
        /// </summary>
        public bool SetSNPAlertsSettingToDisabled(string printerFriendlyName)
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(OXPdSettingsKey + printerFriendlyName))
                {
                    key.SetValue("SNPAlertsEnabled", 0, RegistryValueKind.DWord);
                }
                m_logger.LogInfo("SNPAlertsEnabled=0 written for " + printerFriendlyName, LogCat.InstallManager);
                return true;
            }
            catch (Exception ex)
            {
                m_logger.LogError(ex, LogCat.InstallManager);
                return false;
            }
        }
    }
}

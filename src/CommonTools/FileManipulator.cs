using System;
using Microsoft.Win32;

namespace IXVEVO.CommonTools.CSI
{
    /// <summary>
    /// File operations of the installer.
    /// </summary>
    public class FileManipulator : IFileManipulator
    {
        private const string RunOnceExKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnceEx\IXVEVORmDir";
        private readonly ILogger m_logger;

        /// <summary>
        /// FileManipulator constructor.
        /// </summary>
        public FileManipulator(ILogger logger)
        {
            m_logger = logger;
        }

        /// <summary>
        /// Registers the removal of the folder at next boot: under HKLM\...\RunOnceEx\IXVEVORmDir a value
        /// named after the folder holding `cmd.exe /c rmdir /s /q "folder"`. Returns whether it was written.
        /// </summary>
        public bool RunOnceExRmDirOnReboot(string folder)
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(RunOnceExKey))
                {
                    key.SetValue(folder, "cmd.exe /c rmdir /s /q \"" + folder + "\"");
                }
                m_logger.LogInfo("Removal of " + folder + " registered for next boot", LogCat.InstallManager);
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

using System;
using System.IO;
using IXVEVO.CommonTools.CSI;

namespace IXVEVO.InstallManager.CSI
{
    /// <summary>
    /// A shortcut (.lnk) file of the installer, such as the recovery shortcut in the Startup folder.
    /// </summary>
    public class Shortcut
    {
        private readonly ILogger m_logger;
        private readonly IFileManipulator m_fileManipulator;

        /// <summary>
        /// Shortcut constructor.
        /// </summary>
        public Shortcut(ILogger logger, IFileManipulator fileManipulator)
        {
            m_logger = logger;
            m_fileManipulator = fileManipulator;
        }

        /// <summary>
        /// Deletes the named shortcut in the folder if it is there.
        /// </summary>
        public void DeleteShortcut(string folder, string shortcutName, int retries)
        {
            string path = Path.Combine(folder ?? string.Empty, shortcutName);
            if (File.Exists(path))
            {
                File.Delete(path);
                m_logger.LogInfo("Deleted shortcut " + path, LogCat.InstallManager);
            }
            else
            {
                m_logger.LogInfo("Shortcut " + path + " not found", LogCat.InstallManager);
            }
        }
    }
}

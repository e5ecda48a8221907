using System;
using System.IO;
using System.Threading;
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
        /// Deletes the named shortcut in the folder if it is there, trying again up to retries times (a second apart)
        /// while the file is in use.
        /// </summary>
        public void DeleteShortcut(string folder, string shortcutName, int retries)
        {
            // A null folder makes the path relative to the current directory. A null shortcutName
            // makes Path.Combine throw.
            string path = Path.Combine(folder ?? string.Empty, shortcutName);
            if (File.Exists(path))
            {
                // Makes up to retries + 1 attempts. The filter lets the IOException of the last
                // attempt escape, and other exceptions are never retried. With retries 2 there are
                // three tries and two one-second waits.
                for (int attempt = 0; ; attempt++)
                {
                    try
                    {
                        File.Delete(path);
                        break;
                    }
                    catch (IOException) when (attempt < retries)
                    {
                        Thread.Sleep(1000);
                    }
                }
                m_logger.LogInfo("Deleted shortcut " + path, LogCat.InstallManager);
            }
            else
            {
                m_logger.LogInfo("Shortcut " + path + " not found", LogCat.InstallManager);
            }
        }
    }
}

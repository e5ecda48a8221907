using System;
using System.IO;
using IXVEVO.CommonTools.CSI;

namespace IXVEVO.InstallTools.CSI
{
    /// <summary>
    /// The free space of the drive the product installs to, and how much of it the install used
    /// since the reference was taken.
    /// </summary>
    public class DiskSpace : IDiskSpace
    {
        private readonly ILogger m_logger;
        private string m_referenceDrive;
        private double m_referenceFreeMB;

        /// <summary>
        /// DiskSpace constructor.
        /// </summary>
        public DiskSpace(ILogger logger)
        {
            m_logger = logger;
        }

        /// <summary>
        /// Remembers the free space of the drive (e.g. "C:"; null or empty: the drive of the current directory).
        /// </summary>
        public void SetFreeSpaceReference(string drive)
        {
            m_referenceDrive = string.IsNullOrEmpty(drive) ? Path.GetPathRoot(Environment.CurrentDirectory) : drive;
            m_referenceFreeMB = FreeMB(m_referenceDrive);
            m_logger.LogInfo("Free space reference of " + m_referenceDrive + ": " + m_referenceFreeMB + " MB", LogCat.InstallManager);
        }

        /// <summary>
        /// The free MB of the drive now (null or empty: the reference drive, else the drive of the current directory).
        /// Logs the MB used since the reference when it is the reference drive.
        /// </summary>
        public double GetFreeSpaceMB(string drive)
        {
            if (string.IsNullOrEmpty(drive))
            {
                drive = m_referenceDrive ?? Path.GetPathRoot(Environment.CurrentDirectory);
            }
            double freeMB = FreeMB(drive);
            if (drive == m_referenceDrive)
            {
                m_logger.LogInfo("MB used on " + drive + " since the reference: " + (m_referenceFreeMB - freeMB), LogCat.InstallManager);
            }
            return freeMB;
        }

        /// <summary>
        /// The free MB of the drive, from DriveInfo.
        /// </summary>
        private static double FreeMB(string drive)
        {
            return new DriveInfo(drive).AvailableFreeSpace / (1024.0 * 1024.0);
        }
    }
}

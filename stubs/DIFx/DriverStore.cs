// Stand-in for the Windows DIFx API (difxapi.dll: DriverPackagePreinstall, DriverPackageGetPath,
// DriverPackageUninstall) and the Windows driver store it works on. The store is a folder: the one named by
// the IXVEVO_DRIVER_STORE environment variable, else "IXVEVO_DriverStore" in the temp folder. A package is
// kept in a subfolder named after its .inf file.
using System;
using System.IO;

namespace IXVEVO.InstallManager.CSI
{
    /// <summary>
    /// The DIFx driver package functions over a driver store folder.
    /// </summary>
    public static class DriverStore
    {
        /// <summary>
        /// Win32 ERROR_FILE_NOT_FOUND.
        /// </summary>
        public const int ErrorFileNotFound = 2;

        /// <summary>
        /// DIFx ERROR_DRIVER_PACKAGE_NOT_IN_STORE (0xE0000302).
        /// </summary>
        public const int ErrorDriverPackageNotInStore = unchecked((int)0xE0000302);

        /// <summary>
        /// Copies the package of the .inf (the .inf and the files in its folder) into the store.
        /// Returns 0, or ERROR_FILE_NOT_FOUND when the .inf does not exist.
        /// </summary>
        public static int DriverPackagePreinstall(string infPath)
        {
            if (string.IsNullOrEmpty(infPath) || !File.Exists(infPath))
            {
                return ErrorFileNotFound;
            }
            string packageFolder = PackageFolder(infPath);
            Directory.CreateDirectory(packageFolder);
            foreach (string file in Directory.GetFiles(Path.GetDirectoryName(Path.GetFullPath(infPath))))
            {
                File.Copy(file, Path.Combine(packageFolder, Path.GetFileName(file)), true);
            }
            return 0;
        }

        /// <summary>
        /// The full path of the stored copy of the .inf, or "" when the package is not in the store.
        /// </summary>
        public static string DriverPackageGetPath(string infPath)
        {
            string storedInf = Path.Combine(PackageFolder(infPath), Path.GetFileName(infPath ?? string.Empty));
            return File.Exists(storedInf) ? storedInf : string.Empty;
        }

        /// <summary>
        /// Removes the package of the .inf from the store. Returns 0, or ERROR_DRIVER_PACKAGE_NOT_IN_STORE.
        /// </summary>
        public static int DriverPackageUninstall(string infPath)
        {
            if (DriverPackageGetPath(infPath).Length == 0)
            {
                return ErrorDriverPackageNotInStore;
            }
            Directory.Delete(PackageFolder(infPath), true);
            return 0;
        }

        /// <summary>
        /// The store's folder for the package of the .inf.
        /// </summary>
        private static string PackageFolder(string infPath)
        {
            string store = Environment.GetEnvironmentVariable("IXVEVO_DRIVER_STORE");
            if (string.IsNullOrEmpty(store))
            {
                store = Path.Combine(Path.GetTempPath(), "IXVEVO_DriverStore");
            }
            return Path.Combine(store, Path.GetFileName(infPath ?? string.Empty));
        }
    }
}

/*
 * Tests the shared install tools one at a time with xUnit: command-line options, localized string
 * lookup, user error ordering, the dependency container, system-condition matching, install data
 * written and read back, and folder removal on reboot. Each test instance gets its own temporary
 * folder path, and the logger is built over that path. Dispose deletes the folder with its
 * contents, so tests share no files. Most tests build the real object and check its outputs. The
 * registry test writes under HKLM and removes the value it created.
 */
using System;
using System.Collections.Generic;
using System.IO;
using IXVEVO.CommonTools.CSI;
using IXVEVO.InstallConfig.CSI;
using IXVEVO.InstallTools.CSI;
using Microsoft.Win32;
using Xunit;

namespace IXVEVO.InstallManager.CSI.Tests
{
    /// <summary>
    /// The rules of the common tools and install tools.
    /// </summary>
    public class CommonToolsTests : IDisposable
    {
        /// <summary>
        /// The GUID in "N" form (32 hex digits, no dashes) gives each instance its own folder, and
        /// xUnit builds a new instance for every test, so repeated or parallel runs don't collide.
        /// </summary>
        private readonly string m_folder = Path.Combine(Path.GetTempPath(), "CommonToolsTests_" + Guid.NewGuid().ToString("N"));
        private readonly Logger m_logger;

        public CommonToolsTests()
        {
            // The logger writes under the test's own folder, and several tests below pass it into
            // the objects they build.
            m_logger = new Logger(m_folder);
        }

        public void Dispose()
        {
            // The true argument also removes files and subfolders, such as those under the install
            // data prefix that InstallDataWrittenIsReadBack points into this folder.
            Directory.Delete(m_folder, true);
        }

        /// <summary>
        /// A sample class for the DI container: one constructor argument of a registered type.
        /// </summary>
        public class ResolvedSample
        {
            /// <summary>
            /// The container must supply this ILogger argument; the test compares the instance
            /// received here with the one it registered.
            /// </summary>
            public ResolvedSample(ILogger logger)
            {
                Logger = logger;
            }

            public ILogger Logger { get; private set; }
        }

        /// <summary>
        /// A config with only what InstallData reads.
        /// </summary>
        private class TestConfig : IInstallerConfig
        {
            public InstallationInfoData InstallationInfo { get; set; }
            public ProductInformationData ProductInfo { get; set; }
            /// <summary>
            /// Only InstallationInfo and ProductInfo are set by the test; the other members keep
            /// their defaults (null, false).
            /// </summary>
            public List<PDUEngineItem> PDUEngineItems { get; set; }
            public List<NavigationPageItem> NavPageItems { get; set; }
            public List<SystemCheckClassificationType> SystemConditionItems { get; set; }
            public SystemCheckConditions SystemCheckConditions { get; set; }
            public List<ConnectionItem> ConnectionItems { get; set; }
            public string ValidationErrorMessage { get; set; }
            public bool IsScanInstance { get; set; }
            public void UpdateLocStrings() { }
        }

        [Fact]
        public void OptionsAreFlagsOrValuesAndAbsentIsEmpty()
        {
            // Gives a bare flag and a name=value pair, then looks both up with different casing,
            // so the test expects matching to ignore case and the leading slash.
            InstallerParams installerParams = new InstallerParams(new[] { "/Uninstall", "/connections=w" });
            Assert.True(installerParams.CheckOption("uninstall"));
            // A flag with no value reads as an empty string, the same as the absent HWFirst below,
            // so GetOption alone can't tell present from absent; CheckOption can.
            Assert.Equal(string.Empty, installerParams.GetOption("Uninstall"));
            Assert.Equal("w", installerParams.GetOption("Connections"));
            Assert.False(installerParams.CheckOption("ForcedUninstall"));
            Assert.Equal(string.Empty, installerParams.GetOption("HWFirst"));
        }

        [Fact]
        public void UnknownKeyIsNullAndMissingLocaleFallsBackToEnUs()
        {
            // Loads the string tables from the Strings folder beside the test binaries; the
            // English text is kept as the baseline for the fallback check.
            StringLookup lookup = new StringLookup(m_logger, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Strings"));
            string english = lookup.GetString("strRebootAndRestart");
            // An unknown key gives null, not an empty string or the key itself.
            Assert.Null(lookup.GetString("strNoSuchKey"));
            lookup.NewLocale = "FR-FR";
            // The FR-FR table must exist, since its text has to differ from English.
            Assert.NotEqual(english, lookup.GetString("strRebootAndRestart"));
            lookup.NewLocale = "xx-yy";
            // A locale with no table falls back to en-US, so the text equals the English baseline.
            Assert.Equal(english, lookup.GetString("strRebootAndRestart"));
        }

        [Fact]
        public void ErrorsKeepTheirOrderAndTheTitleIsTheFirstOnes()
        {
            StringLookup lookup = new StringLookup(m_logger, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Strings"));
            UserErrors userErrors = new UserErrors(lookup);
            // The first detail is plain text and the second is a string key; the expected list
            // shows the key replaced by its text and the plain text kept as is.
            userErrors.SetError(UserError.InvalidInstaller, "Config is bad");
            userErrors.SetError(UserError.RestartOrReboot, "strRebootAndRestart");
            // Each entry is the error type's prefix string, a space, then the detail, in the order
            // SetError was called: InvalidInstaller first, RestartOrReboot second.
            Assert.Equal(new List<string>
                {
                    lookup.GetString("strUserError_InvalidInstaller") + " Config is bad",
                    lookup.GetString("strUserError_RestartOrReboot") + " " + lookup.GetString("strRebootAndRestart")
                }, userErrors.GetErrorStrings());
            // The title comes from the first error set, not the last.
            Assert.Equal(lookup.GetString("strUserErrorTitle_InvalidInstaller"), userErrors.GetErrorTitle());
            userErrors.ClearErrors();
            // After ClearErrors the title is an empty string, not null.
            Assert.Equal(string.Empty, userErrors.GetErrorTitle());
        }

        [Fact]
        public void ContainerFillsConstructorFromRegisteredAndThrowsOnUnknownName()
        {
            DIContainer container = new DIContainer(m_logger);
            container.Register<ILogger>(m_logger);
            // Resolve takes a full type name, builds ResolvedSample and fills its constructor from
            // the registration, so the very same logger object comes back.
            Assert.Same(m_logger, container.Resolve<ResolvedSample>(typeof(ResolvedSample).FullName).Logger);
            // A name that resolves to no class must throw; any exception type is accepted.
            Assert.ThrowsAny<Exception>(() => container.Resolve<ResolvedSample>("IXVEVO.NoSuchClass"));
        }

        [Fact]
        public void ConditionsMatchThisSystemOnlyWhenEveryAttributeDoes()
        {
            // Every condition is built from the running system, so the outcome is known: the block
            // condition matches platform and a maximum equal to the current major.minor, the
            // supported one needs a major one higher, and the minimum-only one asks for the other
            // bitness.
            Version version = Environment.OSVersion.Version;
            string platform = Environment.OSVersion.Platform.ToString().ToLowerInvariant();
            SystemChecksManager manager = new SystemChecksManager(m_logger);
            // Before any conditions are assigned, the system counts as not blocked.
            Assert.False(manager.IsCurrentSystemBlocked());
            manager.BlockCondtions = new List<SystemCondition> { new SystemCondition { Platform = platform, MaxVersion = version.Major + "." + version.Minor } };
            // For example, on version 10.0 the block condition has MaxVersion "10.0" and matches,
            // while this one has MinVersion "11" and cannot.
            manager.SupportedConditions = new List<SystemCondition> { new SystemCondition { MinVersion = (version.Major + 1).ToString() } };
            manager.MinimumOnlyCondtions = new List<SystemCondition> { new SystemCondition { Is64Bit = (!Environment.Is64BitOperatingSystem).ToString() } };
            Assert.True(manager.IsCurrentSystemBlocked());
            Assert.False(manager.IsCurrentSystemSupported());
            Assert.False(manager.IsCurrentSystemMinimumOnly());
            // The test expects this flag to be false whatever conditions were set.
            Assert.False(manager.IsWin2k8ServerWithoutDesktopExperience);
        }

        [Fact]
        public void InstallDataWrittenIsReadBack()
        {
            // InstallData is given only a data path prefix inside the temporary folder and an
            // instance ID.
            TestConfig config = new TestConfig
            {
                InstallationInfo = new InstallationInfoData { InstallDataPathPrefix = Path.Combine(m_folder, "data") },
                ProductInfo = new ProductInformationData { InstanceID = "ABC" }
            };
            InstallData written = new InstallData(m_logger, config);
            Assert.False(written.Exists());
            written.ProductName = "Product";
            written.WebServicesOptInSelection = OptInModelType.OptOut;
            written.PonyExpressAvailable = true;
            // CreateData records a USB connection on port USB001 with the friendly name, passing
            // null for the second argument.
            written.CreateData(DeviceConnectionType.USB, null, "USB001", "My Printer");

            // A second instance over the same config finds the file the first wrote, so where the
            // data lives follows from the config, not from object state.
            InstallData read = new InstallData(m_logger, config);
            Assert.True(read.Exists());
            // Values are loaded only by SetupReadData, given the file name the instance reports.
            read.SetupReadData(read.InstallDataFileName);
            Assert.Equal("Product", read.ProductName);
            Assert.Equal(OptInModelType.OptOut, read.WebServicesOptInSelection);
            Assert.True(read.PonyExpressAvailable);
            // PonyExpressSelection was never set, so it reads back as false.
            Assert.False(read.PonyExpressSelection);
            Assert.Equal("My Printer", read.GetLastInstallPrinterFriendlyName());
            // Deleting through the reader makes the writer's Exists false too, as both point at
            // the same file.
            read.Delete();
            Assert.False(written.Exists());
        }

        [Fact]
        public void FolderRemovalIsWrittenUnderRunOnceEx()
        {
            string folder = Path.Combine(m_folder, "hp_si_abc");
            // The folder path becomes the value name under the RunOnceEx subkey, and the value is
            // a cmd rmdir /s /q command with the path in quotes. The test needs write access to
            // HKLM, and it deletes the value so nothing runs at the next reboot.
            Assert.True(new FileManipulator(m_logger).RunOnceExRmDirOnReboot(folder));
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnceEx\IXVEVORmDir", true))
            {
                Assert.Equal("cmd.exe /c rmdir /s /q \"" + folder + "\"", key.GetValue(folder));
                key.DeleteValue(folder);
            }
        }
    }
}

/*
 * Tests configuration loading and feature installation end to end. Some tests use the
 * InstallerConfig.xml copied beside the test binaries; others use a config written into a per-test
 * temporary folder. The config tests check the validation message and the values read. The PDU
 * tests build a PDUManager through NewPDUManager, with a DIContainer holding the logger, config,
 * params, strings and user errors, then call Initialize, Install and FinishInstall in that order.
 * The constructor creates the temporary folder, and Dispose deletes it with its contents.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IXVEVO.CommonTools.CSI;
using IXVEVO.InstallConfig.CSI;
using IXVEVO.InstallTools.CSI;
using IXVEVO.PDUObjects.CSI;
using Microsoft.Win32;
using Xunit;

namespace IXVEVO.InstallManager.CSI.Tests
{
    /// <summary>
    /// The InstallerConfig reader and PDUManager driven through the stand-in PDU engine that InstallerConfig.xml names.
    /// </summary>
    public class ConfigAndPDUTests : IDisposable
    {
        private readonly string m_folder = Path.Combine(Path.GetTempPath(), "ConfigAndPDUTests_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The shipped config is read from the test output folder, so it has to be copied there
        /// along with the tests.
        /// </summary>
        private readonly string m_shippedConfig = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "InstallerConfig.xml");

        public ConfigAndPDUTests()
        {
            // Created up front because broken configs, rewritten configs and the launch-item file
            // are written straight into it.
            Directory.CreateDirectory(m_folder);
        }

        public void Dispose()
        {
            Directory.Delete(m_folder, true);
        }

        /// <summary>
        /// Gives only the product name's string, so the comment keeps the file's text.
        /// </summary>
        private class ProductNameLookup : IStringLookup
        {
            public string NewLocale { set { } }
            /// <summary>
            /// Any other key gives null; the test expects the finish-screen comment then to stay as
            /// written in the XML.
            /// </summary>
            public string GetString(string key) { return key == "strProductName" ? "Localized product" : null; }
        }

        [Fact]
        public void ShippedConfigIsValidAndLocalizedByKey()
        {
            var config = new InstallerConfig(new Logger(m_folder), new ProductNameLookup(), m_shippedConfig);

            // A valid config leaves the message as an empty string rather than null.
            Assert.Equal(string.Empty, config.ValidationErrorMessage);
            // The product name comes from the string lookup, not from the XML value.
            Assert.Equal("Localized product", config.ProductInfo.ProductName);
            Assert.Equal("Your printer is ready to use.", config.ProductInfo.FinishScreenCommentString);
            // The data prefix must come out as an absolute path.
            Assert.True(Path.IsPathRooted(config.InstallationInfo.InstallDataPathPrefix));
        }

        /// <summary>
        /// Four broken inputs, each with a fragment its message must contain: no file (null content
        /// means nothing is written), truncated XML, an enum value WebServicesOptInType cannot
        /// parse, and a config with no InstallationInfo section.
        /// </summary>
        [Theory]
        [InlineData(null, "not found")]
        [InlineData("<InstallerConfig><ProductInfo>", "could not be read")]
        [InlineData("<InstallerConfig><ProductInfo><WebServicesOptInType>Maybe</WebServicesOptInType></ProductInfo></InstallerConfig>", "could not be read")]
        [InlineData("<InstallerConfig><ProductInfo><ProductName>P</ProductName></ProductInfo></InstallerConfig>", "InstallationInfo")]
        public void BrokenConfigGivesValidationErrorAndStillSystemChecks(string content, string expectedError)
        {
            string path = Path.Combine(m_folder, "InstallerConfig.xml");
            if (content != null)
            {
                File.WriteAllText(path, content);
            }

            // The test expects no exception here; problems show only through
            // ValidationErrorMessage.
            var config = new InstallerConfig(new Logger(m_folder), new ProductNameLookup(), path);

            Assert.Contains(expectedError, config.ValidationErrorMessage);
            // Even a broken config must still supply system-check items and conditions, so the
            // system checks can still run.
            Assert.NotEmpty(config.SystemConditionItems);
            Assert.NotNull(config.SystemCheckConditions);
        }

        [Fact]
        public void LaunchItemIsReachableOnlyWhenItsFileExists()
        {
            string existing = Path.Combine(m_folder, "help.htm");
            File.WriteAllText(existing, "help");

            // IsReachable follows file presence: true for the file written above, false for a path
            // never created.
            Assert.True(new LaunchActionItem { Target = existing }.IsReachable);
            Assert.False(new LaunchActionItem { Target = Path.Combine(m_folder, "missing.htm") }.IsReachable);
        }

        /// <summary>
        /// A PDUManager built as the program builds it, over the shipped config (or the given one) and the stand-in engine.
        /// </summary>
        private PDUManager NewPDUManager(string dataFile, out IUserErrors userErrors, string configFile = null)
        {
            var logger = new Logger(m_folder);
            var stringLookup = new StringLookup(logger, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Strings"));
            var config = new InstallerConfig(logger, stringLookup, configFile ?? m_shippedConfig);
            userErrors = new UserErrors(stringLookup);
            // Each call builds a new logger, string lookup, config and user errors. The install
            // folder goes under the temporary folder, and /PDUEngineData is added only when a data
            // file is named.
            var args = new List<string> { "/InstallFolder=" + Path.Combine(m_folder, "installed") };
            if (dataFile != null)
            {
                args.Add("/PDUEngineData=" + dataFile);
            }
            // The container holds the same instances that PDUManager receives directly, so engines
            // resolved through PDUEngineProvider share them with the manager.
            var container = new DIContainer(logger);
            container.Register<ILogger>(logger);
            container.Register<IInstallerConfig>(config);
            container.Register<IInstallerParams>(new InstallerParams(args.ToArray()));
            container.Register<IStringLookup>(stringLookup);
            container.Register<IUserErrors>(userErrors);
            // RegistryManipulator writes the real registry, which DisableSNPWritesTheGivenPrinter
            // reads back.
            return new PDUManager(logger, config, userErrors, new PDUEngineProvider(logger, container, config), stringLookup, new RegistryManipulator(logger));
        }

        /// <summary>
        /// ScanSoftware selected installs the print driver, the scan driver, then the scan
        /// software; not selected gives only the print driver; selected with a minimum install also
        /// gives only the print driver.
        /// </summary>
        [Theory]
        [InlineData(true, false, "PrintDriver,ScanDriver,ScanSoftware")]
        [InlineData(false, false, "PrintDriver")]
        [InlineData(true, true, "PrintDriver")]
        public void InstallsCriticalFirstThenSelectedWithDependencies(bool selectScanSoftware, bool minimum, string expectedInstalled)
        {
            IUserErrors userErrors;
            var manager = NewPDUManager(null, out userErrors);
            Assert.Equal(ReturnStatusType.Success, manager.Initialize());
            // Both lists come from the shipped config in its order: three install features and one
            // post-install feature.
            Assert.Equal(new[] { "ScanSoftware", "Toolbar", "PrintDriver" }, manager.InstallFeaturesAvailable.Select(f => f.Name));
            Assert.Equal(new[] { "ProductSurvey" }, manager.PostInstallFeaturesAvailable.Select(f => f.Name));

            // Dropping ScanSoftware drops its hidden dependency ScanDriver; selecting it again must bring ScanDriver back.
            manager.InstallFeaturesSelected = manager.InstallFeaturesAvailable.Where(f => f.Name != "ScanSoftware").ToList();
            manager.IsMinimumInstall = minimum;
            // When ScanSoftware is reselected (and the install is not minimum), the expected
            // InstalledPDUs show ScanDriver added back in, with PrintDriver installed first.
            manager.InstallFeaturesSelected = manager.InstallFeaturesAvailable
                .Where(f => f.Name == "PrintDriver" || (selectScanSoftware && f.Name == "ScanSoftware")).ToList();
            // Install is given a plain USB port name rather than a network address.
            manager.PrinterPort = new Installer_NetworkPrinterPort { PortName = "USB001" };

            Assert.Equal(ReturnStatusType.Success, manager.Install());
            // InstalledPDUs lists names in install order and is compared against the comma-split
            // expectation.
            Assert.Equal(expectedInstalled.Split(','), manager.InstalledPDUs);
            // Progress ends at 99, not 100, once Install returns.
            Assert.Equal(99, manager.InstallPercentComplete);

            // The survey depends on ScanSoftware: it stays offered only when ScanSoftware was installed.
            manager.FinishInstall();
            Assert.Equal(expectedInstalled.Contains("ScanSoftware"), manager.PostInstallFeaturesAvailable.Any(f => f.Name == "ProductSurvey"));
        }

        [Fact]
        public void EngineWithoutItsDataFileFailsInitialize()
        {
            IUserErrors userErrors;
            // The data file is named but never created, so Initialize must fail and record a user
            // error.
            var manager = NewPDUManager(Path.Combine(m_folder, "missing.xml"), out userErrors);

            Assert.Equal(ReturnStatusType.Failure, manager.Initialize());
            Assert.True(userErrors.IsUserErrorPresent);
        }

        /// <summary>
        /// A PDU engine plug-in that finds nothing to install on this system.
        /// </summary>
        public class UnusedPDUEngine : StubPDUEngine
        {
            /// <summary>
            /// Takes the same three arguments as the base class, which the container fills from its
            /// registrations.
            /// </summary>
            public UnusedPDUEngine(ILogger logger, IInstallerParams installerParams, IStringLookup stringLookup)
                : base(logger, installerParams, stringLookup)
            {
            }

            public override ReturnStatusType ActivatePDUsForThisEngine()
            {
                // Warning reports that the engine found nothing; the test expects the manager to
                // drop the engine rather than fail.
                return ReturnStatusType.Warning;
            }
        }

        [Fact]
        public void UnusedLastEngineIsDroppedAndInitializeSucceeds()
        {
            string configFile = Path.Combine(m_folder, "InstallerConfig.xml");
            // Adds an item for UnusedPDUEngine as the last child of PDUEngineItems by replacing
            // the closing tag, so the rest of the shipped config stays unchanged.
            File.WriteAllText(configFile, File.ReadAllText(m_shippedConfig).Replace("</PDUEngineItems>",
                "<PDUEngineItem Name=\"Unused\" ClassName=\"" + typeof(UnusedPDUEngine).FullName + "\" PDUTypeID=\"Printer\" DateCode=\"20261210\" /></PDUEngineItems>"));
            IUserErrors userErrors;
            var manager = NewPDUManager(null, out userErrors, configFile);

            // Initialize still succeeds, marks the manager initialized and records no user error.
            Assert.Equal(ReturnStatusType.Success, manager.Initialize());
            Assert.True(manager.IsInitialized);
            Assert.False(userErrors.IsUserErrorPresent);
        }

        [Fact]
        public void DisableSNPWritesTheGivenPrinter()
        {
            IUserErrors userErrors;
            var manager = NewPDUManager(null, out userErrors);
            // A fresh GUID makes the printer's key unique, so no value left by an earlier run can
            // satisfy the check.
            string printer = "Printer " + Guid.NewGuid().ToString("N");

            Assert.True(manager.DisableSNP(printer));
            // DisableSNP writes SNPAlertsEnabled as 0 under the printer's own subkey of OXPd
            // Settings in HKLM, and the test reads it back as an int.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\IXVEVO\OXPd Settings\" + printer))
            {
                Assert.Equal(0, key.GetValue("SNPAlertsEnabled"));
            }
        }
    }
}

/*
 * Runs one InstallManager through the install phases in order and lets each test assert on the
 * phase it names. InstallFlow holds each phase as a Lazy whose factory first forces the phase
 * before it. A test that reads Installed.Value therefore runs initialize, system checks and
 * prepare first, whichever order xUnit picks, and no phase runs twice. Asynchronous phases go
 * through InstallSetup.WaitFor, which starts the phase and returns the data of its completion
 * event. Tests that need a different setup build an InstallSetup of their own inside a using
 * block.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using IXVEVO.CommonTools.CSI;
using Microsoft.Win32;
using Xunit;

namespace IXVEVO.InstallManager.CSI.Tests
{
    /// <summary>
    /// One InstallManager taken through the install flow in order, each phase once: initialize, system checks,
    /// feature selection, prepare to install, install, post install, cleanup. A hardware-first USB install on USB001.
    /// </summary>
    public class InstallFlow : IDisposable
    {
        /// <summary>
        /// The port USB001 from these options shows up later in the installed printer's name.
        /// </summary>
        public readonly InstallSetup Setup = new InstallSetup(null, "/HWFirst=TRUE", "/HWFirstPort=USB001", "/NetworkLogger=DebugLogging");
        /// <summary>
        /// Each Lazy holds one phase's status; the factories are set up in the constructor and
        /// chained with After.
        /// </summary>
        public readonly Lazy<ReturnStatusType> Initialized;
        public readonly Lazy<ReturnStatusType> SystemChecked;
        public readonly Lazy<ReturnStatusType> Prepared;
        public readonly Lazy<ReturnStatusType> Installed;
        public readonly Lazy<ReturnStatusType> PostInstalled;
        public readonly Lazy<ReturnStatusType> CleanedUp;

        public InstallFlow()
        {
            InstallManager im = Setup.Manager;
            Initialized = new Lazy<ReturnStatusType>(() => im.Initialize());
            SystemChecked = After(Initialized, () => InstallSetup.WaitFor<CompletionEventData>(h => im.SystemChecksComplete += h, () => im.RunSystemChecks(true)).Status);
            Prepared = After(SystemChecked, () => InstallSetup.WaitFor<CompletionEventData>(h => im.PrepareToInstallComplete += h, () => im.PrepareToInstall(true)).Status);
            Installed = After(Prepared, () =>
            {
                // The customer drops the toolbar; ScanSoftware brings its hidden dependency ScanDriver.
                im.InstallFeaturesSelected = im.InstallFeaturesAvailable.Where(f => f.Name != "Toolbar").ToList();
                return InstallSetup.WaitFor<CompletionEventData>(h => im.InstallComplete += h, () => im.Install(true, null)).Status;
            });
            PostInstalled = After(Installed, () =>
            {
                // Every available post-install feature is selected.
                im.PostInstallFeaturesSelected = im.PostInstallFeaturesAvailable;
                return InstallSetup.WaitFor<CompletionEventData>(h => im.PostInstallComplete += h, () => im.PostInstall(true)).Status;
            });
            CleanedUp = After(PostInstalled, () => InstallSetup.WaitFor<CompletionEventData>(h => im.CleanupComplete += h, () => im.Cleanup(true)).Status);
        }

        /// <summary>
        /// The earlier phase's status is read and thrown away, so a failed phase does not stop the
        /// next one. Its failure shows only in the test that asserts on that phase.
        /// </summary>
        private static Lazy<ReturnStatusType> After(Lazy<ReturnStatusType> before, Func<ReturnStatusType> phase)
        {
            return new Lazy<ReturnStatusType>(() =>
            {
                ReturnStatusType unused = before.Value;
                return phase();
            });
        }

        /// <summary>
        /// Waits (at most two minutes) for the cleanup's marshaller shutdown, whose threads run on after CleanupComplete
        /// and would keep the test process alive, then removes the folder.
        /// </summary>
        public void Dispose()
        {
            // Only a cleanup that actually ran leaves marshaller threads to wait for. [\s\S]*
            // spans line breaks, so the two log lines must appear in that order.
            if (CleanedUp.IsValueCreated)
            {
                Setup.WaitForLog(log => Regex.IsMatch(log, @"Cleanup\(\) thread is complete[\s\S]*ServiceStopped"));
            }
            Setup.Dispose();
        }


    }

    /// <summary>
    /// The phases of the install flow, each asserting on what its phase produced.
    /// </summary>
    public class InstallFlowTests : IClassFixture<InstallFlow>
    {
        private readonly InstallFlow m_flow;
        /// <summary>
        /// This is the flow's manager, so assertions read whatever the phases forced so far have
        /// left in it.
        /// </summary>
        private readonly InstallManager m_im;

        public InstallFlowTests(InstallFlow flow)
        {
            m_flow = flow;
            m_im = flow.Setup.Manager;
        }

        [Fact]
        public void InitializeActivatesTheEnginesAndStartsTheMarshaller()
        {
            // Reading Value runs Initialize if no earlier test has.
            Assert.Equal(ReturnStatusType.Success, m_flow.Initialized.Value);
            // ScanDriver is absent because it is hidden and comes in only as ScanSoftware's
            // dependency.
            Assert.Equal(new[] { "ScanSoftware", "Toolbar", "PrintDriver" }, m_im.InstallFeaturesAvailable.Select(f => f.Name));
            Assert.Equal(3, m_im.ConnectionsSupported.Count);
            Assert.True(m_im.IsHWFirst);
            // Initialize writes exactly one installation ID file for this product and version.
            Assert.Single(Directory.GetFiles(Path.Combine(m_flow.Setup.Folder, "InstallData"), "InstallationID_LJM100_1.0.0_*.txt"));
            Assert.Contains("Started ServiceMarshaller", m_flow.Setup.Log);
        }

        [Fact]
        public void SystemChecksPassOnThisSystemAndKeepTheToolbar()
        {
            Assert.Equal(ReturnStatusType.Success, m_flow.SystemChecked.Value);
            Assert.False(m_im.IsForcedMinimumInstall);
            Assert.Contains("The current system is supported.", m_flow.Setup.Log);
        }

        [Fact]
        public void MinimumInstallDropsThePostInstallFeatures()
        {
            // An own setup keeps these selections from changing the shared flow's.
            using (InstallSetup setup = new InstallSetup())
            {
                InstallManager im = setup.Manager;
                Assert.Equal(ReturnStatusType.Success, im.Initialize());
                // Selecting every feature gives ProductSurvey as the post-install selection.
                im.InstallFeaturesSelected = im.InstallFeaturesAvailable.ToList();
                Assert.Equal(new[] { "ProductSurvey" }, im.PostInstallFeaturesSelected.Select(f => f.Name));
                im.IsMinimumInstall = true;
                // The selection is assigned again after IsMinimumInstall is set, and then no
                // post-install feature remains selected.
                im.InstallFeaturesSelected = im.InstallFeaturesAvailable.ToList();
                Assert.Empty(im.PostInstallFeaturesSelected);
            }
        }

        [Fact]
        public void PrepareToInstallCompletes()
        {
            Assert.Equal(ReturnStatusType.Success, m_flow.Prepared.Value);
            Assert.True(m_im.IsPrepareToInstallComplete);
            // Any value above zero shows that progress was reported.
            Assert.True(m_im.PrepareToInstallPercentComplete > 0);
        }

        [Fact]
        public void InstallWritesTheSelectedPDUsWithTheirDependenciesTheInstallDataAndTheSNPSetting()
        {
            Assert.Equal(ReturnStatusType.Success, m_flow.Installed.Value);
            string installed = Path.Combine(m_flow.Setup.Folder, "installed");
            // ProductSurvey is excluded below because post install writes it into the same folder
            // and may already have run.
            string[] files = Directory.GetFiles(installed, "*.pdu").Select(Path.GetFileNameWithoutExtension).ToArray();
            Assert.Equal(new[] { "PrintDriver", "ScanDriver", "ScanSoftware" }, files.Where(n => n != "ProductSurvey").OrderBy(n => n));
            Assert.True(m_im.IsReLaunch);
            // The printer name ends with the port from the /HWFirstPort option.
            string printer = "IXVEVO DeskJet PCL 3 (USB001)";
            Assert.Contains(printer, File.ReadAllText(Directory.GetFiles(Path.Combine(m_flow.Setup.Folder, "InstallData"), "*.xml").Single()));
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\IXVEVO\OXPd Settings\" + printer))
            {
                // The SNP alerts setting is written for this printer as zero.
                Assert.Equal(0, key.GetValue("SNPAlertsEnabled"));
            }

            // A second install in the same session, as a retry, runs again.
            Assert.Equal(ReturnStatusType.Success,
                InstallSetup.WaitFor<CompletionEventData>(h => m_im.InstallComplete += h, () => m_im.Install(true, null)).Status);
        }

        [Fact]
        public void PostInstallRunsTheSelectedPostInstallFeatures()
        {
            Assert.Equal(ReturnStatusType.Success, m_flow.PostInstalled.Value);
            Assert.Equal(new[] { "ProductSurvey" }, m_im.PostInstallFeaturesSelected.Select(f => f.Name));
            Assert.True(File.Exists(Path.Combine(m_flow.Setup.Folder, "installed", "ProductSurvey.pdu")));
        }

        [Fact]
        public void CleanupCompletes()
        {
            Assert.Equal(ReturnStatusType.Success, m_flow.CleanedUp.Value);
            Assert.True(m_im.IsCleanupComplete);
        }

        [Fact]
        public void CleanupWithoutTheMarshallerCompletesFailed()
        {
            // The current directory is process-wide, so it is saved and restored in the finally
            // block.
            string programFolder = Environment.CurrentDirectory;
            using (InstallSetup setup = new InstallSetup())
            {
                // The marshaller is started from the current folder: the setup's folder has none.
                Environment.CurrentDirectory = setup.Folder;
                try
                {
                    InstallManager im = setup.Manager;
                    // Initialize fails here because the marshaller cannot be started.
                    Assert.Equal(ReturnStatusType.Fail, im.Initialize());
                    // Cleanup returns Fail at once, and its completion event still fires, carrying
                    // Fail.
                    CompletionEventData cleanup = InstallSetup.WaitFor<CompletionEventData>(h => im.CleanupComplete += h,
                        () => Assert.Equal(ReturnStatusType.Fail, im.Cleanup(true)));
                    Assert.Equal(ReturnStatusType.Fail, cleanup.Status);
                }
                finally
                {
                    Environment.CurrentDirectory = programFolder;
                }
            }
        }

        [Fact]
        public void ProductAndHelpInformationComeFromTheConfig()
        {
            // Forcing Initialize makes sure the config has been loaded before its values are read.
            Assert.Equal(ReturnStatusType.Success, m_flow.Initialized.Value);
            Assert.Equal("LJM100", m_im.ProductInfo.InstanceID);
            Assert.Equal(1800, m_im.InstallationInfo.InstallThreadTimeoutSeconds);
            Assert.Equal(5, m_im.NavigationPages.Count);
            // "support" is reachable and "ReadMe" is not, while a name the config lacks gives
            // null.
            Assert.True(m_im.GetHelpItem("support").IsReachable);
            Assert.False(m_im.GetHelpItem("ReadMe").IsReachable);
            Assert.Null(m_im.GetHelpItem("Nothing"));
            Assert.False(m_im.ShowPrepareToInstallContent);
            Assert.False(m_im.IsDocumentationOnlyInstall);
            Assert.True(m_im.IsSmartInstallSupported);
            Assert.Equal(OptInModelType.OptIn, m_im.WebServicesOptInSelection);
        }

        [Fact]
        public void ANewLocaleRenamesTheFeatures()
        {
            Assert.Equal(ReturnStatusType.Success, m_flow.Initialized.Value);
            string english = m_im.InstallFeaturesAvailable.Single(f => f.Name == "PrintDriver").LocalizedName;
            // A new locale changes the localized names of the features already listed.
            m_im.CurrentLocale = "fr-fr";
            string french = m_im.InstallFeaturesAvailable.Single(f => f.Name == "PrintDriver").LocalizedName;
            // The locale is set back because the flow's manager is shared with the other tests of
            // the class.
            m_im.CurrentLocale = "en-us";
            Assert.NotEqual(english, french);
            Assert.Equal(english, m_im.InstallFeaturesAvailable.Single(f => f.Name == "PrintDriver").LocalizedName);
        }
    }
}

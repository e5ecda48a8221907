/*
 * Tests what surrounds the install flow, with every test other than the hosted service test
 * running on a manager that an InstallSetup builds. LifecycleFixture keeps one initialized manager
 * for tests that only read or reset its state, and its config names a UI ready event of its own.
 * It also collects setups whose manager threads outlive their test: DisposeWhenLogged defers each
 * of them to the fixture's disposal. There, in reverse order, it waits for their log lines before
 * disposing them. Retry polls a condition every half second for up to 30 seconds.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using IXVEVO.CommonTools.CSI;
using Xunit;

namespace IXVEVO.InstallManager.CSI.Tests
{
    /// <summary>
    /// An initialized InstallManager shared by the tests that leave its threads and marshaller alone (its config names a
    /// UI ready event of its own), and the setups whose manager still runs threads after their test: those are disposed
    /// at the end, once their log shows the threads done.
    /// </summary>
    public class LifecycleFixture : IDisposable
    {
        /// <summary>
        /// Each entry pairs a setup with the log lines it must show before disposal, in the order
        /// the setups were registered.
        /// </summary>
        private readonly List<KeyValuePair<InstallSetup, string[]>> m_running = new List<KeyValuePair<InstallSetup, string[]>>();

        public LifecycleFixture()
        {
            // A GUID makes the event name unique, so a handle left by another run cannot satisfy
            // the test that expects the event to be absent.
            EventName = "IXVEVOUIReady_" + Guid.NewGuid().ToString("N");
            // The config transform swaps the default event name for the unique one.
            Initialized = new InstallSetup(config => config.Replace("<InstallerEventName>IXVEVOInstallerUIReady<", "<InstallerEventName>" + EventName + "<"));
            Assert.Equal(ReturnStatusType.Success, Initialized.Manager.Initialize());
        }

        /// <summary>
        /// The initialized InstallManager's setup.
        /// </summary>
        public InstallSetup Initialized { get; private set; }

        /// <summary>
        /// The UI ready event name its config gives.
        /// </summary>
        public string EventName { get; private set; }

        /// <summary>
        /// Disposes the setup at the end, once its log holds every one of the lines (or after two minutes).
        /// </summary>
        public void DisposeWhenLogged(InstallSetup setup, params string[] lines)
        {
            // Nothing is waited for here; the setup stays alive until the fixture is disposed.
            m_running.Add(new KeyValuePair<InstallSetup, string[]>(setup, lines));
        }

        public void Dispose()
        {
            // The last ones first: they may use the folders of the earlier ones.
            foreach (KeyValuePair<InstallSetup, string[]> running in Enumerable.Reverse(m_running))
            {
                // A line counts if it appears anywhere in the log, in any order.
                running.Key.WaitForLog(log => running.Value.All(log.Contains));
                running.Key.Dispose();
            }
            // The shared setup goes last, after the setups whose files may lie in its folder.
            Initialized.Dispose();
        }
    }

    /// <summary>
    /// What goes on around the install flow: the service, failing starts and system checks, uninstall, cancel,
    /// user errors, relaunch detection and reboot.
    /// </summary>
    public class LifecycleTests : IClassFixture<LifecycleFixture>
    {
        private readonly LifecycleFixture m_fixture;

        public LifecycleTests(LifecycleFixture fixture)
        {
            m_fixture = fixture;
        }

        private InstallManager Manager
        {
            get { return m_fixture.Initialized.Manager; }
        }

        [Fact]
        public void ServiceHostsTheManagerUntilOkIsPressed()
        {
            using (InstallSetup setup = new InstallSetup())
            {
                int result = -1;
                // IMService.Start blocks until the service window is closed, so it runs on a
                // background thread that cannot keep the process alive. result stays -1 until
                // Start returns.
                Thread service = new Thread(() => result = new IMService(setup.Manager).Start()) { IsBackground = true };
                service.Start();

                // The download is retried until the service listens, because it takes time to
                // start.
                string wsdl = Retry(() => new WebClient().DownloadString("http://localhost:8080/?wsdl"));
                Assert.Contains("Initialize", wsdl);

                // The SOAP call to Initialize reaches the same manager object, so IsInitialized
                // becomes true in this process.
                WebClient client = new WebClient();
                client.Headers[HttpRequestHeader.ContentType] = "text/xml; charset=utf-8";
                client.Headers["SOAPAction"] = "\"http://tempuri.org/InstallManager/Initialize\"";
                string response = client.UploadString("http://localhost:8080/IMService",
                    "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body><Initialize xmlns=\"http://tempuri.org/\"/></s:Body></s:Envelope>");
                Assert.Contains("<InitializeResult>Success</InitializeResult>", response);
                Assert.True(setup.Manager.IsInitialized);

                Retry(() =>
                {
                    // xdotool finds the service's window by its exact title and takes the first
                    // window ID it lists.
                    string window = RunTool("xdotool", "search --name \"^IMService is active!$\"").Split('\n')[0].Trim();
                    // Focusing the window and pressing Return presses its OK button, and Retry
                    // repeats this until the service thread ends within 2 seconds.
                    RunTool("xdotool", "windowfocus --sync " + window + " key Return");
                    return service.Join(TimeSpan.FromSeconds(2)) ? "ended" : null;
                });
                // Start returns 0 once OK has ended it.
                Assert.Equal(0, result);
            }
        }

        [Theory]
        [InlineData(true, false)]
        [InlineData(false, true)]
        public void InitializeFailsWithAUserErrorWithoutAWorkingEngine(bool removeEngines, bool missingEngineData)
        {
            // No file is ever written at this path, so the option names a missing file.
            string missing = Path.Combine(Path.GetTempPath(), "missing_" + Guid.NewGuid().ToString("N") + ".xml");
            // Singleline lets the pattern span line breaks, so the whole PDUEngineItems section is
            // removed. Each of the two cases leaves no working engine.
            using (InstallSetup setup = new InstallSetup(
                config => removeEngines ? Regex.Replace(config, "<PDUEngineItems>.*</PDUEngineItems>", string.Empty, RegexOptions.Singleline) : config,
                missingEngineData ? new[] { "/PDUEngineData=" + missing } : new string[0]))
            {
                Assert.Equal(ReturnStatusType.Fail, setup.Manager.Initialize());
                Assert.False(setup.Manager.IsInitialized);
                // Both cases produce the same single user error and title.
                Assert.Equal(new List<string> { "The installer could not prepare the software to install." }, setup.Manager.GetUserErrors());
                Assert.Equal("Installer start failed", setup.Manager.GetUserErrorTitle());
            }
        }

        /// <summary>
        /// Initializes the setup's manager and runs its system checks; the setup is disposed at the end.
        /// </summary>
        private CompletionEventData InitializeAndRunSystemChecks(InstallSetup setup)
        {
            // The setup is registered before Initialize, so it is disposed at the end even when an
            // assert below fails.
            m_fixture.DisposeWhenLogged(setup, "ThreadedRunSystemChecks() thread is complete.");
            InstallManager manager = setup.Manager;
            Assert.Equal(ReturnStatusType.Success, manager.Initialize());
            return InstallSetup.WaitFor<CompletionEventData>(h => manager.SystemChecksComplete += h, () => manager.RunSystemChecks(true));
        }

        [Theory]
        [InlineData("ProductInfo")]
        [InlineData("InstallationInfo")]
        public void ConfigWithoutASectionFailsSystemChecksAsAnInvalidInstaller(string section)
        {
            // The regex removes the whole section. The setup is not disposed here because
            // InitializeAndRunSystemChecks registers it.
            InstallSetup setup = new InstallSetup(config => Regex.Replace(config, "<" + section + ">.*</" + section + ">", string.Empty, RegexOptions.Singleline));
            InstallManager manager = setup.Manager;
            CompletionEventData checks = InitializeAndRunSystemChecks(setup);

            Assert.Equal(ReturnStatusType.Fail, checks.Status);
            Assert.Equal(new List<string> { "The installer is damaged or incomplete. InstallerConfig.xml has no " + section + " section." }, manager.GetUserErrors());
            Assert.Equal("Invalid installer", manager.GetUserErrorTitle());
        }

        [Fact]
        public void BlockConditionMatchingThisSystemFailsSystemChecks()
        {
            // The block condition is turned into one that matches this system, so the checks fail,
            // and they do so without a user error.
            InstallSetup setup = new InstallSetup(config => config.Replace("<SystemCondition Platform=\"Win32NT\" MaxVersion=\"6.0.99999\" />", "<SystemCondition Platform=\"Unix\" />"));
            InstallManager manager = setup.Manager;
            CompletionEventData checks = InitializeAndRunSystemChecks(setup);

            Assert.Equal(ReturnStatusType.Fail, checks.Status);
            Assert.False(manager.IsUserErrorPresent);
        }

        [Fact]
        public void MinimumOnlySystemKeepsTheCriticalFeaturesAvailable()
        {
            // Firmware is critical but not preselected: it stays available without being selected.
            string data = Path.Combine(m_fixture.Initialized.Folder, "FirmwarePDUEngineData.xml");
            // The Firmware PDU is inserted before the marker comment that starts with "<!-- Last".
            File.WriteAllText(data, File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PDUEngineData.xml"))
                .Replace("<!-- Last", "<InstallablePDU PDUName=\"Firmware\" IsCritical=\"true\" IsCustomerVisibleAtInstall=\"true\" /><!-- Last"));
            // With this condition matching, the checks succeed but force a minimum install.
            InstallSetup setup = new InstallSetup(config => config.Replace("<SystemCondition Platform=\"Win32NT\" MinVersion=\"6.1\" MaxVersion=\"6.1.99999\" Is64Bit=\"false\" />",
                "<SystemCondition Platform=\"Unix\" />"), "/PDUEngineData=" + data);
            InstallManager manager = setup.Manager;
            CompletionEventData checks = InitializeAndRunSystemChecks(setup);

            Assert.Equal(ReturnStatusType.Success, checks.Status);
            Assert.True(manager.IsForcedMinimumInstall);
            Assert.Equal(new[] { "Firmware", "PrintDriver" }, manager.InstallFeaturesAvailable.Select(f => f.Name));
            Assert.Equal(new[] { "PrintDriver" }, manager.InstallFeaturesSelected.Select(f => f.Name));
        }

        [Fact]
        public void UninstallOnARelaunchRemovesTheQueuesThePDUsAndTheInstallData()
        {
            InstallSetup setup = new InstallSetup(null, "/HWFirst=TRUE", "/HWFirstPort=USB001");
            // This setup is disposed only after both its install thread and its service have
            // stopped.
            m_fixture.DisposeWhenLogged(setup, "Install() thread is complete.", "ServiceStopped");
            InstallManager installer = setup.Manager;
            Assert.Equal(ReturnStatusType.Success, installer.Initialize());
            Assert.Equal(ReturnStatusType.Success,
                InstallSetup.WaitFor<CompletionEventData>(h => installer.InstallComplete += h, () => installer.Install(true, null)).Status);
            string installFolder = Path.Combine(setup.Folder, "installed");
            // The queue file is named after the printer on USB001.
            string queue = Path.Combine(installFolder, "IXVEVO DeskJet PCL 3 (USB001).queue");
            Assert.True(File.Exists(queue));

            // The installer started again with /Uninstall over the same config and install folder; it knows no USB port.
            InstallSetup relaunchSetup = new InstallSetup(null, "/Config=" + Path.Combine(setup.Folder, "InstallerConfig.xml"), "/InstallFolder=" + installFolder, "/Uninstall");
            m_fixture.DisposeWhenLogged(relaunchSetup, "Uninstall() thread is complete.", "ServiceStopped");
            InstallManager relaunch = relaunchSetup.Manager;
            // IsReLaunch and IsUninstall are already true before Initialize: they come from the
            // options and the install data left in the shared folder.
            Assert.True(relaunch.IsReLaunch);
            Assert.True(relaunch.IsUninstall);
            Assert.Equal(ReturnStatusType.Success, relaunch.Initialize());

            // The USB SOW queue is the one on the current USB port: the queue on USB001 is not it.
            Assert.Equal(ReturnStatusType.Success, relaunch.UninstallUSBSOWPrintQueue());
            Assert.True(File.Exists(queue));
            // UninstallPrintQueues removes the queue on USB001, but the PDUs stay until Uninstall
            // runs.
            Assert.Equal(ReturnStatusType.Success, relaunch.UninstallPrintQueues());
            Assert.False(File.Exists(queue));
            Assert.NotEmpty(Directory.GetFiles(installFolder, "*.pdu"));

            CompletionEventData uninstalled = InstallSetup.WaitFor<CompletionEventData>(h => relaunch.UninstallComplete += h, () => relaunch.Uninstall(true));

            Assert.Equal(ReturnStatusType.Success, uninstalled.Status);
            // Uninstall leaves the install folder with no files.
            Assert.Empty(Directory.GetFiles(installFolder));
            // The install data goes after the event's handlers ran.
            Retry(() => relaunch.IsReLaunch ? null : "deleted");
            // The first manager reads the same install data, so it no longer sees a relaunch
            // either.
            Assert.False(installer.IsReLaunch);
        }

        [Fact]
        public void CancelWhilePrepareToInstallRunsCompletesItCanceled()
        {
            InstallSetup setup = new InstallSetup();
            m_fixture.DisposeWhenLogged(setup, "ServiceStopped");
            InstallManager manager = setup.Manager;
            Assert.Equal(ReturnStatusType.Success, manager.Initialize());
            // running signals that the handler has reached the engine's step, and release lets
            // that step go on.
            ManualResetEvent running = new ManualResetEvent(false);
            ManualResetEvent release = new ManualResetEvent(false);
            // A client's status handler holds the engine's first step, so that the operation still runs at Cancel.
            manager.StatusEvent += (sender, e) =>
            {
                StatusEventData status = (StatusEventData)e;
                // Only PrepareToInstall events that carry a PDU name belong to the engine's
                // per-PDU work.
                if (status.EventType == StatusEventType.PrepareToInstall && !string.IsNullOrEmpty(status.PDUName))
                {
                    running.Set();
                    // The wait is capped at three minutes so that a failing test cannot hold the
                    // engine thread forever.
                    release.WaitOne(TimeSpan.FromMinutes(3));
                }
            };
            try
            {
                CompletionEventData prepared = InstallSetup.WaitFor<CompletionEventData>(h => manager.PrepareToInstallComplete += h, () =>
                {
                    // PrepareToInstall returns InProgress, and Cancel comes only after the handler
                    // is known to be blocking the engine.
                    Assert.Equal(ReturnStatusType.InProgress, manager.PrepareToInstall(true));
                    Assert.True(running.WaitOne(TimeSpan.FromSeconds(30)));
                    Assert.Equal(ReturnStatusType.Success, manager.Cancel());
                });

                Assert.Equal(ReturnStatusType.Canceled, prepared.Status);
            }
            finally
            {
                // The release sits in finally, so the engine thread continues even if an assert
                // failed.
                release.Set();
            }
        }

        [Fact]
        public void UserErrorsAreLocalizedInTheCurrentLocale()
        {
            // The shared manager may hold errors from other tests, so it is cleared first.
            Manager.ClearUserErrors();
            Manager.SetUserError(UserError.RestartOrReboot);
            try
            {
                Assert.True(Manager.IsUserErrorPresent);
                Assert.Equal(new List<string> { "The computer must be restarted before the installation can go on." }, Manager.GetUserErrors());
                Assert.Equal("Restart needed", Manager.GetUserErrorTitle());

                // Changing the locale re-translates the error that is already set.
                Manager.CurrentLocale = "fr-fr";
                Assert.Equal(new List<string> { "L'ordinateur doit être redémarré avant de poursuivre l'installation." }, Manager.GetUserErrors());
                Assert.Equal("Redémarrage nécessaire", Manager.GetUserErrorTitle());
            }
            finally
            {
                // The locale and errors are restored so later tests on the shared manager start
                // from English with no errors.
                Manager.CurrentLocale = "en-us";
                Manager.ClearUserErrors();
            }
            Assert.False(Manager.IsUserErrorPresent);
            Assert.Empty(Manager.GetUserErrors());
            // With no errors, the title is an empty string rather than null.
            Assert.Equal(string.Empty, Manager.GetUserErrorTitle());
        }

        [Theory]
        [InlineData("/Uninstall", true, false)]
        [InlineData("/ForcedUninstall", false, true)]
        [InlineData("/Connections=U", false, false)]
        public void UninstallIsDetectedFromTheOptions(string option, bool uninstall, bool forcedUninstall)
        {
            // The options are read when the setup is built, so no Initialize is needed.
            using (InstallSetup setup = new InstallSetup(null, option))
            {
                Assert.Equal(uninstall, setup.Manager.IsUninstall);
                Assert.Equal(forcedUninstall, setup.Manager.IsForcedUninstall);
            }
        }

        [Fact]
        public void UIReadyEventIsNamedByTheConfigOrTheCaller()
        {
            // Named in the global namespace from Windows Vista (version 6) on; Mono gives the kernel's version.
            string prefix = Environment.OSVersion.Version.Major >= 6 ? "Global\\" : string.Empty;
            string given = "IXVEVOGiven_" + Guid.NewGuid().ToString("N");
            // Before the event is created, opening it throws, which shows the unique name is not
            // yet in use.
            Assert.Throws<WaitHandleCannotBeOpenedException>(() => EventWaitHandle.OpenExisting(prefix + m_fixture.EventName));

            // With true and no name the event takes the config's name; with false and a name it
            // takes the given one.
            Manager.CreateUIReadyEvent(true, null);
            // OpenExisting succeeds only if the event exists; Dispose closes only this handle.
            EventWaitHandle.OpenExisting(prefix + m_fixture.EventName).Dispose();
            Manager.CreateUIReadyEvent(false, given);
            EventWaitHandle.OpenExisting(prefix + given).Dispose();
        }

        [Fact]
        public void RebootRunsShutDownWithTheDelay()
        {
            // The folder lies inside the shared setup's folder and is removed with it.
            string state = Path.Combine(m_fixture.Initialized.Folder, "reboot");
            Directory.CreateDirectory(state);
            string previous = Environment.GetEnvironmentVariable("IXVEVO_STUB_STATE");
            Environment.SetEnvironmentVariable("IXVEVO_STUB_STATE", state);
            try
            {
                // RebootNow returns before the request is written, so Retry waits until the file
                // ends with a newline and the line is complete.
                Assert.Equal(ReturnStatusType.Success, Manager.RebootNow(5));
                string requests = Path.Combine(state, "ShutDown.txt");
                // The expected line carries the five-second delay passed to RebootNow as /t 5.
                Assert.Equal("/r /d p:4:2 /t 5" + Environment.NewLine,
                    Retry(() => File.Exists(requests) && File.ReadAllText(requests).EndsWith(Environment.NewLine) ? File.ReadAllText(requests) : null));
            }
            finally
            {
                Environment.SetEnvironmentVariable("IXVEVO_STUB_STATE", previous);
            }
        }

        /// <summary>
        /// Calls attempt every half second until it gives a value without throwing, for at most 30 seconds.
        /// </summary>
        private static string Retry(Func<string> attempt)
        {
            // A null value means the condition is not met yet. Exceptions are swallowed only
            // during the first 30 seconds; after that the filter lets them propagate.
            Stopwatch watch = Stopwatch.StartNew();
            while (true)
            {
                try
                {
                    string value = attempt();
                    if (value != null)
                    {
                        return value;
                    }
                }
                catch (Exception) when (watch.Elapsed < TimeSpan.FromSeconds(30))
                {
                }
                // Once 30 seconds pass without a value, this assert fails the test.
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(30), "gave up waiting");
                Thread.Sleep(500);
            }
        }

        /// <summary>
        /// Runs a tool and gives its output.
        /// </summary>
        private static string RunTool(string tool, string arguments)
        {
            // UseShellExecute must be false for the output to be redirected.
            using (Process process = Process.Start(new ProcessStartInfo(tool, arguments) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                // The output is read to the end before WaitForExit, so a full pipe cannot block
                // the tool.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }
    }
}

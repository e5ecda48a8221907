using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

// The tests share the marshaller, the stand-ins' state and port 8080: the tests run one after the other.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IXVEVO.InstallManager.CSI.Tests
{
    /// <summary>
    /// An InstallManager built by ClientMain's composition, with its config, install data, log, service state and
    /// install folder in a temporary folder of its own.
    /// </summary>
    public class InstallSetup : IDisposable
    {
        public string Folder { get; private set; }
        public InstallManager Manager { get; private set; }

        /// <summary>
        /// Composes an InstallManager; editConfig may change the shipped InstallerConfig.xml's text.
        /// </summary>
        public InstallSetup(Func<string, string> editConfig = null, params string[] options)
        {
            // A folder of its own per setup, so that setups never see each other's config, log,
            // install data or installed files.
            Folder = Path.Combine(Path.GetTempPath(), "InstallSetup_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            // Points the install data into this folder. Replace needs the shipped text exactly; if
            // it differs, the config keeps the shipped prefix and nothing fails here.
            string config = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "InstallerConfig.xml"))
                .Replace("<InstallDataPathPrefix>IXVEVO/InstallData<", "<InstallDataPathPrefix>" + Path.Combine(Folder, "InstallData") + "<");
            // editConfig receives the text with the install data path already moved.
            File.WriteAllText(Path.Combine(Folder, "InstallerConfig.xml"), editConfig == null ? config : editConfig(config));
            List<string> args = new List<string>
            {
                "/Config=" + Path.Combine(Folder, "InstallerConfig.xml"),
                "/LogFolder=" + Folder,
                "/ServiceData=" + Path.Combine(Folder, "ServiceData.txt"),
                "/InstallFolder=" + Path.Combine(Folder, "installed")
            };
            // The caller's options come after the four defaults, so a /Config or /InstallFolder
            // given here is the second one on the line.
            args.AddRange(options);
            Manager = ClientMain.CreateInstallManager(args.ToArray());
        }

        /// <summary>
        /// The log the InstallManager wrote so far.
        /// </summary>
        public string Log
        {
            get { return ReadLog(Folder); }
        }

        /// <summary>
        /// Waits (at most two minutes) until the log answers true to logged, e.g. until it shows threads done.
        /// </summary>
        public void WaitForLog(Func<string, bool> logged)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // The log is tested before each sleep. After two minutes this returns without failing,
            // so the caller's own checks must catch a log that never matched.
            while (!logged(Log) && watch.Elapsed < TimeSpan.FromMinutes(2))
            {
                Thread.Sleep(500);
            }
        }

        /// <summary>
        /// The log in the folder ("" when there is none), read without keeping its logger from writing.
        /// </summary>
        public static string ReadLog(string folder)
        {
            string path = Path.Combine(folder, "InstallManager.log");
            if (!File.Exists(path))
            {
                return string.Empty;
            }
            // FileShare.ReadWrite lets this open succeed while the logger still holds the file
            // open for writing.
            using (StreamReader reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Runs start, then waits (at most two minutes) for the completion event it subscribed to with subscribe;
        /// later events of that kind are left to later waits.
        /// </summary>
        public static T WaitFor<T>(Action<EventHandler> subscribe, Action start) where T : EventArgs
        {
            T result = null;
            using (ManualResetEvent done = new ManualResetEvent(false))
            {
                // Only the first event counts. The handler is never removed, and the null check
                // keeps a later event from calling Set on the event after the using has disposed
                // it.
                subscribe((sender, e) => { if (result == null) { result = (T)e; done.Set(); } });
                // The handler is subscribed before start, so an operation that completes at once
                // still reaches it.
                start();
                Assert.True(done.WaitOne(TimeSpan.FromMinutes(2)), "no completion event");
            }
            return result;
        }

        public void Dispose()
        {
            try
            {
                // A folder still in use is left behind. Other exceptions are not caught.
                Directory.Delete(Folder, true);
            }
            catch (IOException)
            {
            }
        }
    }
}

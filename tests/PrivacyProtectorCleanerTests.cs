using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using PrivacyProtector.Interop.classes;
using PrivacyProtector.wizard.classes;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Scan and clean the system: PrivacyProtector's scan and clean workers with their CleanSystemData,
    /// started and answered as SystemCleanerPage does, over the native stand-in's cleaner, which
    /// reports the files of the folder in PRIVPROT_CLEANER_FOLDER.
    /// </summary>
    [Collection("privprot_shared")]
    public class PrivacyProtectorCleanerTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own folder.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "cleaner tests " + Guid.NewGuid().ToString("N"));
        private readonly string[] files;

        public PrivacyProtectorCleanerTests()
        {
            Directory.CreateDirectory(Path.Combine(dir, "temp"));
            // The names are sorted, and the scan assertion compares against this order. Each
            // file's content is its own path.
            files = new[] { "1.tmp", "2.tmp", "3.tmp" }.Select(name => Path.Combine(dir, "temp", name)).ToArray();
            foreach (string file in files)
                File.WriteAllText(file, file);
            // This is set before any test calls CreateCleanerAppObject.
            NativeEnvironment.Set("PRIVPROT_CLEANER_FOLDER", Path.Combine(dir, "temp"));
            NativeEnvironment.SetConfigFolder(Path.Combine(dir, "config"));
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Started outside xunit's synchronization context, whose threads may all be waiting in
        /// tests: the worker then reports its completion on the thread pool.
        /// </summary>
        private static void Run(BackgroundWorker worker, object argument)
        {
            // The context is saved so that it can be put back once the worker has started.
            SynchronizationContext context = SynchronizationContext.Current;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                // The handler is subscribed before the start, so the completion cannot be missed.
                worker.RunWorkerCompleted += (sender, e) => done.Set();
                SynchronizationContext.SetSynchronizationContext(null);
                try
                {
                    worker.RunWorkerAsync(argument);
                }
                finally
                {
                    // Restoring in finally gives the rest of the test xunit's context back, even
                    // if RunWorkerAsync throws.
                    SynchronizationContext.SetSynchronizationContext(context);
                }
                // After at most 30 seconds the test fails instead of hanging.
                Assert.True(done.Wait(TimeSpan.FromSeconds(30)));
            }
        }

        /// <summary>The scan: object ids and captions as the page adds them to the tree.</summary>
        private static Dictionary<int, string> Scan(CleanSystemData data, PPCleanerAppObject cleaner)
        {
            Dictionary<int, string> found = new Dictionary<int, string>();
            ScanSystemBackgroundWorker scan = new ScanSystemBackgroundWorker(data);
            // Only cs_NewObjectScan events are recorded. The handler answers 0 to each event.
            scan.UpdateObjProgressState += (sender, state, id, text, value, count) =>
            {
                if (state == CleanerState.cs_NewObjectScan)
                    found[id] = Path.GetFullPath(text);
                return 0;
            };
            Run(scan, new ScanSystemBackgroundWorker.StartParams() { cleanerAppObject = cleaner });
            return found;
        }

        [Fact]
        public void ScanReportsTheFilesAndCleanDeletesAndCountsTheConfirmedOnes()
        {
            CleanSystemData data = new CleanSystemData("CleanSystem");
            PPCleanerAppObject cleaner = PPApp.Instance.CreateCleanerAppObject();
            StatisticsManager statistics = new StatisticsManager();

            Dictionary<int, string> found = Scan(data, cleaner);
            // After the scan, LastError holds the number of objects found: 3.
            Assert.Equal(3, data.LastError);
            Assert.Equal(files, found.Values.OrderBy(file => file));
            // A new StatisticsManager reads the stored scan statistics, which count the same 3
            // files.
            Assert.Equal(3, statistics.GetFileCountValue(StatisticsManager.StatisticType.st_scan_system));

            // the user has deselected 2.tmp
            int keep = found.Single(item => item.Value == files[1]).Key;
            Dictionary<int, CleanerResult> results = new Dictionary<int, CleanerResult>();
            CleanSystemBackgroundWorker clean = new CleanSystemBackgroundWorker(data);
            // The worker asks about each id. Only keep, the id of 2.tmp, is answered false.
            clean.ObjectCleanEnabled += (sender, id) => id != keep;
            clean.UpdateObjCleanState += (sender, id, result) => { results[id] = result; return 0; };
            Run(clean, new CleanSystemBackgroundWorker.StartParams() { cleanerAppObject = cleaner });

            // LastError now counts the cleaned objects: 3 found minus 1 kept gives 2.
            Assert.Equal(2, data.LastError);
            Assert.Equal(new[] { false, true, false }, files.Select(File.Exists));
            // Results come only for the confirmed ids, and each of them is cr_ok.
            Assert.Equal(found.Keys.Where(id => id != keep).OrderBy(id => id), results.Keys.OrderBy(id => id));
            Assert.All(results.Values, result => Assert.Equal(CleanerResult.cr_ok, result));
            Assert.Equal(2, statistics.GetFileCountValue(StatisticsManager.StatisticType.st_clean_system));
        }

        [Fact]
        public void CleanDeletesNothingUnconfirmedOrAfterAFailedScan()
        {
            CleanSystemData data = new CleanSystemData("CleanSystem");
            PPCleanerAppObject cleaner = PPApp.Instance.CreateCleanerAppObject();
            // The scan leaves LastError at 3 in data, which lets the next clean start.
            Scan(data, cleaner);

            // nobody answers the cleaner's questions: no object counts as confirmed
            Run(new CleanSystemBackgroundWorker(data), new CleanSystemBackgroundWorker.StartParams() { cleanerAppObject = cleaner });
            // No object was confirmed, so the count of cleaned objects is 0.
            Assert.Equal(0, data.LastError);
            Assert.All(files, file => Assert.True(File.Exists(file)));

            // a failed scan leaves its error, and the clean doesn't start
            data.LastError = -100;
            CleanSystemBackgroundWorker clean = new CleanSystemBackgroundWorker(data);
            clean.ObjectCleanEnabled += (sender, id) => true;
            Run(clean, new CleanSystemBackgroundWorker.StartParams() { cleanerAppObject = cleaner });
            Assert.Equal(-100, data.LastError);
            Assert.All(files, file => Assert.True(File.Exists(file)));
        }
    }
}

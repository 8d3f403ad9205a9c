using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Peru;
using PrivacyProtector.classes;
using PrivacyProtector.Interop.classes;
using PrivacyProtector.PinAuthHandling;
using PrivacyProtector.wizard.classes;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Jobs 6 and 9 and the trial size limit: the security key file, the start page's statistics and
    /// their reset, over the native stand-in's settings and key file.
    /// </summary>
    [Collection("privprot_shared")]
    public class PrivacyProtectorFrameTests : IDisposable, IUsbDriveEventListener
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "frame tests " + Guid.NewGuid().ToString("N"));
        private readonly ManualResetEventSlim stateChanged = new ManualResetEventSlim();

        public PrivacyProtectorFrameTests()
        {
            Directory.CreateDirectory(Path.Combine(dir, "drive"));
            NativeEnvironment.SetConfigFolder(Path.Combine(dir, "config"));
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        public void onStateChanged(string sDriveLetter)
        {
            stateChanged.Set();
        }

        private UsbDriveItem.PasswordState ScanDrive(string drive)
        {
            stateChanged.Reset();
            UsbDriveItem item = new UsbDriveItem(drive, "model", "STICK", 1024, 2048, UsbDriveItem.PasswordState.pw_Unknown, this);
            Assert.True(stateChanged.Wait(TimeSpan.FromSeconds(30)));
            return item.State;
        }

        [Fact]
        public void SecurityKeyFileIsWrittenAndFoundOnTheDrive()
        {
            string drive = Path.Combine(dir, "drive");
            Assert.Equal(UsbDriveItem.PasswordState.pw_NoPassword, ScanDrive(drive));

            Assert.True(PPApp.Instance.TryCreatePasswordFile(Pathes.NativePathToUri(Path.Combine(drive, Globals.PasswordFilename))) > 0);
            Assert.Equal(UsbDriveItem.PasswordState.pw_HasPassword, ScanDrive(drive));
        }

        [Fact]
        public void StatisticsCountAJobAndResetClearsThem()
        {
            File.WriteAllText(Path.Combine(dir, "a.txt"), "12345");
            File.WriteAllText(Path.Combine(dir, "b.txt"), "123");
            DeleteFileData data = new DeleteFileData(Globals.REG_DELETEFILE_BASEKEY);
            data.SelectedItems = new List<Peru.Uri> { Pathes.NativePathToUri(Path.Combine(dir, "a.txt")), Pathes.NativePathToUri(Path.Combine(dir, "b.txt")) };
            DeleteFilesBackgroundWorker worker = new DeleteFilesBackgroundWorker(data);
            worker.GetCancel += () => false;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                worker.RunWorkerCompleted += (sender, e) => done.Set();
                worker.RunWorkerAsync();
                Assert.True(done.Wait(TimeSpan.FromSeconds(30)));
            }

            StatisticsManager statistics = new StatisticsManager();
            Assert.Equal(2, statistics.GetFileCountValue(StatisticsManager.StatisticType.st_delete_files));
            Assert.Equal(8, statistics.GetDataSizeValue(StatisticsManager.StatisticType.st_delete_files));
            Assert.True(statistics.HasStatistics());

            statistics.ResetStatistic();
            Assert.Equal(0, statistics.GetFileCountValue(StatisticsManager.StatisticType.st_delete_files));
            Assert.Equal(0, statistics.GetDataSizeValue(StatisticsManager.StatisticType.st_delete_files));
            Assert.False(statistics.HasStatistics());
        }

        [Fact]
        public void TrialSizeLimitReadsEachModulesOwnTotalInFull()
        {
            StatisticsManager statistics = new StatisticsManager();
            long threeGiB = 3L << 30;
            statistics.UpdateStatistic(StatisticsManager.StatisticType.st_burn_files, 1, threeGiB);

            Assert.True(IxveNoHelper.IsTrial());
            Assert.Equal(threeGiB, statistics.GetDataSizeValue(MainCommands.menu_encrypttodisc));
            Assert.Equal(0, statistics.GetDataSizeValue(MainCommands.menu_encrypt));
            Assert.Equal(-1, statistics.GetDataSizeValue(MainCommands.menu_cleansystem));
        }
    }
}

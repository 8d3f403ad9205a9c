/*
 * Tests finding the security key file on a drive, and reading each module's data size from the
 * statistics. The test class is itself the IUsbDriveEventListener: onStateChanged sets an event,
 * and ScanDrive waits on that event before it reads the drive's password state. Each instance
 * makes a drive folder and its own settings folder.
 */
using System;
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
    /// The security key and the trial size limit: the key file and the modules' statistics that the
    /// limit reads, over the native stand-in's settings and key file.
    /// </summary>
    [Collection("privprot_shared")]
    public class PrivacyProtectorFrameTests : IDisposable, IUsbDriveEventListener
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "frame tests " + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// ScanDrive resets this event before each scan and waits on it.
        /// </summary>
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
            // The reset must come before the item is built, so that a signal left from an earlier
            // scan cannot end the wait.
            stateChanged.Reset();
            // Building the item starts the check of the drive, and this test is passed as the
            // listener.
            UsbDriveItem item = new UsbDriveItem(drive, "model", "STICK", 1024, 2048, UsbDriveItem.PasswordState.pw_Unknown, this);
            Assert.True(stateChanged.Wait(TimeSpan.FromSeconds(30)));
            return item.State;
        }

        [Fact]
        public void SecurityKeyFileIsWrittenAndFoundOnTheDrive()
        {
            string drive = Path.Combine(dir, "drive");
            // An empty drive folder has no key file.
            Assert.Equal(UsbDriveItem.PasswordState.pw_NoPassword, ScanDrive(drive));

            // Writes Globals.PasswordFilename into the drive folder; a result above 0 means it was
            // written.
            Assert.True(PPApp.Instance.TryCreatePasswordFile(Pathes.NativePathToUri(Path.Combine(drive, Globals.PasswordFilename))) > 0);
            Assert.Equal(UsbDriveItem.PasswordState.pw_HasPassword, ScanDrive(drive));
        }

        [Fact]
        public void TrialSizeLimitReadsEachModulesOwnTotalInFull()
        {
            StatisticsManager statistics = new StatisticsManager();
            // 3 << 30 is 3,221,225,472, above the Int32 maximum, so the value can come back whole
            // only if the total is kept in 64 bits.
            long threeGiB = 3L << 30;
            statistics.UpdateStatistic(StatisticsManager.StatisticType.st_burn_files, 1, threeGiB);

            // menu_encrypttodisc reads the burn total. menu_encrypt has a total of its own, still
            // 0. menu_cleansystem has no size total and gives -1.
            Assert.Equal(threeGiB, statistics.GetDataSizeValue(MainCommands.menu_encrypttodisc));
            Assert.Equal(0, statistics.GetDataSizeValue(MainCommands.menu_encrypt));
            Assert.Equal(-1, statistics.GetDataSizeValue(MainCommands.menu_cleansystem));
        }
    }
}

/*
 * Runs PrivacyProtector's encrypt, mail, burn, decrypt, secure delete and file collector jobs the
 * way the wizard pages fill and answer them. The privprot_shared collection definition turns off
 * parallel runs for these tests. Its fixture points the workers' log at a folder of its own until
 * the collection is done. Each test starts from in/report.txt ("report", 6 bytes) and
 * in/sub/notes.txt ("notes", 5 bytes), so a size of 11 covers both files. Prepare fills the data
 * up to the status page, and Run ties the worker's cancel question to IsAborted and waits for
 * completion. A LastError at or above 0 means success; a negative value or a named
 * LIB_PRIVACYPROTECTORMESSAGES code means failure.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using Peru;
using PrivacyProtector.classes;
using PrivacyProtector.Interop.classes;
using PrivacyProtector.wizard.classes;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The native stand-in and PrivacyProtector.Interop's callback slots are one per process, and the workers log through
    /// the one LogfileManager that the Common tests move and delete: these tests run alone.
    /// </summary>
    [CollectionDefinition("privprot_shared", DisableParallelization = true)]
    public class PrivprotSharedCollection : ICollectionFixture<PrivprotSharedLog>
    {
    }

    /// <summary>
    /// The workers' log goes to a folder of the collection's own for as long as it runs.
    /// </summary>
    public class PrivprotSharedLog : IDisposable
    {
        /// <summary>
        /// The name is unique, so this folder cannot collide with the folders of the Common logging
        /// tests.
        /// </summary>
        private readonly string appName = "PrivacyProtectorTests_" + Guid.NewGuid().ToString("N");

        public PrivprotSharedLog()
        {
            // xunit creates the collection fixture once, before the collection's first test, so
            // Initialize runs once for the whole collection.
            LogfileManager.Instance.Initialize(appName, "", LogLevel.INFO);
        }

        public void Dispose()
        {
            // This is the same folder CommonLoggingTests computes: application data plus the
            // application name.
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), appName);
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }
    }

    /// <summary>
    /// Encrypt, burn, mail, decrypt and secure delete: PrivacyProtector's wizard data and workers,
    /// filled and answered as the wizard pages do, over the native stand-in's encoder, decoder and
    /// delete, the disc-recorder stand-in and a mail program that keeps what it gets.
    /// </summary>
    [Collection("privprot_shared")]
    public class PrivacyProtectorWizardTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own folder.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "wizard tests " + Guid.NewGuid().ToString("N"));

        public PrivacyProtectorWizardTests()
        {
            Directory.CreateDirectory(Path.Combine(dir, "in", "sub"));
            File.WriteAllText(Path.Combine(dir, "in", "report.txt"), "report");
            File.WriteAllText(Path.Combine(dir, "in", "sub", "notes.txt"), "notes");
            NativeEnvironment.SetConfigFolder(Path.Combine(dir, "config"));
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        private string In(string name) { return Path.Combine(dir, "in", name); }
        private static Peru.Uri U(string path) { return Pathes.NativePathToUri(path); }

        private static void Run(CryptingBackgroundWorker worker, WizardBaseData data)
        {
            // as the status page answers the worker: cancelled once its abort button set IsAborted
            worker.GetCancel += () => data.IsAborted;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                worker.RunWorkerCompleted += (sender, e) => done.Set();
                // The wait gives up after 30 seconds, and the test then fails.
                worker.RunWorkerAsync();
                Assert.True(done.Wait(TimeSpan.FromSeconds(30)));
            }
        }

        /// <summary>An encrypt wizard up to its status page: selection, destination, password.</summary>
        private T Prepare<T>(T data, string destination, bool deleteOriginals, params string[] items) where T : EncryptionData
        {
            // The items are converted into Uris, the form the worker takes.
            data.SelectedItems = items.Select(item => U(In(item))).ToList();
            data.DestinationFolderUri = U(Path.Combine(dir, destination));
            // Collection must succeed before the name is made. With report.txt and sub selected,
            // the default name is "in.pprot", after the parent folder; with report.txt alone it is
            // "report.pprot".
            Assert.True(new FileCollectorBackgroundWorker(data).CollectFiles());
            data.AutoInitDefaultName();
            data.ResultPassword = "secret";
            data.DeleteOriginalFiles = deleteOriginals;
            return data;
        }

        private EncryptionData Encrypt(bool deleteOriginals, bool abort = false, string destination = "out")
        {
            // The selection is one file and one folder, so deleting the originals also has to
            // remove a folder.
            EncryptionData data = Prepare(new EncryptionData(Globals.REG_ENCRYPT_BASEKEY), destination, deleteOriginals, "report.txt", "sub");
            EncryptingBackgroundWorker worker = new EncryptingBackgroundWorker(data, false);
            // the user aborts as soon as the encoder runs
            if (abort)
                worker.UpdateStatus += (sender, type, v1, v2, text) => { data.IsAborted |= type == Statustype.st_BeginAction; return 0; };
            // When abort is set, the UpdateStatus handler above sets IsAborted at st_BeginAction,
            // and Run's GetCancel then answers true.
            Run(worker, data);
            return data;
        }

        [Fact]
        public void EncryptMakesAContainerOfTheSelectionAndDeletesTheOriginals()
        {
            EncryptionData data = Encrypt(true);

            // A successful encryption leaves a positive LastError.
            Assert.True(data.LastError > 0);
            // The container is named after the common parent folder of the selection, "in".
            Assert.Equal(Path.Combine(dir, "out", "in.pprot"), Pathes.UriToNativePath(data.DestinationUri));
            Assert.True(PPApp.Instance.IsEncryptedFile(data.DestinationUri));
            Assert.False(File.Exists(In("report.txt")));
            Assert.False(Directory.Exists(In("sub")));
        }

        [Fact]
        public void FailedOrAbortedEncryptionKeepsTheOriginals()
        {
            // Here the originals are to be deleted, but the job is aborted.
            EncryptionData aborted = Encrypt(true, true);
            Assert.Equal((int)LIB_PRIVACYPROTECTORMESSAGES.LIB_PP_E_USER_ABORTED, aborted.LastError);
            // An aborted run leaves no partial container.
            Assert.False(File.Exists(Pathes.UriToNativePath(aborted.DestinationUri)));
            Assert.True(File.Exists(In("report.txt")));
            Assert.True(File.Exists(In("sub/notes.txt")));

            // the container can't be written (its folder would lie inside a file)
            EncryptionData failed = Encrypt(true, false, "in/report.txt/out");
            Assert.True(failed.LastError < 0);
            Assert.True(File.Exists(In("report.txt")));
            Assert.True(File.Exists(In("sub/notes.txt")));

            // the mail job as well
            EncryptionMailData mailed = Prepare(new EncryptionMailData(Globals.REG_ENCRYPTMAIL_BASEKEY), "in/report.txt/out", true, "report.txt");
            // The mail job gets the same impossible destination and must likewise keep report.txt.
            Run(new EncryptingAndMailBackgroundWorker(mailed), mailed);
            Assert.True(mailed.LastError < 0);
            Assert.True(File.Exists(In("report.txt")));

            // Nothing is selected or collected, and the name is set directly.
            EncryptionData nothing = new EncryptionData(Globals.REG_ENCRYPT_BASEKEY);
            nothing.DestinationFolderUri = U(Path.Combine(dir, "out"));
            nothing.OutputFilename = "empty.pprot";
            nothing.DeleteOriginalFiles = true;
            string finished = null;
            EncryptingBackgroundWorker worker = new EncryptingBackgroundWorker(nothing, false);
            // Records the text sent with the st_FinishedEncoder status.
            worker.UpdateStatus += (sender, type, v1, v2, text) => { if (type == Statustype.st_FinishedEncoder) finished = text; return 0; };
            Run(worker, nothing);
            Assert.Equal((int)LIB_PRIVACYPROTECTORMESSAGES.LIB_PP_E_ENCODER_NOTHING_TO_ENCODE, nothing.LastError);
            Assert.Equal("Encryption finished with error.", finished);
            // A failed job leaves no empty container behind.
            Assert.False(File.Exists(Path.Combine(dir, "out", "empty.pprot")));
        }

        [Fact]
        public void DecryptRestoresTheFilesAndReportsAWrongPassword()
        {
            // The originals are deleted, so the restored files can only come from the container.
            EncryptionData encrypted = Encrypt(true);
            DecryptionData data = new DecryptionData(Globals.REG_DECRYPT_BASEKEY);
            data.SourceFileUri = encrypted.DestinationUri;
            data.DestinationFolderUri = U(Path.Combine(dir, "restored"));

            int asked = 0;
            data.ResultPassword = "wrong";
            DecryptingBackgroundWorker wrong = new DecryptingBackgroundWorker(data);
            // Asked once; answering with an empty string ends the run with a negative LastError.
            wrong.WrongPasswordHandler += (object sender, ref int result, ref int type, string file) => { asked++; return ""; };
            Run(wrong, data);
            Assert.Equal(1, asked);
            Assert.True(data.LastError < 0);
            // A wrong password must not create the destination folder.
            Assert.False(Directory.Exists(Path.Combine(dir, "restored")));

            // The same data, with the right password, goes to a new worker.
            data.ResultPassword = "secret";
            Run(new DecryptingBackgroundWorker(data), data);
            Assert.True(data.LastError >= 0);
            Assert.Equal("report", File.ReadAllText(Path.Combine(dir, "restored", "report.txt")));
            // The restored tree keeps the layout below the "in" folder, sub/notes.txt included.
            Assert.Equal("notes", File.ReadAllText(Path.Combine(dir, "restored", "sub", "notes.txt")));
        }

        [Fact]
        public void EncryptAndMailHandsTheContainerToTheMailProgram()
        {
            // the mail program: on Linux whatever xdg-open opens; here one that keeps the message
            if (OperatingSystem.IsWindows())
                return;
            string received = Path.Combine(dir, "received.eml"), bin = Path.Combine(dir, "bin"), path = Environment.GetEnvironmentVariable("PATH");
            Directory.CreateDirectory(bin);
            // The script writes to a ".part" file and then renames it, so the received file
            // appears whole and the loop below never reads half a message.
            File.WriteAllText(Path.Combine(bin, "xdg-open"), "#!/bin/sh\ncp \"$1\" \"" + received + ".part\" && mv \"" + received + ".part\" \"" + received + "\"\n");
            // Without the execute bit, the script cannot run as xdg-open.
            File.SetUnixFileMode(Path.Combine(bin, "xdg-open"), UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            // bin comes first on PATH, so the script is found before any xdg-open installed on the
            // system.
            Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
            try
            {
                EncryptionMailData data = Prepare(new EncryptionMailData(Globals.REG_ENCRYPTMAIL_BASEKEY), "out", false, "report.txt");
                data.RecipientString = "friend@example.org";
                data.SubjectString = "Report";
                Run(new EncryptingAndMailBackgroundWorker(data), data);

                // The mail job reports success as 0.
                Assert.Equal(0, data.LastError);
                // Waits up to 100 × 100 ms = 10 s, since the mail program can finish after the
                // worker has completed.
                for (int i = 0; i < 100 && !File.Exists(received); i++)
                    Thread.Sleep(100);
                string mail = File.ReadAllText(received);
                Assert.Contains("To: friend@example.org", mail);
                // The container's bytes must appear in the message as Base64 with line breaks.
                Assert.Contains(Convert.ToBase64String(File.ReadAllBytes(Pathes.UriToNativePath(data.DestinationUri)), Base64FormattingOptions.InsertLineBreaks), mail);

                // without a mail program the job ends with the mail error
                Environment.SetEnvironmentVariable("PATH", Path.Combine(dir, "none"));
                // The same data is sent again, now that PATH only names a folder that does not
                // exist.
                Run(new EncryptingAndMailBackgroundWorker(data), data);
                Assert.Equal((int)LIB_PRIVACYPROTECTORMESSAGES.LIB_PP_E_SENDING_MAIL, data.LastError);
            }
            finally
            {
                // PATH belongs to the whole process, so it is restored even when an assertion
                // fails.
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }

        [Fact]
        public void EncryptAndBurnWritesTheContainerToTheDisc()
        {
            // Both values are saved, because on Linux .NET puts local application data under
            // XDG_DATA_HOME and on Windows under LOCALAPPDATA.
            string data_home = Environment.GetEnvironmentVariable("XDG_DATA_HOME"), local = Environment.GetEnvironmentVariable("LOCALAPPDATA");
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(dir, "data"));
            Environment.SetEnvironmentVariable("LOCALAPPDATA", Path.Combine(dir, "data"));
            Directory.CreateDirectory(Path.Combine(dir, "data"));
            DriveItem drive = null;
            try
            {
                EncryptionBurnDiscData data = Prepare(new EncryptionBurnDiscData(Globals.REG_ENCRYPTTODISC_BASEKEY), "out", true, "report.txt");
                // The second argument is true here. The originals stay for now; they are deleted
                // only after the burn.
                Run(new EncryptingBackgroundWorker(data, true), data);
                Assert.True(File.Exists(In("report.txt")));

                Assert.True(AdavDriveHelper.IsRecorderInstalled());
                // Takes drive 0 and waits up to 10 s while it is still loading.
                drive = new DriveItem(Adav2.Interop.ADAV.GetDrive(0), data.driveOkCheck, true);
                for (int i = 0; i < 100 && drive.IsLoading; i++)
                    Thread.Sleep(100);
                Assert.True(drive.IsDiscOk);
                data.SelectedDestinationDrive = drive;
                data.UpdateFilesToBurnData();
                data.DeleteAfterBurn = true;
                // The container's bytes are read before the burn, because DeleteAfterBurn removes
                // the file.
                string container = Pathes.UriToNativePath(data.DestinationUri);
                byte[] bytes = File.ReadAllBytes(container);

                // This worker is not a CryptingBackgroundWorker, so Run cannot take it, and the
                // test waits for it directly.
                BurnDataDiscWorker burn = new BurnDataDiscWorker(data);
                using (ManualResetEventSlim done = new ManualResetEventSlim())
                {
                    burn.RunWorkerCompleted += (sender, e) => done.Set();
                    burn.RunWorkerAsync();
                    Assert.True(done.Wait(TimeSpan.FromSeconds(30)));
                }
                Assert.Equal(0, data.LastError);
                // The disc, at drive.Path, holds an identical copy named after the selected file.
                Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(drive.Path, "report.pprot")));
                Assert.False(File.Exists(container));
                Assert.False(File.Exists(In("report.txt")));
            }
            finally
            {
                // The drive is disposed in finally, even when an assertion fails.
                if (drive != null)
                    drive.Dispose();
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", data_home);
                Environment.SetEnvironmentVariable("LOCALAPPDATA", local);
            }
        }

        [Fact]
        public void SecureDeleteRemovesTheSelectedFilesAndFoldersAndCountsThemForTheStartPage()
        {
            DeleteFileData data = new DeleteFileData(Globals.REG_DELETEFILE_BASEKEY);
            data.SelectedItems = new List<Peru.Uri> { U(In("report.txt")), U(In("sub")) };
            // This wiping case has to delete a folder and its contents as well as a single file.
            data.WipeFilesChecked = true;
            Run(new DeleteFilesBackgroundWorker(data), data);

            Assert.Equal(0, data.LastError);
            // Both the file and the folder sub are gone, which leaves "in" empty.
            Assert.Equal(new string[0], Directory.GetFileSystemEntries(Path.Combine(dir, "in")));

            // the start page's statistics, and their reset on the settings page
            StatisticsManager statistics = new StatisticsManager();
            // Two files, 6 + 5 = 11 bytes.
            Assert.Equal(2, statistics.GetFileCountValue(StatisticsManager.StatisticType.st_delete_files));
            Assert.Equal(11, statistics.GetDataSizeValue(StatisticsManager.StatisticType.st_delete_files));
            Assert.True(statistics.HasStatistics());
            statistics.ResetStatistic();
            Assert.Equal(0, statistics.GetFileCountValue(StatisticsManager.StatisticType.st_delete_files));
            Assert.Equal(0, statistics.GetDataSizeValue(StatisticsManager.StatisticType.st_delete_files));
            Assert.False(statistics.HasStatistics());
        }

        [Fact]
        public void FileCollectorSortsKeyEncryptedAndPlainFilesAndStopsWhenAsked()
        {
            // Encrypts without deleting, so the originals are still there to collect.
            EncryptionData encrypted = Encrypt(false);
            // The collection now sees an encrypted container inside sub and a key file inside
            // "in".
            File.Copy(Pathes.UriToNativePath(encrypted.DestinationUri), In("sub/old.pprot"));
            File.WriteAllText(In(Globals.PasswordFilename), "key");

            DeleteFileData data = new DeleteFileData("");
            // Selection: a plain file, a folder holding notes.txt and old.pprot, the key file, and
            // a system file.
            data.SelectedItems = new List<Peru.Uri> { U(In("report.txt")), U(In("sub")), U(In(Globals.PasswordFilename)), U("/etc/passwd") };
            new FileCollectorBackgroundWorker(data).CollectFiles();
            // Only the two plain files count as OK, with 6 + 5 = 11 bytes. sub counts as one
            // folder, and each other kind has one entry.
            Assert.Equal(new[] { In("report.txt"), In("sub/notes.txt") }, data.GetOutputFileListOk().Select(Pathes.UriToNativePath));
            Assert.Equal(11, data.GetOutputFileListOkSize());
            Assert.Equal(1, data.GetOutputFolderListOkCount());
            Assert.Equal(1, data.GetOutputFileListEncryptedCount());
            Assert.Equal(1, data.GetOutputFileListKeyFilesCount());
            Assert.Equal(1, data.GetOutputFileListOsCount());
            // BaseUri is the "in" folder; the trailing slash is trimmed before comparing.
            Assert.Equal(U(Path.Combine(dir, "in")).ToString(), data.BaseUri.ToString().TrimEnd('/'));

            // the delete wizard collects encrypted files; key files join on request
            data.AllowCollectEncryptedFiles = true;
            FileCollectorBackgroundWorker collector = new FileCollectorBackgroundWorker(data);
            collector.UpdateStatusHandler += (sender, count, size) => !data.IsAborted;
            collector.CollectFiles();
            data.TransferKeyFilesToNormalFiles();
            // Moving the key files over gives report.txt, notes.txt, old.pprot and the key file: 4
            // in all.
            Assert.Equal(4, data.GetOutputFileListOkCount());
            Assert.Equal(0, data.GetOutputFileListKeyFilesCount());

            // a status handler that answers false (the page's abort) stops the collection
            collector.UpdateStatusHandler += (sender, count, size) => false;
            // Both handlers are now subscribed. A multicast delegate returns the last handler's
            // result, so the one answering false decides.
            Assert.False(collector.CollectFiles());
            // The collector sets IsAborted when it stops.
            Assert.True(data.IsAborted);
        }

        [Fact]
        public void ContainerNameFollowsTheSelectionAndTheSelfExtractOption()
        {
            EncryptionData data = new EncryptionData("");
            data.SelectedItems = new List<Peru.Uri> { U(In("report.txt")) };
            data.AutoInitDefaultName();
            Assert.Equal("report.pprot", data.OutputFilename);

            data.AutocorrectFileName(true, true);
            // With both options on, ".pprot" becomes ".exe".
            Assert.Equal("report.exe", data.OutputFilename);
            data.OutputFilename = "box.pprot.exe.PPROT";
            // All three extensions are stripped, whatever their case.
            Assert.Equal("box", data.RemoveAllPPRelatedExtensions(data.OutputFilename));
            data.AutocorrectFileName(false, false);
            Assert.Equal("box.pprot", data.OutputFilename);

            // a name of extensions only is no name: nothing to encrypt into
            data.OutputFilename = ".pprot";
            data.DestinationFolderUri = U(dir);
            // One collected file, 6 bytes, so the only thing left to block encryption is the name.
            data.AddOutputFileOk(U(In("report.txt")), 6);
            Assert.False(data.CheckEncryptionPossible());
            // Makes the default name again from SelectedItems, and that name makes encryption
            // possible.
            data.AutoInitDefaultName();
            Assert.Equal("report.pprot", data.OutputFilename);
            Assert.True(data.CheckEncryptionPossible());
        }
    }
}

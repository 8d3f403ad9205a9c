using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using PrivacyProtector.Interop.classes;
using PrivacyProtector.Interop.classes.tasks;
using Xunit;

namespace Tests
{
    /// <summary>
    /// 003's classes as 002 calls them, over the stand-in for privprot_shared.dll that the tests'
    /// build puts next to them (libprivprot_shared.dll.so on Linux). 003 keeps its handlers in
    /// static slots, so these tests run one after the other.
    /// </summary>
    [Collection("privprot_shared")]
    public class InteropTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "interop tests " + Guid.NewGuid().ToString("N"));

        public InteropTests()
        {
            Directory.CreateDirectory(dir);
            NativeEnvironment.SetConfigFolder(Path.Combine(dir, "config"));
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        private string NewFile(string relative, string text)
        {
            string path = Path.Combine(dir, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        private static Peru.Uri U(string path)
        {
            return Peru.Pathes.NativePathToUri(path);
        }

        /// <summary>Every callback that 003 hands on, as 002's workers implement them.</summary>
        private class Handler : IShowMessageHandler, IStatusProgressMessagehandler, IGetCancelMessageHandler, IAdminTaskCallbackMessageHandler,
            IWrongPasswordHandler, IDeleteProgressHandler, IUpdateStateMessageHandler, ICleanCallbackMessageHandler
        {
            public string RetryPassword;
            public int WrongPasswordCalls;
            public List<AdminTask> Tasks = new List<AdminTask>();
            public List<DeleteStatustype> DeleteStates = new List<DeleteStatustype>();
            public Dictionary<int, string> Scanned = new Dictionary<int, string>();
            public HashSet<int> Confirmed = new HashSet<int>();
            public Dictionary<int, CleanerResult> Results = new Dictionary<int, CleanerResult>();

            public int showMessage(int nButtonType, string sText1, string sText2, int nAdditionalParams) { return 0; }
            public int handleStatusProgressMessage(Statustype nType, double fValue1, double fValue2, string sText) { return 0; }
            public bool getCancel() { return false; }
            public void HandleTask(AdminTask task) { Tasks.Add(task); }

            public string handleWrongPassword(ref int nResult, ref int nPasswordType, string sFileInArchive)
            {
                WrongPasswordCalls++;
                if (RetryPassword == null)
                    return "";
                nResult = 1;
                return RetryPassword;
            }

            public int UpdateDeletionProgress(DeleteStatustype state, string sActualFileName, double fValue)
            {
                DeleteStates.Add(state);
                return 0;
            }

            public int UpdateObjectProgressState(CleanerState state, int nUniqueId, string sText, double fValue, int nCount)
            {
                if (state == CleanerState.cs_NewObjectScan)
                    Scanned[nUniqueId] = sText;
                return 0;
            }

            public bool IsObjectCleanEnabled(int nUniqueId) { return Confirmed.Contains(nUniqueId); }

            public int UpdateObjectCleanState(int nUniqueId, CleanerResult nResult)
            {
                Results[nUniqueId] = nResult;
                return 0;
            }
        }

        [Fact]
        public void SettingsKeepTheValuesStored()
        {
            PPApp app = PPApp.Instance;
            app.StoreString("language", "de-DE");
            app.StoreInt("windowWidth", -1024);
            app.StoreInt64("bytesEncrypted", 5000000000L);
            app.StoreSystemString("installPath", "C:\\Program Files\\a=b");

            Assert.Equal("de-DE", app.LoadString("language", "en-US"));
            Assert.Equal(-1024, app.LoadInt("windowWidth", 0));
            Assert.Equal(5000000000L, app.LoadInt64("bytesEncrypted", 0));
            Assert.Equal("C:\\Program Files\\a=b", app.LoadSystemString("installPath", ""));
            Assert.Equal(7L, app.LoadInt64("neverStored", 7));
            Assert.True(File.Exists(Path.Combine(dir, "config", "PrivacyProtector", "settings.txt")));
        }

        [Fact]
        public void FeaturesAreAllEnabled()
        {
            PPApp.FeaturesStruct f = PPApp.Instance.Features;
            Assert.Equal(11, f.nStructSize);
            Assert.Equal(new byte[] { 1, 1, 1, 1, 1, 1, 1 }, new[] { f.bEnableEncrypt, f.bEnableEncryptAndBurn, f.bEnableEncryptAndMail,
                f.bEnableDecrpt, f.bEnableSecureDelete, f.bEnableSecurityKey, f.bEnableCleanSystem });
        }

        private string Encrypt(string password, params string[] files)
        {
            string container = Path.Combine(dir, "out", "data." + PPApp.Instance.GetFileExtensionSave());
            Handler h = new Handler();
            using (PPEncoderObject encoder = PPApp.Instance.CreateEncoderObject())
            {
                Assert.True(encoder.Init(h, h, h, h) >= 0);
                Assert.True(encoder.StartTask(U(container), false, false, false) > 0);
                Assert.True(encoder.SetPassword(password, PPEncoderObject.PassType.ptString) > 0);
                Assert.True(encoder.SetBaseFolder(U(Path.Combine(dir, "in"))) > 0);
                foreach (string file in files)
                    Assert.True(encoder.AddFile(U(file)) > 0);
                Assert.True(encoder.DoTask() >= 1);
                encoder.DeInit();
            }
            return container;
        }

        private int Decrypt(string container, string password, string destination, Handler h)
        {
            using (PPDecoderObject decoder = PPApp.Instance.CreateDecoderObject())
            {
                Assert.True(decoder.Init(h, h, h, h, h) >= 0);
                return decoder.DoTask(U(container), password, PPEncoderObject.PassType.ptString, U(destination));
            }
        }

        [Fact]
        public void EncryptedFilesDecryptToTheSameBytes()
        {
            string a = NewFile("in/a.txt", "first file");
            string b = Path.Combine(dir, "in", "sub folder", "b.bin");
            Directory.CreateDirectory(Path.GetDirectoryName(b));
            File.WriteAllBytes(b, Enumerable.Range(0, 200000).Select(i => (byte)(i * 7)).ToArray());

            string container = Encrypt("Secret-42", a, b);
            Assert.True(PPApp.Instance.IsEncryptedFile(U(container)));
            Assert.DoesNotContain("first file", File.ReadAllText(container));

            string dest = Path.Combine(dir, "decrypted");
            Assert.True(Decrypt(container, "Secret-42", dest, new Handler()) >= 0);
            Assert.Equal(File.ReadAllBytes(a), File.ReadAllBytes(Path.Combine(dest, "a.txt")));
            Assert.Equal(File.ReadAllBytes(b), File.ReadAllBytes(Path.Combine(dest, "sub folder", "b.bin")));
        }

        [Fact]
        public void WrongPasswordGoesToTheHandler()
        {
            string container = Encrypt("right", NewFile("in/a.txt", "text"));
            string dest = Path.Combine(dir, "decrypted");

            // the handler gives up: nothing is written
            Handler refuse = new Handler();
            Assert.True(Decrypt(container, "wrong", dest, refuse) < 0);
            Assert.Equal(1, refuse.WrongPasswordCalls);
            Assert.False(Directory.Exists(dest));

            // the handler answers with the right password: the files are written
            Handler retry = new Handler { RetryPassword = "right" };
            Assert.True(Decrypt(container, "wrong", dest, retry) >= 0);
            Assert.Equal(1, retry.WrongPasswordCalls);
            Assert.Equal("text", File.ReadAllText(Path.Combine(dest, "a.txt")));
        }

        [Fact]
        public void SecureDeleteWipesFilesAndRemovesTheFolder()
        {
            string folder = Path.Combine(dir, "in");
            string a = NewFile("in/a.txt", "secret");
            string b = NewFile("in/b.txt", "");
            Handler h = new Handler();

            // as 002's encrypting worker: the files with wiping, then their folder
            Assert.True(PPApp.Instance.HandleDeleteFile(U(a), true, false, h) >= 0);
            Assert.True(PPApp.Instance.HandleDeleteFile(U(b), true, false, h) >= 0);
            Assert.True(PPApp.Instance.HandleDeleteFolder1(U(folder), false, true, false, h) >= 0);
            Assert.False(File.Exists(a));
            Assert.False(Directory.Exists(folder));
            Assert.Contains(DeleteStatustype.dst_wipe, h.DeleteStates);
            Assert.Contains(DeleteStatustype.dst_delete, h.DeleteStates);
        }

        [Fact]
        public void ScanReportsTheFilesAndCleanDeletesTheConfirmedOnes()
        {
            string[] files = { NewFile("temp/1.tmp", "1"), NewFile("temp/2.tmp", "2"), NewFile("temp/3.tmp", "3") };
            Directory.CreateDirectory(Path.Combine(dir, "temp", "a folder"));
            NativeEnvironment.Set("PRIVPROT_CLEANER_FOLDER", Path.Combine(dir, "temp"));
            PPCleanerAppObject cleaner = PPApp.Instance.CreateCleanerAppObject();
            Handler h = new Handler();

            Assert.Equal(3, cleaner.DoScan(h));
            Assert.Equal(files.OrderBy(f => f), h.Scanned.Values.Select(Path.GetFullPath).OrderBy(f => f));

            int keep = h.Scanned.Single(s => s.Value.EndsWith("2.tmp")).Key;
            h.Confirmed.UnionWith(h.Scanned.Keys.Where(id => id != keep));
            int nDeleted = 0;
            Assert.True(cleaner.DoClean(h, h, h, ref nDeleted) >= 0);
            Assert.Equal(2, nDeleted);
            Assert.Equal(new[] { false, true, false }, files.Select(File.Exists));
            Assert.All(h.Confirmed, id => Assert.Equal(CleanerResult.cr_ok, h.Results[id]));
            Assert.False(h.Results.ContainsKey(keep));
        }

        [Fact]
        public void RunAdminTasksDeletesTheFiles()
        {
            string a = NewFile("a.txt", "a");
            List<AdminTask> tasks = new List<AdminTask> { new FileDeletionTask(U(a)) };
            Assert.Equal(0, PPAdminTools.RunAdminTasks(tasks));
            Assert.False(File.Exists(a));
        }

        [Fact]
        public void RunAdminTasksFailsBelowZeroAndRunsTheRest()
        {
            string full = Path.GetDirectoryName(NewFile("full/a.txt", "a"));
            string b = NewFile("b.txt", "b");
            List<AdminTask> tasks = new List<AdminTask> { new FileDeletionTask(U(full)), new FileDeletionTask(U(b)) };
            Assert.True(PPAdminTools.RunAdminTasks(tasks) < 0);
            Assert.True(Directory.Exists(full));
            Assert.False(File.Exists(b));
        }
    }
}

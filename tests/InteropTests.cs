using System;
using System.Collections.Generic;
using System.IO;
using PrivacyProtector.Interop.classes;
using PrivacyProtector.Interop.classes.tasks;
using Xunit;

namespace Tests
{
    /// <summary>
    /// PrivacyProtector.Interop's classes as PrivacyProtector calls them, over the stand-in for
    /// privprot_shared.dll that the tests' build puts next to them (libprivprot_shared.dll.so on
    /// Linux). The stand-in's settings folder is set for the whole process, so these tests run one
    /// after the other.
    /// </summary>
    [Collection("privprot_shared")]
    public class InteropTests : IDisposable
    {
        /// <summary>
        /// The folder name contains spaces, so every path passed through U contains them as well.
        /// </summary>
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

        [Fact]
        public void SettingsKeepTheValuesStored()
        {
            PPApp app = PPApp.Instance;
            // The values cover a negative int, an Int64 above the Int32 maximum (5,000,000,000 is
            // more than 2,147,483,647), and a system string with backslashes and '='.
            app.StoreString("language", "de-DE");
            app.StoreInt("windowWidth", -1024);
            app.StoreInt64("bytesEncrypted", 5000000000L);
            app.StoreSystemString("installPath", "C:\\Program Files\\a=b");

            Assert.Equal("de-DE", app.LoadString("language", "en-US"));
            Assert.Equal(-1024, app.LoadInt("windowWidth", 0));
            Assert.Equal(5000000000L, app.LoadInt64("bytesEncrypted", 0));
            Assert.Equal("C:\\Program Files\\a=b", app.LoadSystemString("installPath", ""));
            // A key that was never stored returns the given default, here 7.
            Assert.Equal(7L, app.LoadInt64("neverStored", 7));
        }

        [Fact]
        public void RunAdminTasksDeletesTheFiles()
        {
            string a = NewFile("a.txt", "a");
            List<AdminTask> tasks = new List<AdminTask> { new FileDeletionTask(U(a)) };
            // A run in which every task succeeds returns 0.
            Assert.Equal(0, PPAdminTools.RunAdminTasks(tasks));
            Assert.False(File.Exists(a));
        }

        [Fact]
        public void RunAdminTasksFailsBelowZeroAndRunsTheRest()
        {
            // full is the folder that holds a.txt. Deleting this folder that still has a file in
            // it is the task expected to fail.
            string full = Path.GetDirectoryName(NewFile("full/a.txt", "a"));
            string b = NewFile("b.txt", "b");
            List<AdminTask> tasks = new List<AdminTask> { new FileDeletionTask(U(full)), new FileDeletionTask(U(b)) };
            // The first task fails and the whole run goes below zero, yet the next task still
            // runs, so b.txt is gone.
            Assert.True(PPAdminTools.RunAdminTasks(tasks) < 0);
            Assert.True(Directory.Exists(full));
            Assert.False(File.Exists(b));
        }
    }
}

/*
 * Tests Common's process-wide LogfileManager and the wizard's AnnotationOverrideHandler. Each
 * logging test calls Initialize with its own application name, so its log goes into a fresh folder
 * under the roaming application data folder, and Dispose deletes that folder afterwards. The tests
 * check four things: the log level, the names of the logger entries, the list of log and crash
 * files, and that logging keeps going when the log folder is gone. The annotation tests use a
 * small wizard page whose properties carry button attributes and read them back through the
 * handler.
 */
using System;
using System.IO;
using System.Linq;
using Common;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using Common.Wizard;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Common's logging as AshApplication and the programs use it. LogfileManager is one instance
    /// per process, so these tests run one after the other.
    /// </summary>
    [Collection("LogfileManager")]
    public class CommonLoggingTests : IDisposable
    {
        /// <summary>
        /// xunit builds a new instance for each test, so every test gets its own name and its own
        /// log folder, even though all of them share the one manager.
        /// </summary>
        private readonly string appName = "CommonTests_" + Guid.NewGuid().ToString("N");

        /// <summary>
        /// The folder where LogfileManager is expected to write for this name; the first test
        /// asserts that the log path starts with it.
        /// </summary>
        private string LogFolder
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), appName); }
        }

        public void Dispose()
        {
            // The check is needed because the test for unwritable entries has already deleted this
            // folder.
            if (Directory.Exists(LogFolder))
                Directory.Delete(LogFolder, true);
        }

        /// <summary>
        /// Single with the ".log" filter throws if there is no .log file in the list or more than
        /// one. It still passes while a crash file is listed, because the crash test relies on
        /// crash file names not ending in ".log".
        /// </summary>
        private static string ActualLogText()
        {
            return File.ReadAllText(LogfileManager.Instance.ActualLogAndAllCrashes().Single(f => f.EndsWith(".log")));
        }

        [Fact]
        public void LoggerTakenBeforeInitializeWritesIntoTheLogFileAfterIt()
        {
            // The logger is taken before Initialize, so the assertion below shows that it writes
            // to the log set up afterwards. It is named after the calling class, written as its
            // full type name followed by ": ".
            ILog log = LogfileManager.Instance.GetCurrentClassLogger();

            LogfileManager.Instance.Initialize(appName, "", LogLevel.INFO);
            log.Info("started after initialize");
            // This is a Debug entry under level INFO, so it must not show up in the text.
            log.Debug("too verbose for INFO");

            string text = ActualLogText();
            Assert.Contains(typeof(CommonLoggingTests).FullName + ": started after initialize", text);
            Assert.DoesNotContain("too verbose", text);
            // Single without a filter passes only because nothing but the one current log exists
            // straight after Initialize.
            Assert.StartsWith(LogFolder, LogfileManager.Instance.ActualLogAndAllCrashes().Single());
        }

        [Fact]
        public void CrashFilesAreListedAndCleanedUpButTheActualLogStays()
        {
            LogfileManager.Instance.Initialize(appName, "", LogLevel.INFO);
            // An entry is written first so that the current log file exists before any crash file
            // is counted.
            LogfileManager.Instance.GetLog("start").Info("actual log");
            Assert.False(LogfileManager.Instance.HasCrashes());

            // what the native modules write into the names they were handed
            string crash = LogfileManager.Instance.CreateCrashlogFilenameForLibrary("peru.dll");
            // The manager only hands out names here. The test itself writes the files, as a native
            // module would.
            string moduleLog = LogfileManager.Instance.CreateLogFilenameForModule("shareddll_log");
            File.WriteAllText(crash, "crash");
            File.WriteAllText(moduleLog, "module log");

            Assert.True(LogfileManager.Instance.HasCrashes());
            string[] actual = LogfileManager.Instance.ActualLogAndAllCrashes();
            // Two entries, the current log and the crash file. The module log belongs only to the
            // full list, which has three entries: log, module log and crash.
            Assert.Equal(2, actual.Length);
            Assert.Contains(crash, actual);
            Assert.DoesNotContain(moduleLog, actual);
            Assert.Equal(3, LogfileManager.Instance.AllLogsAndAllCrashes().Length);

            // The cleanup removes the crash file and the module log but keeps the current log, as
            // the assertions after it show.
            LogfileManager.Instance.CleanupLastCrashes();

            Assert.False(LogfileManager.Instance.HasCrashes());
            Assert.False(File.Exists(moduleLog));
            Assert.Contains("actual log", ActualLogText());
        }

        [Fact]
        public void AnEntryThatCantBeWrittenIsDroppedWithoutThrowing()
        {
            LogfileManager.Instance.Initialize(appName, "", LogLevel.INFO);
            // The folder is deleted after Initialize, so the next entries have nowhere to go.
            Directory.Delete(LogFolder, true);

            // Neither call may throw. The test passes simply by getting past both calls.
            LogfileManager.Instance.GetLog("worker").Info("log folder gone");
            LogfileManager.Instance.LogException(new InvalidOperationException("still running"));

            // Logging does not create the folder again.
            Assert.False(Directory.Exists(LogFolder));
        }

        [Fact]
        public void ExceptionIsLoggedWithItsInnerException()
        {
            // The level is ERROR here, and LogException still writes at this level.
            LogfileManager.Instance.Initialize(appName, "", LogLevel.ERROR);
            var exception = new InvalidOperationException("outer failure", new ArgumentException("inner cause"));

            LogfileManager.Instance.LogException(exception);

            string text = ActualLogText();
            // The outer exception and its inner exception each get a "Type:" line and a "Message:"
            // line.
            Assert.Contains("Type: System.InvalidOperationException", text);
            Assert.Contains("Message: outer failure", text);
            Assert.Contains("Type: System.ArgumentException", text);
            Assert.Contains("Message: inner cause", text);
        }
    }

    /// <summary>
    /// The handler finds the page property tagged for a button type and reads its value.
    /// </summary>
    public class AnnotationOverrideHandlerTests
    {
        /// <summary>
        /// The navigation members and the help topic are trivial. Only the attributed properties
        /// matter to the handler.
        /// </summary>
        private class Page : IWizardPage
        {
            public IWizardPage Next { get; set; }
            public IWizardPage Prev { get; set; }
            public bool CanLeavePage(bool nextPage) { return true; }
            public void OnEnter(bool nextPage) { }
            public void OnEntered(bool nextPage) { }
            public void OnLeave(bool nextPage) { }
            public string HelpTopic { get { return "topic"; } }

            [PageButtonCaptionOverride(PageButtonCaptionOverride.PageButtonTypeEnum.ButtonNext)]
            public string NextCaption { get { return "Encrypt"; } }

            /// <summary>
            /// One property carries two attributes, so it answers for both Prev and Abort.
            /// </summary>
            [PageButtonEnableOverride(PageButtonEnableOverride.PageButtonTypeEnum.ButtonPrev)]
            [PageButtonEnableOverride(PageButtonEnableOverride.PageButtonTypeEnum.ButtonAbort)]
            public bool PrevAndAbortEnabled { get { return false; } }

            /// <summary>
            /// This property is tagged for Help but returns a string, so the handler must ignore
            /// it.
            /// </summary>
            [PageButtonEnableOverride(PageButtonEnableOverride.PageButtonTypeEnum.ButtonHelp)]
            public string NotABool { get { return "yes"; } }
        }

        [Fact]
        public void CaptionOverrideIsReadFromTheTaggedPropertyAndEmptyWithoutOne()
        {
            var page = new Page();

            Assert.Equal("Encrypt", AnnotationOverrideHandler.TryGetOverrideButtonCaption(page, PageButtonCaptionOverride.PageButtonTypeEnum.ButtonNext));
            Assert.Equal(string.Empty, AnnotationOverrideHandler.TryGetOverrideButtonCaption(page, PageButtonCaptionOverride.PageButtonTypeEnum.ButtonPrev));
            // A null page gives an empty string, the same result as an untagged button.
            Assert.Equal(string.Empty, AnnotationOverrideHandler.TryGetOverrideButtonCaption(null, PageButtonCaptionOverride.PageButtonTypeEnum.ButtonNext));
        }

        [Fact]
        public void EnableOverrideSetsTheValueOnlyForTaggedBoolProperties()
        {
            var page = new Page();
            // Every flag starts as true, so a false afterwards proves that the override wrote it,
            // and a true shows that nothing was written.
            bool prev = true, abort = true, next = true, help = true;

            // The return value tells whether an override applied. Next has no tag, and the Help
            // tag sits on a property that is not bool.
            Assert.True(AnnotationOverrideHandler.TryGetOverrideButtonEnabled(page, PageButtonEnableOverride.PageButtonTypeEnum.ButtonPrev, ref prev));
            Assert.True(AnnotationOverrideHandler.TryGetOverrideButtonEnabled(page, PageButtonEnableOverride.PageButtonTypeEnum.ButtonAbort, ref abort));
            Assert.False(AnnotationOverrideHandler.TryGetOverrideButtonEnabled(page, PageButtonEnableOverride.PageButtonTypeEnum.ButtonNext, ref next));
            Assert.False(AnnotationOverrideHandler.TryGetOverrideButtonEnabled(page, PageButtonEnableOverride.PageButtonTypeEnum.ButtonHelp, ref help));

            Assert.False(prev);
            Assert.False(abort);
            Assert.True(next);
            Assert.True(help);
        }
    }
}

namespace Common
{
    using System.Windows;
    using System.Windows.Threading;

    using System;
    using System.IO;
    using System.Linq;
    using System.Windows.Media.Imaging;
    using System.Runtime.InteropServices;
    using System.Reflection;
    using Common.Logging.Classes;
    using Ash_Lang2.Interop;
    using Ash_Lang2;
    using LangID2.Interop;
    using Common.Logging.Interfaces;
    using System.Windows.Markup;

    /// <summary>
    /// Represents the subclassed application in a WPF environment
    /// 
    /// Handles:
    ///     -command line switches
    ///     -exception handling
    ///     -library subclassing
    ///     -logging
    /// </summary>
    public class AshApplication : Application
    {
        //----------------------------------------------
        // events
        //----------------------------------------------

        public delegate bool AshStartupEventHandler(object sender, System.Windows.StartupEventArgs e);
        /// <summary>
        /// Returning false from either event ends the process with exit code 0. With several
        /// handlers attached, only the last one's return value counts. Both events are raised with
        /// a null sender.
        /// </summary>
        public event AshStartupEventHandler BeforeStartup;
        public event AshStartupEventHandler AfterStartup;

        //----------------------------------------------
        // formerly members of BaseApplication
        //----------------------------------------------

        public AshApplication()
            : base()
        {
            // nothing to do
        }

        public AshApplication(Common.Classes.Features features)
            : this()
        {
            Features = features;
        }

        public Common.Classes.Features Features { get; private set; }

        /// <summary>
        /// The startup order is: exit switch, decoder check, BeforeStartup, logging, exception
        /// handlers, crash handler, AfterStartup. The handlers are added only after logging is set
        /// up, so anything thrown earlier, including in BeforeStartup, is not logged by them.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // check for forced closing of application
            if (e.Args != null)
            {
                // The match is exact and case-sensitive. The process exits before the decoder
                // check and every later step.
                if (e.Args.Contains("/exit") || e.Args.Contains("-exit"))
                {
                    // find all processes with the loader exe name that is not this one
                    Util.FindAndKillProcess(this.ExeName);

                    // then close
                    Environment.Exit(0);
                }
            }



            // *** 
            // *** Control that image components are working
            // ***
            // *** Reason: There are several bitmap codec packs.
            // *** Some remove some image decoders.
            // *** We think there is no need for applications to be compatible with such image codecs.
            try
            {
                // The three images are never used; only whether creating them throws matters. Any
                // exception ends the application.
                var itest_png = new BitmapImage(new System.Uri("pack://application:,,,/Common;component/Resources/ImageLoadingTestPng_1616.png"));
                var itest_bmp = new BitmapImage(new System.Uri("pack://application:,,,/Common;component/Resources/ImageLoadingTestBmp_1616.bmp"));
                var itest_jpg = new BitmapImage(new System.Uri("pack://application:,,,/Common;component/Resources/ImageLoadingTestJpg_1616.jpg"));
            }
            catch (Exception)
            {
                {
                    string s;
                    string ubase = System.IO.Directory.GetParent(System.Reflection.Assembly.GetExecutingAssembly().Location).FullName;
                    // The language files are read from a lang folder beside the assembly holding
                    // this class, because this runs before BeforeStartup.
                    string ulang = System.IO.Path.Combine(ubase, "lang\\");

                    AshLangManager.Add(ulang, "CommonCS-", "CommonCS");
                    AshLangManager.CurrentLanguage = LanguageID.SystemLanguageID;

                    s = "Error loading image from resource. This might result from using a third-party image codec pack.";
                    s = Lang._("Common.Ashapplication.ErrorLoadingImages.message", s);

                    MessageBox.Show(s, Lang._("Common.Ashapplication.ErrorLoadingImages.caption", "Cannot start application"), MessageBoxButton.OK, MessageBoxImage.Hand);

                    // The exit code is 0 even on this failure, and the return is not reached.
                    Environment.Exit(0);
                    return;
                }
            }





            if (BeforeStartup != null)
                if (!BeforeStartup.Invoke(null, e))
                {
                    Environment.Exit(0);
                    return;
                }

            // --> now we initialize our library
            Peru.AllocationTracker.Instance.Init();

            // init debuglog file
            string exeName = Util.GetFilenameFromUri(Peru.System.GetMainExecutableFile());
            LogfileManager.Instance.Initialize(exeName, "", LogLevel.INFO);



            // register exception handlers
            DispatcherUnhandledException += new DispatcherUnhandledExceptionEventHandler(AshApplication_DispatcherUnhandledException);
            // This handler only logs; the dispatcher handler also shows a message.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);


            // library initialization

            string crashlogFilename = LogfileManager.Instance.CreateCrashlogFilenameForLibrary("peru.dll");
            Peru.CrashHandler.init(
                crashlogFilename,                // crash log filename for peru.dll
                "peru.dll",                     // executable name of library
                "");


            if (AfterStartup != null)
                if (!AfterStartup.Invoke(null, e))
                {
                    Environment.Exit(0);
                    return;
                }
        }


        /// <summary>
        /// creates the crash log filename for the given library module
        /// </summary>
        public string CreateCrashlogFilenameForLibrary(string sModuleName)
        {
            return LogfileManager.Instance.CreateCrashlogFilenameForLibrary(sModuleName);
        }

        /// <summary>
        /// creates the log filename for the given library module
        /// </summary>
        public string CreateLogFilenameForModule(string sModuleName)
        {
            return LogfileManager.Instance.CreateLogFilenameForModule(sModuleName);
        }

        /// <summary>
        /// tells whether crash logs exist
        /// </summary>
        /// <returns></returns>
        public bool HasCrashLogs()
        {
            return LogfileManager.Instance.HasCrashes();
        }

        /// <summary>
        /// returns the actual log file and all crash log files
        /// </summary>
        /// <returns></returns>
        public string[] GetLogFileList_ActualLogAndAllCrashes()
        {
            return LogfileManager.Instance.ActualLogAndAllCrashes();
        }

        /// <summary>
        /// returns all log files and all crash log files
        /// </summary>
        /// <returns></returns>
        public string[] GetLogFileList_AllLogsAndAllCrashes()
        {
            return LogfileManager.Instance.AllLogsAndAllCrashes();
        }

        /// <summary>
        /// if called all log files will be deleted except the actual one
        /// this function should be called before any thread is running
        /// </summary>
        public void CleanupLastCrashes()
        {
            LogfileManager.Instance.CleanupLastCrashes();
        }

        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, Flags = System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode)]
        public void DoEvents()
        {
            // this guarantees that frame finishes processing at input idle
            DispatcherFrame frame = new DispatcherFrame();
            // The callback is queued at Background priority, below input and rendering. The nested
            // loop in PushFrame therefore first works off everything pending at higher priority,
            // and handlers may run re-entrantly inside this call.
            Dispatcher.CurrentDispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Background, new DispatcherOperationCallback(ExitFrame), frame);
            Dispatcher.PushFrame(frame);
        }

        public object ExitFrame(object f)
        {
            ((DispatcherFrame)f).Continue = false;
            return null;
        }


        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if (Application.Current == null) // shutdown was called before??
                return;

            if (LogfileManager.Instance != null)
            {
                if (e.ExceptionObject is Exception)
                    LogfileManager.Instance.LogException((Exception)e.ExceptionObject);
                else
                    LogfileManager.Instance.LogException("unknown exception");
            }
        }

        private void AshApplication_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            if (System.Windows.Application.Current == null) // occurs if -exit clicked
                return;

            if (LogfileManager.Instance != null)
            {
                if (e.Exception != null)
                    LogfileManager.Instance.LogException(e.Exception);
                else
                    LogfileManager.Instance.LogException("unknown exception");
            }

            string text = Lang._("Common.Ashapplication.Error.message", "An unexpected error occured. Please restart the program and ask the user support for further assistence.");
            string caption = Lang._("Common.Ashapplication.Error.caption", "Unexpected error");
            MessageBox.Show(text, caption, MessageBoxButton.OK, MessageBoxImage.Hand);
            // Leaving the exception unhandled lets it propagate once the message box closes, which
            // ends the process. The AppDomain handler then receives it as well.
            e.Handled = false;
        }

        //----------------------------------------------
        // properties
        //----------------------------------------------

        public string ExeName
        {
            get
            {
                return Util.GetFilenameFromUri(Peru.System.GetMainExecutableFile());
            }
        }

        /// <summary>
        /// gets the current executables path
        /// </summary>
        public string ApplicationPath
        {
            get
            {
                Peru.Uri u = Peru.System.GetMainExecutableFile();
                return Peru.Pathes.UriToNativePath(u.ParentFolderURI);
            }
        }
        public Peru.Uri ApplicationPathUri
        {
            get
            {
                Peru.Uri u = Peru.System.GetMainExecutableFile();
                return Peru.Pathes.GetParentFolderUri(u);
            }
        }

        /// <summary>
        /// returns the language path for loading language files
        /// </summary>
        protected string LanguagePath
        {
            get
            {
                // This is plain concatenation, so a separator comes before lang\ only if
                // ApplicationPath ends with one.
                return ApplicationPath + @"lang\";
            }
        }

        protected string SkinPath
        {
            get
            {
                return skinPath;
            }
            set
            {
                // The new path is stored before loading. If opening or parsing throws, SkinPath
                // already reports the new value while the previous merged dictionaries stay in
                // place, and the exception reaches the caller.
                skinPath = value;
                try
                {
                    System.Windows.Application.Current.Resources.BeginInit();
                    Peru.Uri fullSkinPath = new Peru.Uri(this.ApplicationPathUri, new Peru.Uri(skinPath));

                    ResourceDictionary skinResource;
                    using (FileStream skinStream = new FileStream(Peru.Pathes.UriToNativePath(fullSkinPath), FileMode.Open, FileAccess.Read))
                        skinResource = (ResourceDictionary)System.Windows.Markup.XamlReader.Load(skinStream);
                    // Clear removes every merged dictionary, not only an earlier skin.
                    System.Windows.Application.Current.Resources.MergedDictionaries.Clear();
                    System.Windows.Application.Current.Resources.MergedDictionaries.Add(skinResource);
                }
                finally
                {
                    // EndInit must pair with BeginInit even when loading throws.
                    System.Windows.Application.Current.Resources.EndInit();
                }
            }
        }
        private string skinPath;
    }
}

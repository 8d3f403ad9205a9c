/*
 * Runs the startup and shutdown of the WPF application. It reads command-line arguments into an
 * open-file path, a launch type and a startup command before startup, then registers language
 * files, sets up log and crash files, initializes the PPApp core, applies the UI language and
 * builds a taskbar jump list. doOnStartup runs either from the AfterStartup handler or from the
 * splash fade-in callback in showSplash. On exit the splash timer and window are shut down before
 * PPApp is deinitialized.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;

using Peru;

using PrivacyProtector.classes;
using PrivacyProtector.Interop.classes;

using Ash_Lang2;
using Ash_Lang2.Interop;
using Common;

using System.Windows.Shell;

using System.Windows.Interop;
using System.Windows.Markup;

using Common.Logging.Interfaces;
using Common.Logging.Classes;

namespace PrivacyProtector
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : AshApplication
    {
        /// <summary>
        /// Created by showSplash; the timer tick sets it back to null after closing it, so App_Exit
        /// only closes a splash that is still open.
        /// </summary>
        private SplashDialog m_splash = null;

        /// <summary>
        /// Ticks on the UI message loop; it removes the splash 3000 ms after doOnStartup finishes.
        /// </summary>
        private System.Windows.Forms.Timer m_SplashTimer = null;

        /// <summary>
        /// Stays null until App_BeforeStartup runs, which sets it to "" and then to the path given
        /// after -o or -open.
        /// </summary>
        private string m_sOpenFile = null;
        /// <summary>
        /// Remains main_none unless -startModule names a valid MainCommands value or
        /// -weeklysecurityscan is the only argument.
        /// </summary>
        private MainCommands m_startupCommand = MainCommands.main_none;

		private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();


        public App()
        {
            BeforeStartup += new Common.AshApplication.AshStartupEventHandler(App_BeforeStartup);
            AfterStartup += new Common.AshApplication.AshStartupEventHandler(App_AfterStartup);

            this.Exit += new ExitEventHandler(App_Exit);
        }

        /// <summary>
        /// The timer is stopped before the splash is closed, so a later tick cannot act on a closed
        /// window; PPApp is deinitialized last.
        /// </summary>
        void App_Exit(object sender, ExitEventArgs e)
        {
            if (m_SplashTimer != null)
                m_SplashTimer.Stop();

            if (m_splash != null)
                m_splash.Close();

            PPApp.Instance.DeInit();
        }

        /// <summary>
        /// Each task relaunches the main executable with "-startModule &lt;module&gt;", which
        /// App_BeforeStartup turns into a MainCommands value with a case-insensitive parse; for
        /// example, "menu_encrypt" gives the arguments "-startModule menu_encrypt".
        /// </summary>
        private JumpTask createJumpTask(string sCaption, string sModule)
        {
            JumpTask jumpTask = new JumpTask();
            jumpTask.Title = sCaption;
            jumpTask.WorkingDirectory = Pathes.UriToNativePath(Peru.System.GetMainExecutableFile().ParentFolderURI);
            jumpTask.ApplicationPath = Pathes.UriToNativePath(Peru.System.GetMainExecutableFile());
            jumpTask.Arguments = "-startModule " + sModule;
            jumpTask.IconResourcePath = Pathes.UriToNativePath(Peru.System.GetMainExecutableFile());
            jumpTask.IconResourceIndex = 0;

            return jumpTask;
        }

        /// <summary>
        /// A new list replaces any earlier one on each call, and each nonzero feature flag adds one
        /// task, so there are at most six; nothing reaches the shell until Apply.
        /// </summary>
        private void CreateOrUpdateJumpLists()
        {

            JumpList jumpList = new JumpList();

            JumpList.SetJumpList(this, jumpList);
			PPApp.FeaturesStruct features = PPApp.Instance.Features;

			// Feature flags are integers, and any nonzero value counts as enabled.
			if (features.bEnableEncrypt != 0)
			{
	            jumpList.JumpItems.Add(createJumpTask(
	                                        Lang._("PrivacyProtector.Menu.Encrypt", "Encrypt"),
	                                        "menu_encrypt")
	            );
			}

			if (features.bEnableEncryptAndBurn != 0)
			{
				jumpList.JumpItems.Add(
					createJumpTask(
						Lang._("PrivacyProtector.Menu.EncryptToDisc", "Encrypt & Burn"),
						"menu_encrypttodisc")
				);
			}

			if (features.bEnableEncryptAndMail != 0)
			{
				jumpList.JumpItems.Add(
					createJumpTask(
						Lang._("PrivacyProtector.Menu.EncryptAndMail", "Encrypt & Mail"),
						"menu_encryptmail")
				);
			}

			if (features.bEnableSecureDelete != 0)
			{
				jumpList.JumpItems.Add(
					createJumpTask(
						Lang._("PrivacyProtector.Menu.DeleteData", "Delete data"),
						"menu_deletefile")
				);
			}

			if (features.bEnableSecurityKey != 0)
			{
	            jumpList.JumpItems.Add(createJumpTask(
	                                        Lang._("PrivacyProtector.Menu.CreatePwDisc", "Create security key"),
	                                        "menu_createpwdisc")
	            );
			}

			if (features.bEnableCleanSystem != 0)
			{
	            jumpList.JumpItems.Add(createJumpTask(
	                                        Lang._("PrivacyProtector.Menu.CleanSystem", "Clean system"),
	                                        "menu_cleansystem")
	            );
			}
            jumpList.Apply();
        }

        /// <summary>
        /// The caller blocks while DoEvents pumps messages until fade-in completes; because
        /// doOnStartup runs inside that callback during a DoEvents call, the loop only ends after
        /// the startup work has finished.
        /// </summary>
        private void showSplash()
        {
            // The first argument is true when the version state is at or below the OEM variant.
            m_splash = new SplashDialog(((int)Codeman.VersionState) <= (int)CodemanLite.VARIANT.OEM, false);
            m_splash.Width = 400;
            m_splash.Height = 225;
            bool bInProgress = true;
            m_splash.OnFadeInComplete +=
                (sender) =>
                {
                    bInProgress = false;

                    doOnStartup();
                };
            m_splash.ShowSplash();
            while (bInProgress)
                DoEvents();
        }

        public string GetOpenFileCommand()
        {
            return m_sOpenFile;
        }

        public MainCommands StartupCommand
        {
            get { return m_startupCommand; }
            set { m_startupCommand = value; }
        }


        /// <summary>
        /// Returning false reports a nonzero result from PPApp.BeforeStartup, which is logged as a
        /// warning.
        /// </summary>
        bool App_BeforeStartup(object sender, StartupEventArgs e)
        {

            int launchType = 0;
            Debug.WriteLine("Commandline Params:");
            foreach (string s in e.Args)
            {
                Debug.WriteLine(s);
            }
            m_sOpenFile = "";
            // An option and its value are needed, so only the first two arguments are looked at
            // and any others are ignored.
            if (e.Args.Count() > 1)
            {
                if (e.Args[0].ToLower().Equals("-o") || e.Args[0].ToLower().Equals("-open"))
                {
                    m_sOpenFile = e.Args[1];
                    launchType = 3;
                }

                MainCommands newCommand;
                if (e.Args[0].ToLower().Equals("-startmodule"))
                {
                    // If the name does not match a MainCommands value, the parse fails and
                    // StartupCommand keeps its previous value.
                    if (System.Enum.TryParse(e.Args[1], true, out newCommand))
                        StartupCommand = newCommand;
                }
            }
            if (e.Args.Count() == 1)
            {
                if (e.Args[0].ToLower().Equals("-weeklysecurityscan"))
                {
                    StartupCommand = MainCommands.main_weeklySecurityScan;
                }
            }

            string sCmd = string.Empty;

            // launchType is 3 when a file is to be opened and 0 otherwise; sCmd is passed empty.
            int nRes = PPApp.Instance.BeforeStartup(launchType, sCmd);
            if (nRes != 0)
            {
                log.Warning("BeforeStartup error: " + nRes.ToString());
                return false;
            }
            return true;
        }

        bool App_AfterStartup(object sender, StartupEventArgs e)
        {
            doOnStartup();
            return true;
        }

        /// <summary>
        /// Languages are registered first so that later lookups such as the jump-list captions
        /// resolve. Log files come before the core init, and the language is set before the jump
        /// list, so the captions are translated.
        /// </summary>
        private void doOnStartup()
        {
            initLangs();

            int initErr = initCrashhandler();
            // If the log or crash files cannot be set up, the application shuts down instead of
            // continuing.
            if (initErr != 0)
            {
                log.Warning("initCrashhandler error: " + initErr.ToString());
                Shutdown();
                return;
            }

            initPPAppStartup();
            setCurrentLanguage();


            CreateOrUpdateJumpLists();


            if (m_splash != null)
            {
                m_SplashTimer = new System.Windows.Forms.Timer();
                m_SplashTimer.Tick += new EventHandler(
                    (s, e) =>
                    {
                        m_SplashTimer.Stop();
                        m_splash.HideSplash();
                        m_splash.Close();
                        m_splash = null;
                    }
                );
                m_SplashTimer.Interval = 3000;
                m_SplashTimer.Start();
            }
        }

        /// <summary>
        /// Failure throws here, so the exception propagates out of doOnStartup rather than calling
        /// Shutdown.
        /// </summary>
        private void initPPAppStartup()
        {
            log.Info("PPApp startup");
            int nRes = PPApp.Instance.Init_Startup();
            if (nRes != 0)
            {
                log.Warning("InitStartup error: " + nRes.ToString());
                throw new Exception("error during init_startup");
            }

        }

        private void setCurrentLanguage()
        {
            // If the system language ID is empty, "en-us" is used; that value only serves as the
            // default for the stored REG_CURRENT_LANGUAGE setting, which overrides it when
            // present.
            string sCurrentLanguage = LangID2.Interop.LanguageID.SystemLanguageID.FullID;
            if (sCurrentLanguage.Length == 0)
            {
                sCurrentLanguage = "en-us";
            }


            // check registry for laguages
            sCurrentLanguage = PPApp.Instance.LoadString(Globals.REG_CURRENT_LANGUAGE, sCurrentLanguage);
            

            // set current language on all involved DLLs is not done anymore because the de, es, nl, fr .lng files reside in the same folder
            // we only to set it in this DLL
            LangID2.Interop.LanguageID currentLangID = new LangID2.Interop.LanguageID(sCurrentLanguage);

            log.Info("PPApp setting the current language to " + sCurrentLanguage);
            // The same language ID is given to both the language manager and the internet library,
            // so their texts match.
            AshLangManager.CurrentLanguage = new LangID2.Interop.LanguageID(sCurrentLanguage);
            Ash_Inet.Ash_Inet2.ainet_SetProductLang(currentLangID.FullID);

        }

        /// <summary>
        /// Returns the Init_LogFiles result, where 0 means success; doOnStartup treats any other
        /// value as fatal.
        /// </summary>
        private int initCrashhandler()
        {
            log.Info("initializing PrivacyProtector crashhandler");

            string sLogfileModulename = CreateLogFilenameForModule("shareddll_log");
            string sCrashLogfile = CreateCrashlogFilenameForLibrary("shareddll_crash");

            return PPApp.Instance.Init_LogFiles("PrivacyProtector", sLogfileModulename, sCrashLogfile);
        }

        /// <summary>
        /// All four language sets are loaded from the same LanguagePath folder, converted to a URI.
        /// </summary>
        private void initLangs()
        {
            log.Info("initializing languages");

            AshLangManager.AddEx(Pathes.NativePathToUri(LanguagePath).ToString(), "peru");
            AshLangManager.AddEx(Pathes.NativePathToUri(LanguagePath).ToString(), "portal");
            AshLangManager.AddEx(Pathes.NativePathToUri(LanguagePath).ToString(), "CommonCS");
            AshLangManager.AddEx(Pathes.NativePathToUri(LanguagePath).ToString(), "PrivacyProtectorCS");
        }


    }
}

/*
 * Main application window, which registers itself in AppInfo, makes a wizard starting on MainPage
 * its content and hooks its own lifecycle events. After the first render it queues a deferred step
 * that offers crash and startup-error reports, may close the app, and builds a trial bar unless
 * the version is full. Top-bar buttons build their context menus on first click and cache them
 * until ResetMenus clears them, which happens after a confirmed language change and when closing
 * proceeds. Chosen menu commands arrive through HandleMainCommand. Window position is restored
 * after the first render and saved once the window has closed.
 */
using System;
using Ash_Inet;
using Common;
using Common.Logging.Interfaces;
using Ash_Lang2.Interop;
using VideoConverter.Classes;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using System.ComponentModel;
using VideoConverter.Controls.Dialog;
using Common.Wizard;
using Common.Logging.Classes;
using System.Windows.Shell;
using Ash_Lang2;

using System.Windows.Media.Effects;

namespace VideoConverter
{
	public partial class MainWindow : ChromelessWindow
	{
		private static readonly ILog Log = LogfileManager.Instance.GetCurrentClassLogger();

		/// <summary>
		/// Created only inside the deferred ContentRendered callback, so it is null before that
		/// callback runs; SendReport and IxveNoInteropWindow depend on it.
		/// </summary>
		private WindowInteropHelper m_ixveNoWindowInteropHelper;
		/// <summary>
		/// Trial bar control; it stays null for a full version, which is why the resize handlers
		/// test it before calling Layout.
		/// </summary>
		private BantContentControl m_bantControl;
		/// <summary>
		/// Set from App.HasCrashLogs in ContentRendered, before the deferred callback there can
		/// clean the crash logs up.
		/// </summary>
		public bool HadCrashLastTime { get; set; }

		public MainWindow()
		{
			Log.Info("Start - MainWindows");

			// The crash prompt, SendReport calls and HandleMainCommand reach this window through
			// AppInfo.Instance.MainWindow rather than through this.
			AppInfo.Instance.MainWindow = this;

			InitializeComponent();
			// Must follow InitializeComponent, because Init assigns MainContent.Content, which
			// needs the XAML elements to exist.
			Init();
			// Relays resizes to the trial bar's layout once one has been created.
			this.SizeChanged += new SizeChangedEventHandler(MainWindow_SizeChanged);
		}

        void MainWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (m_bantControl != null) {
                m_bantControl.Layout();
            }
        }

        void Init()
        {
            base.Init();

            Moveable = true;
            Resizable = true;
            ResizeBorderSize = 5;
            TopMovableArea = 50;

            AllowsTransparency = false;

            Log.Info("init()");

            Loaded += MainWindow_Loaded;
            Closing += MainWindow_Closing;
			ContentRendered += MainWindow_ContentRendered;



			// The wizard becomes the window content, and help requests from its pages go through
			// Wizard_HelpClick to App.ShowHelp.
			IWizardPage initialPage = new MainPage();
            AppInfo.Instance.Wizard = new DefaultWizard
            {
                CurrentPage = initialPage
            };
            AppInfo.Instance.Wizard.HelpClick += Wizard_HelpClick;
            AppInfo.Instance.Wizard.HideNavigationControl(false);
            
            MainContent.Content = AppInfo.Instance.Wizard;
        }

        void MainWindow_Closing(object sender, CancelEventArgs e)
        {

            // Subscribers run first with the same CancelEventArgs and may set Cancel; the menus
            // are reset only when closing goes ahead.
            if (MainWindowClosing != null)
            {
                MainWindowClosing(sender, e);
            }

            if (e.Cancel)
            {
                return;
            }

            ResetMenus();
        }

        /// <summary>
        /// Raised from the window's Closing handler, so other code can veto closing the window.
        /// </summary>
        public event CancelEventHandler MainWindowClosing;

        void Wizard_HelpClick(object sender, string sHelpTopic)
        {
            ShowHelp(sHelpTopic);
        }


        void bantControl_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Title = Codeman.ApplicationName;

            try
            {
                Log.Info("Init TaskbarItemInfo");
                // A failure here is logged and swallowed so the rest of loading is not aborted.
                this.TaskbarItemInfo = new TaskbarItemInfo();
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }


        /// <summary>
        /// Unknown is returned when the registration query throws; the callers shown only test for
        /// Full, so Unknown is handled like Trial.
        /// </summary>
        public enum VersionFeatures
        {
            Unknown,
            Trial,
            Full,
        }

        public static VersionFeatures GetVersionFeatures()
        {
            try
            {
                // Only a return value of 1 counts as Full; 0 or any other value gives Trial.
                int nIsFullversion = Ash_Inet2.ainet_RegistrationManagerIsFullVersion();
                return (nIsFullversion == 1 ? VersionFeatures.Full : VersionFeatures.Trial);
            }
            catch (Exception ex)
            {
                Log.Info("WARNING: Can not get Version features\n" + ex.Message + "\n" + ex.StackTrace);

                return VersionFeatures.Unknown;
            }

        }

        // Language

        private void SetCurrentLanguage()
        {
            // The system language, or en-us when it is empty, is only the fallback; a value stored
            // under REG_CURRENT_LANGUAGE by OnChangeLanguage overrides it.
            string currentLanguage = LangID2.Interop.LanguageID.SystemLanguageID.FullID;
            if (currentLanguage.Length == 0)
            {
                currentLanguage = "en-us";
            }

            currentLanguage = MovieStudio.Interop.Moviestudio.Instance.LoadString(GlobalDefines.REG_CURRENT_LANGUAGE, currentLanguage);

            LangID2.Interop.LanguageID lang = new LangID2.Interop.LanguageID(currentLanguage);

            Log.Info("MS+BApp setting the current language to " + currentLanguage);

            AshLangManager.CurrentLanguage = new LangID2.Interop.LanguageID(currentLanguage);

            // Keeps the Ash_Inet2 product language in step with AshLangManager.
            Ash_Inet2.ainet_SetProductLang(lang.FullID);
        }

        private void OnChangeLanguage()
        {

            // Subscribed only while the modal dialog is open, so every language change made inside
            // the dialog is passed to Ash_Inet2 at once.
            AshLangManager.LanguageChanged += AshLangManagerChanged;

            LanguageDialog langDialog = new LanguageDialog(@"VideoConverterCS", @"", @"")
            {
                Title = Lang._("VideoConverter.MainWindow.LanguageDialog.Title", "Select language...")
            };

            langDialog.CenterOnParent(this);

            if (langDialog.HandleShowModal())
            {
                // Stored under the same key that SetCurrentLanguage reads, so the choice survives
                // a restart.
                StoreString(GlobalDefines.REG_CURRENT_LANGUAGE, AshLangManager.CurrentLanguage.FullID);

                Ash_Inet2.ainet_SetProductLang(AshLangManager.CurrentLanguage.FullID);

                // The cached context menus hold text in the old language; clearing them makes the
                // next button click rebuild them.
                ResetMenus();
            }

            AshLangManager.LanguageChanged -= AshLangManagerChanged;

            // Runs after the dialog whether it was confirmed or cancelled, so Ash_Inet2 ends up
            // with whatever language AshLangManager now holds.
            Ash_Inet2.ainet_SetProductLang(AshLangManager.CurrentLanguage.FullID);

        }

        void AshLangManagerChanged(object sender, EventArgs e)
        {
            Ash_Inet2.ainet_SetProductLang(AshLangManager.CurrentLanguage.FullID);
        }

        void MainWindow_ContentRendered(object sender, EventArgs e)
        {
            if (Application.Current != null)
            {
                HadCrashLastTime = (((App)Application.Current).HasCrashLogs());
            }


            // Queued on the dispatcher so the prompts appear after the first render;
            // RestoreWindowCoordinates below runs synchronously before this callback starts.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                m_ixveNoWindowInteropHelper = new WindowInteropHelper(this);

                try
                {
                 
                    if (((App)Application.Current).HasCrashLogs())
                    {
                        // %APPNAME% is replaced after translation, so translated texts must keep
                        // that placeholder.
                        String sMessage = Lang._(@"VideoConverter.Crash.Text", @"%APPNAME% had a problem and crashed during the last session.

To help us diagnose and fix the problem, you can send us a crash report.

Do you want to send a problem report now?");

                        sMessage = sMessage.Replace(@"%APPNAME%", Codeman.ApplicationName);

                        // The crash logs are cleaned up whether or not the user agrees to send, so
                        // each crash is offered only once.
                        if (VideoConverterMessagebox.ShowMessage(
                                    AppInfo.Instance.MainWindow,
                                    Lang._(@"VideoConverter.Crash.Caption", @"Crash detected"),
                                    sMessage, true))
                        {
                            // With bForceAllFiles false, only the current log and all crash logs
                            // are attached.
                            AppInfo.Instance.MainWindow.SendReport("crash detected after restart", "Crash Report %APPNAME%", false);
                        }
                        ((App)Application.Current).CleanupLastCrashes();
                    }
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                }

                // Only a startup problem of type Error ends the app; other types just offer the
                // report and let startup continue.
                bool bTerminateApp = false;
                if (((App)Application.Current).StartupError != null)
                {
                    StartupErrorCheck sec = ((App)Application.Current).StartupError;
                    Log.Error(sec.ErrorType.ToString());
                    Log.Error(sec.ErrorDescription);
                    String sMessage = Lang._(@"VideoConverter.SendpropblemReport", @"To help us diagnose and fix the problem, you can send us a crash report.

Do you want to send a problem report now?");
                    String sCaption = sec.ErrorCaption;
                    String sText = sec.ErrorMessage + "\n\n" + sMessage;
                    if (VideoConverterMessagebox.ShowMessage(
                            AppInfo.Instance.MainWindow,
                            sCaption,
                            sText, true))
                    {
                        // Forces every log and every crash file to be attached, because no crash
                        // log may exist for a startup problem.
                        AppInfo.Instance.MainWindow.SendReport(sec.ErrorType.ToString() + " " + sec.ErrorDescription, "Crash Report %APPNAME%", true);
                    }

                    bTerminateApp = (sec.ErrorType == StartupErrorCheck.StartupErrorType.Error);
                }

                // OnWindowShown is called first, so it runs even when bTerminateApp is already
                // true; if it returns false the app closes as well, and CloseApp goes through the
                // normal Closing and Closed handlers.
                if (!MovieStudio.Interop.Moviestudio.Instance.OnWindowShown(AppInfo.Instance.MainWindow) || bTerminateApp)
                {
                    CloseApp();
                    return;
                }

                // A full version hides both trial bar elements and returns, so no trial bar is
                // created and the corner grabber stays visible.
                if (MainWindow.GetVersionFeatures() == MainWindow.VersionFeatures.Full)
                {
                    TrialBarBorder.Visibility = Visibility.Collapsed;
                    TrialBarGrid.Visibility = Visibility.Collapsed;
                    return;
                }

                // The corner grabber is hidden only in the trial case, while the trial bar is
                // shown.
                CornerGrabber.Visibility = Visibility.Hidden;

                m_bantControl = new BantContentControl(App.Instance.BaconTrialBarSkinFileUri)
                {
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Stretch,
                };

                // The bar area is given a fixed height of 70 to hold the trial bar control.
                TrialBarBorder.Height = 70;
                TrialBarBorder.Child = m_bantControl;
                // Lets a license update reported by the bar hide it again without a restart.
                m_bantControl.OnEvent += bantControl_OnEvent;

                m_bantControl.Layout();

                // Unlike the constructor's handler, this one lays the bar out only while it is
                // visible.
                this.SizeChanged += (o, args) =>
                {
                    if (m_bantControl != null && m_bantControl.IsVisible)
                    {
                        m_bantControl.Layout();
                    }
                };
            }), null);

            RestoreWindowCoordinates();
        }


        #region Window Coordinates
        void StoreWindowCoordinates()
        {
            // Written as the strings true or false, which RestoreWindowCoordinates reads back
            // through GetRegistryBooleanValue.
            Classes.Utils.SetRegistryValue("maximized", Maximized ? "true" : "false");

            // The rectangle is saved only while the window is not maximized, so the stored value,
            // for example 100,50,800,600, is the last normal window rectangle.
            if (!Maximized)
            {
                Classes.Utils.SetRegistryValue("position", String.Format("{0},{1},{2},{3}", (int)Left, (int)Top, (int)Width, (int)Height));
            }


        }

        void RestoreWindowCoordinates()
        {
            // The default is true, so with no stored value the window opens maximized.
            bool bMaximized = Classes.Utils.GetRegistryBooleanValue("maximized", "true");
            String sPosition = Classes.Utils.GetRegistryStringValue("position", "");

            if (!string.IsNullOrWhiteSpace(sPosition))
            {
                // Expects left,top,width,height as written by StoreWindowCoordinates; any part
                // that does not parse keeps its default, so 10,20,abc,500 gives left 10, top 20,
                // width 800 and height 500.
                String[] sPartsOfNumbers = sPosition.Split(',');

                int nX;

                int _nWindowWidth = 800;
                int _nWindowHeight = 600;
                int _nWindowLeft = 0;
                int _nWindowTop = 0;

                if (Int32.TryParse(sPartsOfNumbers[0], out nX))
                {
                    _nWindowLeft = nX;
                }
                if (Int32.TryParse(sPartsOfNumbers[1], out nX))
                {
                    _nWindowTop = nX;
                }
                if (Int32.TryParse(sPartsOfNumbers[2], out nX))
                {
                    _nWindowWidth = nX;
                }
                if (Int32.TryParse(sPartsOfNumbers[3], out nX))
                {
                    _nWindowHeight = nX;
                }

                // ensure sane values
                correctWindowCoordinates(ref _nWindowLeft, ref _nWindowTop, ref _nWindowWidth, ref _nWindowHeight, false);

                Left = _nWindowLeft;
                Top = _nWindowTop;
                Width = _nWindowWidth;
                Height = _nWindowHeight;

            }

            // The restored rectangle is applied first, and the maximize buttons are then synced to
            // the final state.
            if (bMaximized)
            {
                this.Maximized = true;
            }

            UpdateMaximizeButton();
        }
        #endregion

        void bantControl_OnEvent(String sEvent)
        {
            // Matched case-insensitively; all other event names are ignored.
            if (sEvent.ToLower().Equals("license-update"))
            {
                // This only hides the trial bar; nothing here shows it again.
                if (GetVersionFeatures() == MainWindow.VersionFeatures.Full)
                {
                    TrialBarBorder.Visibility = Visibility.Collapsed;
                    TrialBarGrid.Visibility = Visibility.Collapsed;
                }
            }
        }



        public void SendReport(string sThoughts, string sSpecialTitle, bool bForceAllFiles)
        {
            // Drops any files queued by an earlier report before this report's files are added.
            Ash_Inet2.ainet_ProblemReportClearFiles();

            // Without forcing, files are attached only if crash logs exist; otherwise the report
            // is sent with no files.
            if (bForceAllFiles || ((App)Application.Current).HasCrashLogs())
            {
                string[] sLogFiles = bForceAllFiles ? ((App)Application.Current).GetLogFileList_AllLogsAndAllCrashes() : ((App)Application.Current).GetLogFileList_ActualLogAndAllCrashes();

                foreach (string sLogFile in sLogFiles)
                {
                    Ash_Inet2.ainet_ProblemReportAddFile(sLogFile);
                }
            }


            // EnsureHandle creates the window handle if needed and passes it to Ash_Inet2, but
            // m_ixveNoWindowInteropHelper must already exist from the ContentRendered callback.
            IntPtr h = m_ixveNoWindowInteropHelper.EnsureHandle();
            Ash_Inet2.ainet_ProblemReportSend(h);

        }

        public void HandleMainCommand(MainCommands command)
        {
            // A command that carries all bits of ainetprefix belongs to the Ash_Inet2 menus; the
            // prefix is subtracted to get the item number, so prefix plus 5 is passed as 5.
            if (((uint)command & GlobalDefines.ainetprefix) == GlobalDefines.ainetprefix)
            {
                // Item 17 under the prefix is handled locally as a problem report with all files
                // forced.
                if ((uint)command == 17u + GlobalDefines.ainetprefix)
                {
                    AppInfo.Instance.MainWindow.SendReport("", "", true);
                    return;
                }

                WindowInteropHelper helper = new WindowInteropHelper(AppInfo.Instance.MainWindow);
                IntPtr h = helper.EnsureHandle();

                // When Ash_Inet2 asks to quit, the whole application is shut down instead of only
                // this window being closed.
                if (Ash_Inet2.ainet_ProcessMenuItem(h, (int)command - (int)(GlobalDefines.ainetprefix))
                    == Ash_Inet2.AinetResult.AiResultQuitapplication)
                {
                    App.Current.Shutdown();
                }

                return;
            }

            // none and settings have no case here, so they do nothing.
            switch (command)
            {
                case MainCommands.exitprogram: CloseApp(); break;
                case MainCommands.language: OnChangeLanguage(); break;
                case MainCommands.helpabout: ShowAboutDialog(); break;
            }


        }

        /// <summary>
        /// Used by OnChangeLanguage to persist the language under REG_CURRENT_LANGUAGE.
        /// </summary>
        public void StoreString(String sName, String sValue)
        {
            MovieStudio.Interop.Moviestudio.Instance.StoreString(sName, sValue);
        }


        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            CloseApp();
        }

        /// <summary>
        /// Close raises Closing, so MainWindowClosing subscribers can still cancel it.
        /// </summary>
        private void CloseApp()
        {
            Close();
        }


        public void ShowHelp(string sHelpTopic)
        {
            ((App)Application.Current).ShowHelp(sHelpTopic);
        }

        public void ShowAboutDialog()
        {
            // The dialog's flag is true only when Codeman.VersionState is Beta.
            AboutDialog abDialog = new AboutDialog(Codeman.VersionState == Codeman.VersionStates.Beta);
            abDialog.CenterOnParent(this);

            // The title and product text both read ApplicationName (VersionLong).
            abDialog.Title = Codeman.ApplicationName + " (" + Codeman.VersionLong + ")";

            abDialog.ProductText = Codeman.ApplicationName + " (" + Codeman.VersionLong + ")";
            abDialog.ProductCopyright = Codeman.ApplicationCopyright;

            abDialog.Width = 500;
            abDialog.Height = 300;

            abDialog.Foreground = Brushes.White;
            abDialog.addStaticTextBlock("Ogg Vorbis (http://www.vorbis.com)");
            abDialog.addFfmpegText();

            abDialog.ShowDialog();
        }




        /// <summary>
        /// Null until the deferred ContentRendered callback has created the helper.
        /// </summary>
        public WindowInteropHelper IxveNoInteropWindow
        {
            get { return m_ixveNoWindowInteropHelper; }
        }


        public delegate void FinishedTransition();
        /// <summary>
        /// Set by RevertBackground and called once when that revert storyboard completes.
        /// </summary>
        private FinishedTransition m_nextRevertFinishedTransition;
        public void BlurBackground()
        {
            // A fresh blur effect is set before the darkenAndBlurBackground resource storyboard
            // starts; RevertBackground undoes both.
            this.MainContentGrid.Effect = new BlurEffect();
            this.BeginStoryboard((Storyboard)this.Resources["darkenAndBlurBackground"]);
        }

        public void RevertBackground()
        {
            RevertBackground(null);
        }

        public void RevertBackground(FinishedTransition finishedTransition)
        {

            // Only the latest callback is kept, so a second call before the first revert finishes
            // replaces the earlier callback.
            this.m_nextRevertFinishedTransition = finishedTransition;

            // Adds an effect if none exists, so a revert also works when BlurBackground was not
            // called first.
            if (this.MainContentGrid.Effect == null)
            {
                this.MainContentGrid.Effect = new BlurEffect();
            }

            // Cloned so each run gets its own Completed subscription and the shared resource
            // gathers no handlers.
            Storyboard storyBoard = ((Storyboard)this.Resources["revertBackground"]).Clone();

            storyBoard.Completed += OnRevertBackgroundCompleted;

            this.BeginStoryboard(storyBoard);
        }


        private void OnRevertBackgroundCompleted(object s, EventArgs e)
        {
            Storyboard storyBoard = s as Storyboard;

            if (storyBoard != null)
            {
                // Unsubscribes so the completed clone keeps no reference to this window's handler.
                storyBoard.Completed -= OnRevertBackgroundCompleted;
            }

            // The effect is removed only after the animation has finished.
            this.MainContentGrid.Effect = null;

            if (this.m_nextRevertFinishedTransition != null)
            {
                m_nextRevertFinishedTransition();
            }

            // Cleared after the call so the callback cannot run a second time.
            this.m_nextRevertFinishedTransition = null;
        }

        #region Menus

        /// <summary>
        /// The cached menus are dropped here and rebuilt lazily by the click handlers below.
        /// </summary>
        void ResetMenus()
        {
            SettingsButton.ContextMenu = null;
            PelmerelButton.ContextMenu = null;
            HelpButton.ContextMenu = null;
        }


        #region click
        /// <summary>
        /// The menu is built once and cached; the Ash_Inet2 settings items and their separator are
        /// added only when that menu has any items.
        /// </summary>
        private void SettingsButton_Click(object sender, EventArgs e)
        {
            if (SettingsButton.ContextMenu == null)
            {
                ContextMenu cm = new ContextMenu();

                MenuItem miLanguage = new MenuItem();
                IxveNoHelper.AddMenuItem(miLanguage, MainCommands.language);
                cm.Items.Add(miLanguage);

                if (Ash_Inet2.ainet_GetMenuItemsCount(Ash_Inet2.AinetMenuType.AinetSettingsMenu) > 0)
                {
                    cm.Items.Add(new Separator());
                    IxveNoHelper.CreateIxveNoMenu(cm, Ash_Inet2.AinetMenuType.AinetSettingsMenu);
                }

                SettingsButton.ContextMenu = cm;
            }

            SettingsButton.ContextMenu.IsOpen = true;
        }

        private void HelpButton_Click(object sender, EventArgs e)
        {
            if (HelpButton.ContextMenu == null)
            {
                ContextMenu cm = new ContextMenu();

                IxveNoHelper.CreateIxveNoMenu(cm, Ash_Inet2.AinetMenuType.AinetHelpMenu);

                // The separator is added only when Ash_Inet2 supplied help items, so it never
                // stands at the top on its own.
                if (cm.Items.Count > 0)
                {
                    cm.Items.Add(new Separator());
                }

                MenuItem miHelpAbout = new MenuItem();
                IxveNoHelper.AddMenuItem(miHelpAbout, MainCommands.helpabout);
                cm.Items.Add(miHelpAbout);

                HelpButton.ContextMenu = cm;
            }

            HelpButton.ContextMenu.IsOpen = true;
        }

        private void PelmerelButton_Click(object sender, EventArgs e)
        {
            if (PelmerelButton.ContextMenu == null)
            {
                ContextMenu cm = new ContextMenu();
                IxveNoHelper.CreateIxveNoMenu(cm, Ash_Inet2.AinetMenuType.AinetOtherMenu);
                PelmerelButton.ContextMenu = cm;
            }

            PelmerelButton.ContextMenu.IsOpen = true;
        }

        #endregion

        private void MaximizeButton_Click(object sender, EventArgs e)
        {
            // Toggles between maximized and normal, then swaps which of the two window buttons is
            // visible.
            Maximized = !Maximized;


            UpdateMaximizeButton();
        }

        private void UpdateMaximizeButton()
        {
            if (Maximized)
            {
                MaximizeButton.Visibility = Visibility.Collapsed;
                ToWindowButton.Visibility = Visibility.Visible;
            }
            else
            {
                MaximizeButton.Visibility = Visibility.Visible;
                ToWindowButton.Visibility = Visibility.Collapsed;
            }
        }

        private void MinimizeButton_Click(object sender, EventArgs e)
        {
            Minimized = true;
        }

        private void MainWindow_Closed(object sender, EventArgs e)
        {
            // Saved in Closed, after the close can no longer be cancelled, rather than in Closing.
            StoreWindowCoordinates();

            // The job object stays until App.OnExit has saved the last selected format from it.
            ((MainPage) AppInfo.Instance.MainPage).Deinit();

	        // Releases the shared managers held by AppInfo once the window is gone.
	        AppInfo.Instance.ThemeManager = null;
	        AppInfo.Instance.ProfileManager = null;
        }
        #endregion
    }
}

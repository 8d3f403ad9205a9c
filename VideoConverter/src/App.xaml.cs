/*
 * Hosts the video converter's WPF application lifecycle around the native Moviestudio engine.
 * Before startup it installs a certificate check and runs the engine's pre-start hook. After
 * startup it loads languages, creates the temp folder, initializes the engine and GUI, and records
 * the first hardware problem in StartupError. It then tries to update the format profiles, creates
 * the shared converter object and format manager in AppInfo, and restores the favorite and
 * last-used profiles from the registry. On exit it saves the selected profile under the same hash
 * key, deinitializes the engine and removes its autosave file and temp folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.IO;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Ash_Inet;
using Ash_Lang2;
using Common;
using Common.Classes;
using MovieStudio.Interop;
using Peru;
using VideoConverter.Classes;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Net;
using System.ComponentModel;
using Ash_Lang2.Interop;
using Common.Logging.Classes;
using System.Windows.Interop;
using Common.Logging.Interfaces;

namespace VideoConverter
{
    /// <summary>
    /// Anwendungswert
    /// </summary>
    public partial class App : AshApplication
    {
        #region Fields (5) 

        // Private Fields (2) 

        private static readonly ILog Log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Win32 SleepEx; a zero-length alertable sleep lets queued asynchronous procedure calls
        /// run on the calling thread.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern uint SleepEx(uint dwMilliseconds, bool bAlertable);
        // Public Fields (1) 

        /// <summary>
        /// aktuelle Instanz der App-Klasse
        /// </summary>
        public static App Instance;

        // Private Fields (2) 

        private List<String> m_favoriteProfiles = new List<string>();

        #endregion Fields 

        #region Constructors (1) 

        /// <summary>
        /// konstruiert eine App-Instanz
        /// </summary>
        public App()
            :base(Features.UseSharedWorkaround)
        {
            // Both handlers are attached in the constructor so that the base class can raise them
            // during its startup sequence.
            BeforeStartup += App_BeforeStartup;
            AfterStartup += App_AfterStartup;
            StartupError = null;
            Instance = this;
            // Runs the alertable sleep each time the UI thread goes idle, so callbacks queued to
            // this thread are serviced between messages.
            ComponentDispatcher.ThreadIdle += ComponentDispatcher_ThreadIdle;
        }

        #endregion Constructors 



        private void ComponentDispatcher_ThreadIdle(object sender, EventArgs e)
        {
            SleepEx(0, true);
        }

        #region Properties (3) 

        /// <summary>
        /// beendet Windows
        /// </summary>
        public void ShutdownWindows()
        {
            // Schedules a Windows shutdown 30 seconds from now, with no console window, and then
            // ends this application.
            ProcessStartInfo info = new ProcessStartInfo("shutdown", "/s /t 30");
            info.CreateNoWindow = true;
            info.UseShellExecute = false;
            Process.Start(info);
            Current.Shutdown();
        }

        /// <summary>
        /// Dateipfad zur Trialskin
        /// </summary>
        public Peru.Uri BaconTrialBarSkinFileUri
        {
            get
            {
                var baseDir = Pathes.NativePathToUri(ApplicationPath);
                return new Peru.Uri(baseDir, new Peru.Uri("skins/ash_inet/trialbar/trialbar.html"));
            }
        }

        /// <summary>
        /// Startinfo für den Start der Anwendung
        /// </summary>
        /// <param name="e">  </param>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // Set after the base startup has run, so every later use of the engine sees it in
            // boxed-encoder mode.
            Moviestudio.Instance.IsBoxedEncoder = true;
        }

        /// <summary>
        /// OnExit-Event
        /// </summary>
        /// <param name="e"></param>
        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);

            // The profile key is saved before the engine is deinitialized and its temp data is
            // deleted.
            SaveLastSelectedProfile();

            Moviestudio.Instance.Deinit();

            if (Peru.System.FileExists(Moviestudio.Instance.AutosaveURI))
            {
                Peru.System.DeleteFile(Moviestudio.Instance.AutosaveURI);
            }

            // Removes the whole per-application temp folder that initDllMainApp created, including
            // its contents.
            Peru.System.DeleteNonEmptyFolder(Moviestudio.Instance.TempBaseURI);
        }

        // Event Handlers (2) 

        private bool App_BeforeStartup(object sender, StartupEventArgs e)
        {
            // Replaces the process-wide certificate check before any network request is made, so
            // every later HTTPS call in this process goes through AcceptPelmerel.
            ServicePointManager.ServerCertificateValidationCallback = AcceptPelmerel;

            // Any non-zero result from the engine's pre-start hook is logged and returned to the
            // base class as false.
            int startup_result = Moviestudio.Instance.OnBeforeStartup(0, "");

            if (startup_result != 0)
            {
                Log.Warning("BeforeStartup error: " + startup_result);
                return false;
            }

            return true;
        }

        private bool App_AfterStartup(object sender, StartupEventArgs e)
        {
            // Registers the global log manager with the engine before anything else runs, so
            // engine messages from initialization are captured.
            Moviestudio.Instance.OnAddProxyLogManager(Peru.LogManager.GetGlobalLogmanagerInstancePtr());

            // Must precede InitGUI: it registers languages, initializes the engine and sets
            // AshLangManager.CurrentLanguage, which InitGUI reads.
            DoOnStartup();

            Moviestudio.Instance.InitGUI(Codeman.ApplicationName, Codeman.ProductNumber, Codeman.UpdateVersionShort, Codeman.VersionState < Codeman.VersionStates.Stable, Codeman.WindowsRegistryKey, AshLangManager.CurrentLanguage.FullID);

            if (!Moviestudio.Instance.Check3DDevice())
            {
                string caption = Lang._("VideoConverter.App.graphics.Caption", "Graphics card not valid");
                string message = Lang._("VideoConverter.App.graphics.Message", "Your graphics card needs at least Pixel- and Vertex-Shader 2.0 support in order to function properly. Please update your graphics drivers or upgrade your graphics card to a newer version.");

                // Only the first failed check is recorded; if both the graphics and the audio
                // checks fail, the graphics error is the one kept.
                if (StartupError == null)
                {
                    StartupError = new StartupErrorCheck(StartupErrorCheck.StartupErrorType.Error, caption, message, "Graphics card not valid");
                }
            }

            if (!Moviestudio.Instance.CheckAudioDevice())
            {
                string caption = Lang._("VideoConverter.App.audio.Caption", "No sound card detected");
                string message = Lang._("VideoConverter.App.audio.Message", "You need a sound card for %APPNAME% to work properly.").Replace("%APPNAME%", Codeman.ApplicationName);
                if (StartupError == null)
                {
                    StartupError = new StartupErrorCheck(StartupErrorCheck.StartupErrorType.Error, caption, message, "No sound card detected");
                }
            }

            // Update Profiles
            try
            {
                ProfileUpdateChecker checker = new ProfileUpdateChecker();
                Version currentProfileVersion = new Version(Utils.GetRegistryStringValue("profile_version", "0.0.0.0"));
                Version currentResourceVersion = new Version(Utils.GetRegistryStringValue("profile_resource_version", "0.0.0.0"));

                // Both checks are started before either Result is read, so they can run at the
                // same time; reading Result then blocks until each one completes.
                Task<Version> profileTask = checker.CheckForProfileUpdate();
                Task<Version> resourceTask = checker.CheckForResourceUpdate();

                bool updateAvailable = false;

                if (profileTask.Result != null && profileTask.Result > currentProfileVersion)
                {
                    if (checker.DownloadProfileUpdate(AppInfo.Instance.ProfileUserPath.ParentFolderURI))
                    {
                        // The registry version is advanced only when the download succeeds, so a
                        // failed download is retried on the next start; updateAvailable is set
                        // either way.
                        Utils.SetRegistryValue("profile_version", profileTask.Result.ToString());
                    }
                    updateAvailable = true;
                }

                if (resourceTask.Result != null && resourceTask.Result > currentResourceVersion)
                {
                    if (checker.DownloadResourceUpdate(AppInfo.Instance.ProfileUserPath.ParentFolderURI))
                    {
                        Utils.SetRegistryValue("profile_resource_version", resourceTask.Result.ToString());
                    }
                    updateAvailable = true;
                }

                if (updateAvailable)
                {
                    // Copies each file from the installation profile folder into the user profile
                    // folder, skipping files that already exist there, so downloaded or user files
                    // are not overwritten.
                    var dirBaseSource = Peru.Pathes.UriToNativePath(AppInfo.Instance.GetBasePathReal().ParentFolderURI);
                    foreach (string pathBase in Directory.GetFiles(dirBaseSource))
                    {
                        string destinationFile = Path.Combine(Peru.Pathes.UriToNativePath(AppInfo.Instance.ProfileUserPath.ParentFolderURI), Path.GetFileName(pathBase));
                        if (!File.Exists(destinationFile))
                        {
                            File.Copy(pathBase, destinationFile);
                        }
                    }
                }
            }
            catch (Exception) { }

            // Any exception in the update step is caught and ignored, so startup continues. The
            // converter object must exist before LoadLastSelectedProfile writes its format,
            // profile and category.
            AppInfo.Instance.MsbObject = new VideoConverterObject();

            AppInfo.Instance.ProfileManager = new FormatManager();
            LoadFavoriteProfiles();

            LoadLastSelectedProfile();

            return true;
        }

        /// <summary>
        /// With bClear set, the list of attached problem-report files is emptied first; then every
        /// file returned by GetLogFileList_AllLogsAndAllCrashes is attached.
        /// </summary>
        public void AddIxveNoCrashReports(bool bClear)
        {
            if (bClear)
            {
                Ash_Inet2.ainet_ProblemReportClearFiles();
            }

            foreach (string logFile in GetLogFileList_AllLogsAndAllCrashes())
            {
                Ash_Inet2.ainet_ProblemReportAddFile(logFile);
            }
        }

        public void ShowHelp(string sTopic)
        {
            // Looks for a language-specific "VideoConverter-<language>.chm" in the language folder
            // and falls back to the en-us file when none is found.
            Peru.Uri fileUri = AshLangManager.FindLocalizedFile(Pathes.NativePathToUri(LanguagePath), "VideoConverter" + "-", string.Empty, ".chm");

            if( fileUri == null )
            {
                fileUri = Pathes.NativePathToUri(LanguagePath + "\\VideoConverter-en-us.chm");
            }

            // The topic is shown only if the help file exists; the help object and the URI are
            // disposed afterwards in either case.
            if (fileUri != null && Peru.System.FileExists(fileUri))
            {
                var help = HelpManager.CreateHelp(fileUri);

                help.ShowTopic(sTopic);

                help.Dispose();
            }

            if(fileUri != null)
                fileUri.Dispose();
        }


        // Private Methods (21) 


        private void AshLangManager_LanguageChanged(object sender, EventArgs e)
        {
            // Keeps the engine's language in step with every later change of
            // AshLangManager.CurrentLanguage.
            Moviestudio.Instance.SetCurrentLanguage(AshLangManager.CurrentLanguage.FullID);
        }

        private void InitLangs()
        {
            Log.Info("initializing languages");
            string lngPath = Pathes.NativePathToUri(LanguagePath).ToString();
            
            // Registers the string tables of each module with the same language folder.
            AshLangManager.AddEx(lngPath, "peru");
            AshLangManager.AddEx(lngPath, "amf2");
            AshLangManager.AddEx(lngPath, "portal");
            AshLangManager.AddEx(lngPath, "MovieStudio");
            AshLangManager.AddEx(lngPath, "CommonCS");
            AshLangManager.AddEx(lngPath, "VideoConverterCS");

            AshLangManager.LanguageChanged += AshLangManager_LanguageChanged;
        }

        private void initDllMainApp()
        {
            // Builds "<system temp>/<application name>/"; converting it to a native path and back
            // gives the URI in the same form NativePathToUri produces.
            Peru.Uri tempBaseUri = Peru.Pathes.NativePathToUri(Path.GetTempPath());
            Peru.Uri tempuri = new Peru.Uri(tempBaseUri, new Peru.Uri(Codeman.ApplicationName + "/"));

            tempuri = Peru.Pathes.NativePathToUri(Peru.Pathes.UriToNativePath(tempuri));

            Peru.System.CreateFolder(tempuri, false);

            Moviestudio.Instance.TempBaseURI = tempuri;
            Log.Info("VideoConverter App startup");

            // A failed engine initialization is logged and thrown, which aborts the rest of
            // App_AfterStartup.
            if (!Moviestudio.Instance.Init())
            {
                Log.Warning("Error on InitStartup");
                throw new Exception("error during init_startup");
            }
        }

        public static bool AcceptPelmerel(object sender, X509Certificate certification, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // Accepts a server certificate only when there are no policy errors and its subject
            // contains a fixed domain string; every other certificate is rejected.
            return sslPolicyErrors == SslPolicyErrors.None && certification.Subject.Contains("vendor.example");
        }

        /// <summary>
        /// prueft ob das Profile ein Favorite ist
        /// </summary>
        /// <param name="sKey">  </param>
        public bool IsFavoriteProfile(string sKey)
        {
            return m_favoriteProfiles.Contains(sKey);
        }

        /// <summary>
        /// ork für StartUp
        /// </summary>
        private void DoOnStartup()
        {
            // Languages must be registered before setCurrentLanguage selects one, and the engine
            // must be initialized before its stored language setting is read.
            InitLangs();

            initDllMainApp();

            setCurrentLanguage();
        }

        private void StoreFavoriteProfiles()
        {
            // Joins the keys with ';', for example ["a", "b"] becomes "a;b", which is the format
            // LoadFavoriteProfiles splits.
            string stored = "";
            foreach (string sProfile in m_favoriteProfiles)
            {
                if (!string.IsNullOrEmpty(stored)) stored += ";";
                stored += sProfile;
            }

            Utils.SetRegistryValue(GlobalDefines.RegFavoriteProfiles, stored);
        }

        /// <summary>
        /// setzt das aktuelle profile als Favorite
        /// </summary>
        /// <param name="sKey">  </param>
        public void SetFavoriteProfile(string sKey)
        {
            // Adding an existing key does nothing, so the list never holds duplicates added
            // through this method.
            if (m_favoriteProfiles.Contains(sKey)) return; // is already favorite

            m_favoriteProfiles.Add(sKey);

            StoreFavoriteProfiles();
        }

        private void setCurrentLanguage()
        {
            // The system language is used first and en-us when it is empty; a language saved in
            // the engine's settings overrides both.
            string uselang = LangID2.Interop.LanguageID.SystemLanguageID.FullID;

            if (uselang.Length == 0)
                uselang = "en-us";

            uselang = Moviestudio.Instance.LoadString(VideoConverter.Classes.GlobalDefines.REG_CURRENT_LANGUAGE, uselang);

            LangID2.Interop.LanguageID lang = new LangID2.Interop.LanguageID(uselang);

            Log.Info("MS+BApp setting the current language to " + uselang);

            AshLangManager.CurrentLanguage = new LangID2.Interop.LanguageID(uselang);

            // The network library receives the same language ID as AshLangManager.
            Ash_Inet2.ainet_SetProductLang(lang.FullID);
        }

        /// <summary>
        /// entfernt das Profile aus den Favorites
        /// </summary>
        /// <param name="sKey">  </param>
        public void RemoveFavoriteProfile(string sKey)
        {
            // Removing a key that is not a favorite does nothing and does not rewrite the
            // registry.
            if (!m_favoriteProfiles.Contains(sKey)) return; // no favorite

            m_favoriteProfiles.Remove(sKey);

            StoreFavoriteProfiles();
        }

        private void LoadFavoriteProfiles()
        {
            // Without a stored value, a fixed list of profile hash keys is used; a stored empty
            // string splits into a list with one empty entry.
            string favstr = Utils.GetRegistryStringValue(GlobalDefines.RegFavoriteProfiles, "826549914;826615450;-378915299;1245097742;2044911446");
            m_favoriteProfiles = new List<string>(favstr.Split(';'));
        }

        private void LoadLastSelectedProfile()
        {
            // The stored key is the string hash of a format's TextId, or of
            // "FormatTextId-ProfileTextId" when a profile was chosen, as written by
            // SaveLastSelectedProfile.
            string lastProfile = Utils.GetRegistryStringValue("lastFormat", "826549914");

            // A blank key, as saved when nothing was selected, falls back to the default profile.
            if (string.IsNullOrWhiteSpace(lastProfile))
            {
                SelectDefaultProfile();
                return;
            }

            FormatFactory fm = new FormatFactory();
            foreach ( Enumerations.Categories.Category category in System.Enum.GetValues(typeof(Enumerations.Categories.Category)) )
            {
                var formatList = fm.GetFormatList(category);
                foreach ( var entry in formatList )
                {
                    // A format-level match sets the format and category and leaves any previous
                    // profile in place.
                    string hash = entry.Format.TextId.GetHashCode() + "";

                    if (hash.Equals(lastProfile))
                    {
                        AppInfo.Instance.MsbObject.Format = entry.Format;
                        AppInfo.Instance.MsbObject.Category = Enumerations.Categories.GetCategoryFromMovieStudioCategory(entry.Format.MediaFormatSubType);
                        return;
                    }

                    for (int nCount = 0; nCount < entry.Format.ProfileCount; nCount++)
                    {
                        using (MovieStudio.Interop.Profile.Profile profile = entry.Format.GetProfile(nCount) )
                        {
                            // For example, format TextId "mp4" and profile TextId "hd" hash
                            // "mp4-hd"; the matching profile's index becomes the ProfileIndex
                            // later used to save it.
                            hash = (entry.Format.TextId + "-" + profile.TextId).GetHashCode() + "";

                            if (hash.Equals(lastProfile))
                            {
                                AppInfo.Instance.MsbObject.Format = entry.Format;
                                AppInfo.Instance.MsbObject.Profile = new FormatProfile(profile.Text, profile.TranslatedText, profile.IconName, nCount, 1.0f, profile.ProfileType, true);
                                AppInfo.Instance.MsbObject.Category = Enumerations.Categories.GetCategoryFromMovieStudioCategory(entry.Format.MediaFormatSubType);
                                return;
                            }
                        }
                    }
                }
            }

            // Reached when no format or profile in any category produces the stored hash.
            SelectDefaultProfile();
        }

        private void SelectDefaultProfile()
        {
            FormatFactory fm = new FormatFactory();
            // Takes the first format of the msb_None category, or of msb_Convert if that list is
            // empty; if both are empty, nothing is selected.
            var defaultProfiles = fm.GetFormatList(Enumerations.Categories.Category.msb_None);
            if (!defaultProfiles.Any())
                defaultProfiles = fm.GetFormatList(Enumerations.Categories.Category.msb_Convert);

            if (defaultProfiles.Any())
            {
                var formatInfo = defaultProfiles.First();
                AppInfo.Instance.MsbObject.Format = formatInfo.Format;

                if (formatInfo.Profile != null)
                {
                    int nCount = 0;
                    // Finds the index of the profile whose TextId matches the default entry's
                    // profile and keeps 0 when none matches.
                    for (int nFIndex = 0; nFIndex < formatInfo.Format.ProfileCount; nFIndex++)
                    {
                        using (MovieStudio.Interop.Profile.Profile profile = formatInfo.Format.GetProfile(nFIndex))
                        {
                            if (profile.TextId.Equals(formatInfo.Profile.TextId))
                            {
                                nCount = nFIndex;
                                break;
                            }
                        }
                    }


                    AppInfo.Instance.MsbObject.Profile = new FormatProfile(formatInfo.Profile.Text, formatInfo.Profile.TranslatedText,
                                                                            formatInfo.Profile.IconName, nCount, 1.0f,
                                                                            formatInfo.Profile.ProfileType, true);
                }
            }
        }

        private void SaveLastSelectedProfile()
        {
            string stored = "";

            // Mirrors the lookup in LoadLastSelectedProfile: a profile selection hashes
            // "FormatTextId-ProfileTextId", a format-only selection hashes the format TextId.
            if (AppInfo.Instance.MsbObject.Profile != null)
            {
                using (MovieStudio.Interop.Profile.Profile profile = AppInfo.Instance.MsbObject.Format.GetProfile(AppInfo.Instance.MsbObject.Profile.ProfileIndex))
                {
                    stored = (AppInfo.Instance.MsbObject.Format.TextId + "-" + profile.TextId).GetHashCode() + "";
                }
            }
            else if (AppInfo.Instance.MsbObject.Format != null)
            {
                stored = (AppInfo.Instance.MsbObject.Format.TextId).GetHashCode() + "";
            }

            // With neither a profile nor a format set, an empty string is stored, and the next
            // start then selects the default profile.
            Utils.SetRegistryValue("lastFormat", stored);
        }

        #endregion Methods 

        /// <summary>
        /// Holds the first hardware check failure from App_AfterStartup; it stays null when both
        /// checks pass.
        /// </summary>
        public StartupErrorCheck StartupError { get; private set; }
    }
}

/*
 * Holds application-wide state in one lazily created instance: the profile and theme locations,
 * the current converter object, the format manager and the main window's wizard parts. Its
 * constructor creates the per-user settings folders. The profile path resolves to the user's copy
 * when it exists and to the installation copy otherwise.
 */
using Common.Classes;
using Common.Logging;
using Common.Logging.Classes;
using Common.Wizard.Interfaces;
using VideoConverter.Classes;
using Peru;

namespace VideoConverter
{
    public class AppInfo
    {
        #region Fields (4)

        private static readonly object InstanceLock = new object();

        private static AppInfo _instance;

        private VideoConverterObject m_msbObject;

        private ThemeManager m_themeManager;

        private Uri m_profileBasePath;

        #endregion Fields

        // Private Constructors (1)
        #region Properties (11)

        public static AppInfo Instance
        {
            get
            {
                // The lock ensures concurrent first accesses create a single instance.
                lock (InstanceLock)
                    return _instance ?? (_instance = new AppInfo());
            }
        }

        private AppInfo()
        {
            // init the profile and theme paths

            Uri exe = Peru.System.GetMainExecutableFile();

            // Creates "<app data>/<application name>/profiles/" for user profile files;
            // installation paths are relative to the main executable's folder.
            Uri appData = Peru.System.GetUserFilesFolder(Peru.System.UserFilesFolderTypes.ApplicationSettingsAppData);
            Uri homeDir = new Uri(appData, new Uri(Codeman.ApplicationName + "/"));
            Peru.System.CreateFolder(homeDir, false);
            ProfileUserPath = new Uri(homeDir, new Uri("profiles/profile.xml"));
            Peru.System.CreateFolder(ProfileUserPath.ParentFolderURI, false);

            ProfileBasePath = new Uri(exe.FolderURI, new Uri(@"profile/profile.xml"));

            ThemesPath = new Uri(exe.FolderURI, new Uri("menutheme/"));
        }

        public MainWindow MainWindow { get; set; }

        public IWizard Wizard { get; set; }

        public Common.IWizardPage MainPage { get; set; }

        /// <summary>
        /// Always returns the installation profile path, even when a user copy exists and
        /// ProfileBasePath would return that copy.
        /// </summary>
        public Uri GetBasePathReal()
        {
            return m_profileBasePath;
        }

        public VideoConverterObject MsbObject
        {
            get { return m_msbObject; }
            set
            {
                // Assigning the current object again does nothing; replacing it calls Clear on the
                // previous object first.
                if (m_msbObject == value) return;
                if (m_msbObject != null)
                    m_msbObject.Clear();
                m_msbObject = value;
            }
        }

        public FormatManager ProfileManager { get; set; }

        public Uri ProfileBasePath
        {
            get
            {
                // Prefers the user profile file when it exists; the setter only replaces the
                // installation path.
                if (Peru.System.FileExists(ProfileUserPath))
                    return ProfileUserPath;
                return m_profileBasePath;
            }
            set { m_profileBasePath = value; }
        }

        public Uri ThemesPath { get; set; }

        public bool SuccessfulProgress { get; set; }


        public double CompleteDuration { get; set; }

        public ThemeManager ThemeManager
        {
            get { return m_themeManager; }
            set
            {
                // Replacing the theme manager disposes the previous one; assigning the same
                // instance does nothing.
                if (m_themeManager == value) return;
                if (m_themeManager != null)
                    m_themeManager.Dispose();
                m_themeManager = value;
            }
        }

        public Uri ProfileUserPath { get; set; }

        #endregion Properties
    }
}

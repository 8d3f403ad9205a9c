/*
 * Topmost popup window that hosts a folder picker control. The constructor wires the picker's
 * selection and new-folder events and the window's Deactivated event, and the default folder is
 * loaded once the content has rendered. Picking a folder stores it as the target and in the
 * registry, then runs the closed callback and hides the window. Losing focus does the same unless
 * a new-folder window is open. Deinit deinitialises the picker and closes the window for good.
 */
using System.Windows;

namespace VideoConverter
{
    /// <summary>
    /// SelectTargetFolderWindow.xaml - Hosts the target folder selection
    /// </summary>
    public partial class SelectTargetFolderWindow : Window
    {
        public delegate void SelectTargetWindowClosed();
        private SelectTargetWindowClosed m_closedHandler;

        /// <summary>
        /// True while the new-folder window is open. That window takes focus and would otherwise
        /// trigger the hide on deactivation.
        /// </summary>
        private bool m_bBlockWindowCloseOnFocusLost;
        #region constructors
        public SelectTargetFolderWindow(SelectTargetWindowClosed closedHandler)
        {
            InitializeComponent();

            TargetFolder.OwnerWindow = this; 

            this.Topmost = true;
            m_bBlockWindowCloseOnFocusLost = false;
            m_closedHandler = closedHandler;
            this.Deactivated += new System.EventHandler(SelectTargetFolderWindow_Deactivated);

            TargetFolder.OnFolderSelected += OnFolderSelected;
            TargetFolder.OnNewFolderWindowOpen += OnNewFolderWindowOpened;
            this.ContentRendered += new System.EventHandler(SelectTargetFolderWindow_ContentRendered);

            TargetFolder.Init();
        }

        void SelectTargetFolderWindow_ContentRendered(object sender, System.EventArgs e)
        {
            // Runs after the content has rendered, so the picker is already on screen when the
            // current target folder is loaded.
            TargetFolder.LoadDefaultFolder(AppInfo.Instance.MsbObject.TargetUri);
        }
        #endregion

        #region public methods
        /// <summary>
        /// Deinits all content in the page 
        /// </summary>
        public void Deinit()
        {
            TargetFolder.Deinit();
            Close();
        }
        #endregion
        #region private member 
        void OnNewFolderWindowOpened(bool bOpened)
        {
            m_bBlockWindowCloseOnFocusLost = bOpened;
        }

        void OnFolderSelected(Peru.Uri newFolder)
        {
            AppInfo.Instance.MsbObject.TargetUri = newFolder;
            // The registry keeps the folder as its string form.
            Classes.Utils.SetRegistryValue(Classes.GlobalDefines.REG_LAST_TARGET_FOLDER, newFolder.ToString());
            HandleClose();
        }


        private void HandleClose()
        {
            // The callback runs before hiding. The window is only hidden, so it can be shown
            // again; only Deinit closes it.
            m_closedHandler();
            this.Hide();
        }

        private void SelectTargetFolderWindow_Deactivated(object sender, System.EventArgs e)
        {
            // The IsVisible check skips deactivations that arrive once the window is already
            // hidden, so the closed callback is not repeated.
            if (this.IsVisible && !m_bBlockWindowCloseOnFocusLost)
            {
                HandleClose();
            }
        } 
        #endregion
    } // class
} //namespace

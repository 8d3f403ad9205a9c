/*
 * Collects the files to encrypt on a background worker, shows their count and total size while it
 * runs, and checks the file limit, destination folder and filename before the wizard can move
 * forward. OnEnter creates the worker and attaches its status, message-box and finished handlers
 * only when moving forward, and OnEntered starts it. The worker field also serves as a busy flag:
 * CanLeavePage refuses while it is set, and the finished handler clears it. Worker callbacks run
 * UI work through Dispatcher.Invoke, and ProgressChange subscribers are told None, InProgress and
 * Finished. AbortProcess only sets IsAborted on the shared data, and the status handler passes
 * that back to the worker as false.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Media.Animation;
using PrivacyProtector.classes;
using Common.Wizard.Interfaces;
using PrivacyProtector.wizard.classes;
using PrivacyProtector.Interop.classes;
using PrivacyProtector.classes.utils;
using Ash_Lang2.Interop;
using Adav2.Interop;
using Peru;
using Common;
using Common.Logging.Interfaces;
using Common.Logging.Classes;

namespace PrivacyProtector.wizard
{
    public partial class DestinationPage : System.Windows.Controls.UserControl, IAbortableWizardPage
    {
        /// <summary>
        /// One logger shared by every instance, used for folder choices, worker results and aborts.
        /// </summary>
        static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        PrivacyProtector.wizard.classes.EncryptionData m_data;
        /// <summary>
        /// Non-null from OnEnter until the worker reports it has finished; CanLeavePage reads it as
        /// "still enumerating".
        /// </summary>
        FileCollectorBackgroundWorker m_FileCollectorWorker = null;
        /// <summary>
        /// Multicast delegate behind the ProgressChange event; it is null when nothing is
        /// subscribed, hence the checks before each call.
        /// </summary>
        Constants.OnProgressHandler m_progressHandlers;

        public DestinationPage(PrivacyProtector.wizard.classes.EncryptionData data)
        {
            m_data = data;

            InitializeComponent();

            this.DataContext = data;

            Loaded += new System.Windows.RoutedEventHandler(DestinationPage_Loaded);
        }

        void DestinationPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Visibility follows the feature flag on every Loaded event; a value of 0 hides both
            // secure-delete options.
            if (PPApp.Instance.Features.bEnableSecureDelete == 0)
            {
                secureDeleteFilesCheckbox.Visibility = Visibility.Collapsed;
                deleteLockedFilesOnRebootCheckBox.Visibility = Visibility.Collapsed;
            }
            else
            {
                secureDeleteFilesCheckbox.Visibility = Visibility.Visible;
                deleteLockedFilesOnRebootCheckBox.Visibility = Visibility.Visible;
            }
        }

        private void SelectFolderButton_Click(object sender, System.EventArgs e)
        {
            log.Info("DestinationPage - called select folder");

            FolderBrowserDialog dlg = new FolderBrowserDialog();
            dlg.Description = Lang._("PrivacyProtector.wizard.DestinationPage.SelectFolder", "Select Folder");

            // The previous destination is preselected only if that folder still exists; otherwise
            // the dialog opens at its own default.
            Peru.Uri initialPath = m_data.DestinationFolderUri;
            if ((initialPath != null) && (Peru.System.FolderExists(initialPath)))
            {
                dlg.SelectedPath = Pathes.UriToNativePath(initialPath);
            }
            

            if(dlg.ShowDialog() == DialogResult.OK)
            {
                string path = dlg.SelectedPath;
                // Ensures the stored destination always ends with a separator, so "C:\Data"
                // becomes "C:\Data\".
                if(!path.EndsWith("\\"))
                    path += "\\";

                log.Info("DestinationPage - selected folder: " + path);

                m_data.DestinationFolderUri = Pathes.NativePathToUri(path);

                // The result is ignored here; CanLeavePage repeats this check and blocks leaving
                // when it returns false.
                utils.CheckReadOnlyDestinationFolder(m_data.DestinationFolderUri);
            }

            dlg.Dispose();
        }

        public bool IsAborted
        {
            get { return m_data.IsAborted; }            
        }

        public bool CanLeavePage(bool nextPage)
        {
            // Blocks leaving in both directions while files are still being collected.
            if (m_FileCollectorWorker != null) // currently enumerating files
                return false;

            if (!nextPage)
            {
                // update defaults folder    
                m_data.StoreDefaultValues();
                return true;
            }

            // convert key files to normal files
            int keyFilesCount = m_data.GetOutputFileListKeyFilesCount();
            // Key files are counted apart from ordinary files. When originals are to be deleted,
            // the user must confirm before key files are moved into the normal list; answering No
            // skips the move, and the remaining checks still run.
            if (keyFilesCount > 0)
            {
                // deleting of original files selected?
                if (m_data.DeleteOriginalFiles)
                {
                    string msg = Lang._("PrivacyProtector.keyfilesSelected.text", "Your selection contains at least one security key. After deleting the security key, it is impossible to decrypt files which were encrypted with this security key.\nDo you really want to delete the security key file?");
                    string sTitle = Lang._("PrivacyProtector.keyfilesSelected.caption", "Key files selected");
                    DialogResult answer = MainWindow.Instance.ShowMessage(msg, sTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question, 0);
                    if (answer == DialogResult.Yes) 
                        m_data.TransferKeyFilesToNormalFiles();
                }
                else
                {
                    // simply transfer keyfiles
                    m_data.TransferKeyFilesToNormalFiles();
                }                    
            }

            if (m_data.GetOutputFileListOkCount() == 0)
            {
                // setup error message
                MainWindow.Instance.ShowMessage(m_data.NoFilesSelectedErrorText, m_data.NoFilesSelectedErrorCaption, 
                    MessageBoxButton.OK, MessageBoxImage.Hand, 0);

                // Along with the message, the progress control is switched to its failed state.
                ShowProgress(false, true);
                return false;
            }


            // exceeding file size limited ?
            if (m_data.FileLimitBytes > 0 && m_data.FileLimitBytes < m_data.GetOutputFileListOkSize())
            {
                // setup error message
                string sTitle = m_data.FileLimitReasonErrorCaption;
                string sText = m_data.FileLimitReasonErrorText;

                // Dispatcher.Invoke runs synchronously on the UI thread, so calling the worker's
                // message helper from here works like a direct call.
                if (sText.Length > 0)
                    m_FileCollectorWorker_ShowMessageBox(null, 
                        sTitle, sText, MessageBoxButtons.OK, MessageBoxIcon.Hand);

                return false;
            }


            // check if output folder selected ?
            if (m_data.DestinationFolderUri == null)
            {
                // setup error message
                string sText = Lang._("PrivacyProtector.DestinationPage.NoDestinationFolder.Text", "Please select a destination folder for the encryption.");
                string sCaption = Lang._("PrivacyProtector.DestinationPage.NoDestinationFolder.Caption", "No destination folder");

                MainWindow.Instance.ShowMessage(sText, sCaption,
                    MessageBoxButton.OK, MessageBoxImage.Hand, 0);

                return false;
            }

            // check filename
            string strippedFilename = m_data.RemoveAllPPRelatedExtensions(m_data.OutputFilename);
            if (strippedFilename.Length < 1)
            {
                // setup error message
                string sText = Lang._("PrivacyProtector.DestinationPage.NoFilename.Text", "Please select a destination filename for the encryption.");
                string sCaption = Lang._("PrivacyProtector.DestinationPage.NoFilename.Caption", "No destination filename");

                // show error message
                MainWindow.Instance.ShowMessage(sText, sCaption,
                    MessageBoxButton.OK, MessageBoxImage.Hand, 0);

                return false;
            }

            // check if output folder ist read only
            if (!utils.CheckReadOnlyDestinationFolder(m_data.DestinationFolderUri))
                return false;

            // update defaults
            m_data.StoreDefaultValues();

            return true;
        }

        public string HelpTopic
        {
            get { return PrivacyProtector.classes.Globals.HelpIDDestinationPage; }
        }

        public void OnEnter(bool nextPage)
        {
            // Coming back from a later page keeps the earlier collection results; counting
            // restarts only when entering forward.
            if (!nextPage) return;

            this.countingFilesLabel.Visibility = Visibility.Visible;
            BeginStoryboard((Storyboard)Resources["showCountingFilesLabel"]);

            stepControl.setStep(m_data.DestinationPageNumber, m_data.TotalPageNumbers);
            stepControl.StepDescription = m_data.DestinationPageDescription;

            ShowProgress(true, false);

            // check if self extracing allowed
            if (m_data.AllowSelfExtract == false)
            {
                CheckboxSelfExtract.Visibility = Visibility.Collapsed;
            }
            else
            {
                CheckboxSelfExtract.Visibility = Visibility.Visible;
            }

            // check if delete archive after cd/dvd burn is allowed
            if (m_data.AllowDeleteAfterBurn == false)
            {
                    CheckboxDeleteArchiveAfterBurning.Visibility = Visibility.Collapsed;
            }
            else
            {
                CheckboxDeleteArchiveAfterBurning.Visibility = Visibility.Visible;
            }

            // collect files

            m_FileCollectorWorker = new FileCollectorBackgroundWorker(m_data);            

            m_FileCollectorWorker.UpdateStatusHandler += m_FileCollectorWorker_UpdateStatus;
            m_FileCollectorWorker.ShowMessageBoxHandler += m_FileCollectorWorker_ShowMessageBox;
            m_FileCollectorWorker.WorkerFinishedHandler += m_FileCollectorWorker_WorkerFinished;

            // Reports None so subscribers reset before collection begins.
            if (m_progressHandlers != null)
            {
                if (ParentWizard != null)
                    m_progressHandlers(ParentWizard.Target as IWizard, this, Constants.ProgressState.None);
            }
        }

        public void OnEntered(bool nextPage)
        {
            if (!nextPage) return;

            // Relies on OnEnter(true) having just created the worker; it starts once the page has
            // been entered.
            m_FileCollectorWorker.RunWorkerAsync();            
        }

        public void OnLeave(bool nextPage)
        {
            if (!nextPage)
                return;

            // auto correct output filename if self extract option has been changed
            m_data.AutocorrectFileName(m_data.MakeSelfExtract, false);
        }


        public IWizardPage Prev
        {
            get;
            set;        
        }


        private void ShowProgress(bool bProgressVisible, bool bFail)
        {
            this.ProgressControl.ShowProgress(bProgressVisible, bFail);
        }


        private void CheckboxSelfExtract_Checked(object sender, RoutedEventArgs e)
        {
            // auto correct output filename if self extract option has been changed
            m_data.AutocorrectFileName(true, true);
        }

        private void CheckboxSelfExtract_Unchecked(object sender, RoutedEventArgs e)
        {
            // auto correct output filename if self extract option has been changed
            m_data.AutocorrectFileName(false, true);
        }


        /// <summary>
        /// Called by the worker, which waits in Dispatcher.Invoke until the labels are updated. It
        /// returns false once an abort has been requested, so the worker learns to stop.
        /// </summary>
        private bool m_FileCollectorWorker_UpdateStatus(object sender, int nFileCount, long nFileSize)
        {
            bool bResult = true;

            // This flag is local and starts false on every call, so InProgress is reported to
            // subscribers on each status update.
            bool bStatusChanged = false;

            // access to winforms controls only from main Thread (WinForms)
            this.Dispatcher.Invoke((Action)(() =>
            {
                if (m_progressHandlers != null)
                {
                    // data collection in progress
                    if (!bStatusChanged)
                    {
                        bStatusChanged = true;

                        if (m_progressHandlers != null)
                            m_progressHandlers(ParentWizard.Target as IWizard, this, Constants.ProgressState.InProgress);
                    }
                }

                // Update size of archive and original size
                string sValue = "", sUnit = "";
                // Converts the byte count into a display value and unit pair, which fill two
                // separate labels.
                PrivacyProtector.classes.utils.common.bytesToDisplayData(nFileSize, ref sValue, ref sUnit);
                this.ArchiveSizeLabelValue.Content = sValue;
                this.ArchiveSizeLabelUnit.Content = sUnit;

                this.FilecountLabel.Content = nFileCount.ToString();

                // Read inside the dispatcher call, so it reflects any abort set on the UI thread.
                bResult = !m_data.IsAborted;
            }));

            return bResult;
        }

        private DialogResult m_FileCollectorWorker_ShowMessageBox(object sender, string sCaption, string sText, System.Windows.Forms.MessageBoxButtons buttons, System.Windows.Forms.MessageBoxIcon icon)
        {
            // Invoke is synchronous, so result holds the user's answer by the time it is returned.
            DialogResult result = DialogResult.No;

            // access to winforms controls only from main Thread (WinForms)
            this.Dispatcher.Invoke((Action)(() =>
            {
                result = MainWindow.Instance.ShowMessage(sText, sCaption, buttons, icon, 0);
            }));

            return result;
        }

        private void m_FileCollectorWorker_WorkerFinished(object sender)
        {
            log.Info("Destinationpage - FileCollectorWorker results: aborted: " + m_data.IsAborted.ToString() + "errorresult: " + m_data.LastError.ToString());

            // Cleared first, which lets CanLeavePage allow leaving from this point on.
            m_FileCollectorWorker = null;

            m_data.AutoInitDefaultName();

            // hide countinf files label
            Storyboard hideStoryboard = ((Storyboard)Resources["hideCountingFilesLabel"]).Clone();
            hideStoryboard.Completed += (sender2, args2) =>
            {
                this.countingFilesLabel.Visibility = Visibility.Hidden;
            };
            BeginStoryboard(hideStoryboard);

            log.Info("FileCollectorWorker fileokcount: " + m_data.GetOutputFileListOkCount());
            log.Info("FileCollectorWorker folderokcount: " + m_data.GetOutputFolderListOkCount());
            log.Info("FileCollectorWorker osfilecount: " + m_data.GetOutputFileListOsCount());
            log.Info("FileCollectorWorker keyfilescount: " + m_data.GetOutputFileListKeyFilesCount());
            log.Info("FileCollectorWorker encryptedcount: " + m_data.GetOutputFileListEncryptedCount());

            // check if result is ok
            bool bResult = ((m_data.GetOutputFileListOkCount() + m_data.GetOutputFileListKeyFilesCount()) > 0) && m_data.IsAborted == false;

            // check if directory to large
            if (bResult && m_data.FileLimitBytes > 0 && m_data.FileLimitBytes < m_data.GetOutputFileListOkSize())
            {
                log.Info("FileCollectorWorker - file limit reached: " + m_data.FileLimitBytes.ToString());
                string sTitle = m_data.FileLimitReasonErrorCaption;
                string sText = m_data.FileLimitReasonErrorText;

                if (sText.Length > 0)
                    m_FileCollectorWorker_ShowMessageBox(null,
                        sTitle, sText, MessageBoxButtons.OK, MessageBoxIcon.Hand);

                bResult = false;
            }

            // Leaves the progress control in its failed state whenever bResult is false.
            ShowProgress(false, !bResult);

            if (m_progressHandlers != null)
            {
                if (ParentWizard != null)
                    m_progressHandlers(ParentWizard.Target as IWizard, this, Constants.ProgressState.Finished);
            }
        }

        public IWizardPage Next
        {
            get;
            set;
        }

        /// <summary>
        /// Custom accessors route subscriptions into m_progressHandlers, which the page invokes
        /// directly.
        /// </summary>
        public event Constants.OnProgressHandler ProgressChange
        {
            add
            {
                m_progressHandlers += value;
            }
            remove
            {
                m_progressHandlers -= value;
            }
        }

        /// <summary>
        /// Sets only the flag; the worker sees it as a false return from its next UpdateStatus
        /// call.
        /// </summary>
        public void AbortProcess()
        {
            // ask for user confirmation
            if (!MainWindow.Instance.AskForCancel())
                return;
            
            log.Info("Destinationpage abort initiated: " + m_data.GetOutputFileListOkCount());
            m_data.IsAborted = true;
        }

        /// <summary>
        /// Weak reference to the owning wizard; its Target is cast to IWizard when progress is
        /// reported.
        /// </summary>
        public WeakReference ParentWizard
        {
            get;
            set;
        }
    }
}

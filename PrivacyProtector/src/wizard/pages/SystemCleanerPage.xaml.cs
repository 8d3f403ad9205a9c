using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Ash_Lang2.Interop;
using Common;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using PrivacyProtector.classes;
using PrivacyProtector.Interop.classes;
using PrivacyProtector.wizard.classes;

namespace PrivacyProtector.wizard.pages
{
    /// <summary>
    /// Scans the system for privacy issues when it is shown, lists them by cleaner group and
    /// cleans the selected ones. The scan and the clean run on their background workers; their
    /// callbacks come from the native cleaner on the worker thread and are handed to the page's
    /// thread here.
    /// </summary>
    public partial class SystemCleanerPage : UserControl, IWizardPage
    {
        static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Privacy issues a trial version may clean per scan; the objects found after them (and
        /// groups that begin after them) stay locked.
        /// </summary>
        private const int TRIAL_OBJECT_QUOTA = 5;

        private CleanSystemData m_data;
        private PPCleanerAppObject m_cleaner;

        /// <summary>
        /// The scan or clean worker while it runs, else null.
        /// </summary>
        private AshBackgroundWorker m_worker;
        private bool m_bScanStarted;

        private Dictionary<int, CleanerGroupItem> m_groups = new Dictionary<int, CleanerGroupItem>();
        private Dictionary<int, int> m_objectGroupIds = new Dictionary<int, int>();
        private Dictionary<int, int> m_groupObjectCounts = new Dictionary<int, int>();
        private int m_nCurrentGroupId = -1;
        private int m_nObjectCount;

        public SystemCleanerPage()
        {
            InitializeComponent();

            m_data = new CleanSystemData("CleanSystem");
            m_data.InitDefaultValues();

            TitleText.Text = Lang._("PrivacyProtector.SystemCleanerPage.Title", "Scan and clean the system");
            DescriptionText.Text = Lang._("PrivacyProtector.SystemCleanerPage.Description", "Traces of your activities are searched for. Select the ones to remove and click Clean.");
            SelectAllText.Text = Lang._("PrivacyProtector.SystemCleanerPage.SelectAll", "Select all");
            AbortButton.Content = Lang._("PrivacyProtector.SystemCleanerPage.Abort", "Abort");
            CleanButton.Content = Lang._("PrivacyProtector.SystemCleanerPage.Clean", "Clean");
            CloseButton.Content = Lang._("PrivacyProtector.SystemCleanerPage.Close", "Close");
            AbortButton.Visibility = Visibility.Collapsed;

            SelectAllToggle.IsChecked = true;
            SelectAllToggle.PropertyChanged += SelectAllToggle_PropertyChanged;
            StatusControl.SummaryChanged += (sender, e) => updateCleanButton();

            Loaded += SystemCleanerPage_Loaded;
        }

        private void SystemCleanerPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded comes again whenever the page is put back into the window; one scan is enough.
            if (m_bScanStarted)
                return;
            m_bScanStarted = true;

            if (!m_data.Check())
                return;

            m_cleaner = PPApp.Instance.CreateCleanerAppObject();
            if (m_cleaner == null)
            {
                log.Error("SystemCleanerPage - could not create the cleaner");
                showError();
                return;
            }

            log.Info("SystemCleanerPage - start scan");
            ScanSystemBackgroundWorker worker = new ScanSystemBackgroundWorker(m_data);
            worker.UpdateObjProgressState += ScanWorker_UpdateObjProgressState;
            worker.RunWorkerCompleted += ScanWorker_RunWorkerCompleted;
            setWorker(worker);
            worker.RunWorkerAsync(new ScanSystemBackgroundWorker.StartParams() { cleanerAppObject = m_cleaner });
        }

        /// <summary>
        /// Called on the worker thread. A non-zero result asks the cleaner to stop.
        /// </summary>
        private int ScanWorker_UpdateObjProgressState(object sender, CleanerState state, int nUniqueId, string sText, double fValue, int nCount)
        {
            string sUniqueGroupName = state == CleanerState.cs_NewGroupScan ? m_cleaner.GetUniqueGroupName(nUniqueId) : null;

            Dispatcher.Invoke((Action)(() =>
            {
                handleScanState(state, nUniqueId, sUniqueGroupName, sText, nCount);
                StatusControl.ShowProgress(sText, fValue * 100);
            }));

            return m_data.IsAborted ? 1 : 0;
        }

        private void handleScanState(CleanerState state, int nUniqueId, string sUniqueGroupName, string sText, int nCount)
        {
            CleanerGroupItem group;

            switch (state)
            {
                case CleanerState.cs_NewGroupScan:
                    group = new CleanerGroupItem(nUniqueId, sUniqueGroupName, sText, StatusControl, TRIAL_OBJECT_QUOTA - m_nObjectCount);
                    m_groups[nUniqueId] = group;
                    m_groupObjectCounts[nUniqueId] = 0;
                    m_nCurrentGroupId = nUniqueId;
                    GroupPanel.Children.Add(group);
                    break;

                case CleanerState.cs_NewObjectScan:
                    // An object belongs to the group begun last and is one privacy issue until the
                    // cleaner reports another count for it. The cleaner tells no level.
                    if (!m_groups.TryGetValue(m_nCurrentGroupId, out group))
                        break;
                    m_objectGroupIds[nUniqueId] = m_nCurrentGroupId;
                    ++m_groupObjectCounts[m_nCurrentGroupId];
                    group.AddObject(nUniqueId, sText, PrivacyLevel.pl_dubious, TRIAL_OBJECT_QUOTA - m_nObjectCount);
                    group.UpdateObjectCounter(nUniqueId, 1);
                    ++m_nObjectCount;
                    break;

                case CleanerState.cs_ObjectUpdateScan:
                    if (findGroup(nUniqueId, out group))
                        group.UpdateObjectCounter(nUniqueId, nCount);
                    break;

                case CleanerState.cs_GroupEndScan:
                    // A group without findings shows no items and no check box.
                    if (m_groups.TryGetValue(nUniqueId, out group) && m_groupObjectCounts[nUniqueId] == 0)
                        group.HandleRemoveObject(nUniqueId, true);
                    break;
            }
        }

        private void ScanWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            log.Info("SystemCleanerPage - scan finished: " + m_data.LastError + ", aborted: " + m_data.IsAborted);
            setWorker(null);

            if (m_data.LastError < 0 && !m_data.IsAborted)
            {
                showError();
                return;
            }

            StatusControl.ShowProgress(Lang._("PrivacyProtector.SystemCleanerPage.ScanFinished", "The scan has finished."), 100);
            updateCleanButton();
        }

        private void CleanButton_Click(object sender, RoutedEventArgs e)
        {
            if (m_worker != null)
                return;

            log.Info("SystemCleanerPage - start clean");
            // A restore point first, so that the system can be brought back to its state before
            // the clean.
            if (PPApp.Instance.StartSystemRestore() < 0)
                log.Warning("SystemCleanerPage - no system restore point");

            CleanSystemBackgroundWorker worker = new CleanSystemBackgroundWorker(m_data);
            worker.UpdateObjProgressState += CleanWorker_UpdateObjProgressState;
            worker.ObjectCleanEnabled += CleanWorker_ObjectCleanEnabled;
            worker.UpdateObjCleanState += CleanWorker_UpdateObjCleanState;
            worker.RunWorkerCompleted += CleanWorker_RunWorkerCompleted;
            setWorker(worker);
            worker.RunWorkerAsync(new CleanSystemBackgroundWorker.StartParams() { cleanerAppObject = m_cleaner });
        }

        private int CleanWorker_UpdateObjProgressState(object sender, CleanerState state, int nUniqueId, string sText, double fValue, int nCount)
        {
            Dispatcher.Invoke((Action)(() => StatusControl.ShowProgress(sText, fValue * 100)));
            return m_data.IsAborted ? 1 : 0;
        }

        /// <summary>
        /// An object is cleaned only when it and its group are selected (a deselected group keeps
        /// its items' own check marks but counts none of them).
        /// </summary>
        private bool CleanWorker_ObjectCleanEnabled(object sender, int nUniqueId)
        {
            bool bEnabled = false;

            Dispatcher.Invoke((Action)(() =>
            {
                CleanerGroupItem group;
                int nGroupId;

                if (m_groups.TryGetValue(nUniqueId, out group))
                    bEnabled = group.IsObjectSelected(nUniqueId);
                else if (m_objectGroupIds.TryGetValue(nUniqueId, out nGroupId) && m_groups.TryGetValue(nGroupId, out group))
                    bEnabled = group.IsObjectSelected(nGroupId) && group.IsObjectSelected(nUniqueId);
            }));

            return bEnabled && !m_data.IsAborted;
        }

        private int CleanWorker_UpdateObjCleanState(object sender, int nUniqueId, CleanerResult nResult)
        {
            Dispatcher.Invoke((Action)(() =>
            {
                CleanerGroupItem group;
                if (findGroup(nUniqueId, out group))
                    group.SetCleanerResult(nUniqueId, nResult);
            }));

            return 0;
        }

        private void CleanWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            log.Info("SystemCleanerPage - clean finished: " + m_data.LastError + ", aborted: " + m_data.IsAborted);
            setWorker(null);
            m_data.StoreDefaultValues();

            // -555: HandleAdminTasks has already told the user about the files it left.
            if (m_data.LastError == -555)
                return;

            if (m_data.LastError < 0 && !m_data.IsAborted)
            {
                showError();
                return;
            }

            string sText = Lang._("PrivacyProtector.SystemCleanerPage.CleanFinished", "The selected privacy issues have been removed.");
            StatusControl.ShowProgress(sText, 100);
            CleanButton.IsEnabled = false;
            MainWindow.Instance.ShowMessage(sText, Lang._("PrivacyProtector.SystemCleanerPage.CleanFinished.Caption", "System cleaned"),
                MessageBoxButton.OK, MessageBoxImage.Information, 0);
        }

        private void AbortButton_Click(object sender, RoutedEventArgs e)
        {
            if (m_worker == null || !MainWindow.Instance.AskForCancel())
                return;

            log.Info("SystemCleanerPage - abort");
            m_data.IsAborted = true;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            if (CanLeavePage(true))
                MainWindow.Instance.HandleMainCommand(MainCommands.menu_startpage);
        }

        /// <summary>
        /// Checked selects every item of every group, unchecked none (items the trial locks keep
        /// their state).
        /// </summary>
        private void SelectAllToggle_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            List<PrivacyLevel> levels = new List<PrivacyLevel>();
            if (SelectAllToggle.IsChecked)
                levels.AddRange((PrivacyLevel[])Enum.GetValues(typeof(PrivacyLevel)));

            foreach (CleanerGroupItem group in m_groups.Values)
                group.SetSelectedItems(levels);
        }

        private bool findGroup(int nObjectId, out CleanerGroupItem group)
        {
            int nGroupId;
            group = null;
            return m_objectGroupIds.TryGetValue(nObjectId, out nGroupId) && m_groups.TryGetValue(nGroupId, out group);
        }

        /// <summary>
        /// While a worker runs, the main menu is locked (so the program can't be closed), only
        /// Abort is offered and the tree can't be changed.
        /// </summary>
        private void setWorker(AshBackgroundWorker worker)
        {
            m_worker = worker;
            bool bRunning = worker != null;

            if (bRunning)
                MainWindow.Instance.DisableMainMenu();
            else
                MainWindow.Instance.EnableMainMenu();

            AbortButton.Visibility = bRunning ? Visibility.Visible : Visibility.Collapsed;
            CloseButton.Visibility = bRunning ? Visibility.Collapsed : Visibility.Visible;
            GroupPanel.IsEnabled = !bRunning;
            updateCleanButton();
        }

        private void updateCleanButton()
        {
            CleanButton.IsEnabled = m_worker == null && m_cleaner != null && StatusControl.SelectedCount > 0;
        }

        private void showError()
        {
            string sText = Lang._("PrivacyProtector.SystemCleanerPage.Error", "The system could not be scanned or cleaned (error %ERROR%).");
            StatusControl.ShowProgress(sText.Replace("%ERROR%", m_data.LastError.ToString()), 0);
            MainWindow.Instance.ShowMessage(sText.Replace("%ERROR%", m_data.LastError.ToString()),
                Lang._("PrivacyProtector.SystemCleanerPage.Error.Caption", "System cleaner"), MessageBoxButton.OK, MessageBoxImage.Error, 0);
        }

        #region IWizardPage

        public IWizardPage Next { get; set; }

        public IWizardPage Prev { get; set; }

        /// <summary>
        /// Not while the scan or the clean runs.
        /// </summary>
        public bool CanLeavePage(bool nextPage)
        {
            return m_worker == null;
        }

        public void OnEnter(bool nextPage)
        {
        }

        public void OnEntered(bool nextPage)
        {
        }

        public void OnLeave(bool nextPage)
        {
        }

        public string HelpTopic
        {
            get { return Globals.HelpIDCleanSystem; }
        }

        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Ash_Lang2.Interop;
using PrivacyProtector.wizard.classes.ScanTreeview;

namespace PrivacyProtector.wizard
{
    /// <summary>
    /// Progress of the scan or the clean, and the number of privacy issues found and selected in
    /// all cleaner groups. The root item of every group reports its caption and selection changes
    /// here.
    /// </summary>
    public partial class SystemCleanerStatusControl : UserControl, INotifyParentObject
    {
        /// <summary>
        /// The root items of the groups, held weakly like the tree control holds its items.
        /// </summary>
        private List<WeakReference> m_rootItems = new List<WeakReference>();

        /// <summary>
        /// Raised after the counts changed, e.g. when the user selects or deselects an item.
        /// </summary>
        public event EventHandler SummaryChanged;

        public SystemCleanerStatusControl()
        {
            InitializeComponent();
        }

        public void AddWeakRootTreeItemReference(CleanerScanTreeviewItem rootItem)
        {
            m_rootItems.Add(new WeakReference(rootItem));
            HandleUpdateCaptionsRecurse();
        }

        /// <summary>
        /// Privacy issues found in all groups.
        /// </summary>
        public int FoundCount
        {
            get { return getRootItems().Sum(item => item.ElementCounter); }
        }

        /// <summary>
        /// Privacy issues that a clean would remove: those of the selected items.
        /// </summary>
        public int SelectedCount
        {
            get { return getRootItems().Sum(item => item.PartialCount); }
        }

        /// <summary>
        /// fPercent runs from 0 to 100; an empty text keeps the one shown.
        /// </summary>
        public void ShowProgress(string sText, double fPercent)
        {
            if (!String.IsNullOrEmpty(sText))
                StatusText.Text = sText;
            StatusProgress.Value = fPercent;
        }

        public void HandleUpdateCaptionsRecurse()
        {
            string sText = Lang._("PrivacyProtector.SystemCleaner.Summary", "Privacy issues found: %TOTAL%, selected for cleaning: %PARTIAL%");
            SummaryText.Text = sText.Replace("%TOTAL%", FoundCount.ToString()).Replace("%PARTIAL%", SelectedCount.ToString());

            if (SummaryChanged != null)
            {
                SummaryChanged(this, EventArgs.Empty);
            }
        }

        public void HandleUpdateSelectionRecurse(bool bEnforceSelection, bool bQuiet)
        {
            HandleUpdateCaptionsRecurse();
        }

        private IEnumerable<CleanerScanTreeviewItem> getRootItems()
        {
            return m_rootItems.Select(reference => reference.Target as CleanerScanTreeviewItem).Where(item => item != null);
        }
    }
}

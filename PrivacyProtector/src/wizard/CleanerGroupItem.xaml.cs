using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using PrivacyProtector.wizard.classes.ScanTreeview;
using PrivacyProtector.Interop;
using PrivacyProtector.Interop.classes;

namespace PrivacyProtector.wizard {
    /// <summary>
    /// user control for cleaner scan treeview
    /// </summary>
    public partial class CleanerGroupItem : UserControl, ICleanerScanTreeviewEventListener {
        /// <summary>
        /// group id for cleaner group item
        /// </summary>
        private int m_nGroupId;
        /// <summary>
        /// caption for cleaner group item
        /// </summary>
        private string m_sCaption; // caption for the group
        /// <summary>
        /// tree control
        /// </summary>
        private CleanerScanTreeControl m_TreeControl; // the underlying control

        /// <summary>
        /// constructor
        /// </summary>
        public CleanerGroupItem(
            int nGroupId,
            string uniqueGroupName,
            string sCaption,
            SystemCleanerStatusControl pStatusControl,
            int nTrialUsage) {
            InitializeComponent();

            m_nGroupId = nGroupId;
            m_sCaption = sCaption;

            // The tree control is built after InitializeComponent, because CleanerGroupTreeview is
            // null until the XAML is loaded. Passing this registers the item as the tree's event
            // listener before the constructor has finished.
            m_TreeControl = new CleanerScanTreeControl(
                this.CleanerGroupTreeview, // top level treeview
                this, // pass reference of treeviewitem to enable callbacks
                pStatusControl, // cleaner status control
                m_nGroupId, // the group id
                uniqueGroupName, // the group name
                sCaption, // the group caption
                nTrialUsage); // trial usage
        } // end constructor

        /// <summary>
        /// add an object (privacy leak) to this group
        /// </summary>
        /// <param name="nObjectId">identifier of object</param>
        /// <param name="sCaption">caption of the privacy leak</param>
        /// <param name="privacyLevel">level of the privacy leak</param>
        /// <returns></returns>
        public void AddObject(
            int nObjectId,
            string sCaption,
            PrivacyLevel privacyLevel,
            int nTrialUsage) {

            // This and the following public methods only forward to the tree control, which owns
            // all items, counters and selection state of the group.
            m_TreeControl.AddObject(nObjectId, sCaption, privacyLevel, nTrialUsage);
        } // end method

        /// <summary>
        /// remove an object from this group
        /// </summary>
        /// <param name="nUniqueId"></param>
        /// <param name="bIsGroupItem"></param>
        public void HandleRemoveObject(int nUniqueId, bool bIsGroupItem) {
            // bIsGroupItem is passed through unchanged. Its meaning is decided by the tree
            // control.
            m_TreeControl.RemoveObject(nUniqueId, bIsGroupItem);
        } // end method

        /// <summary>
        /// increment object counter by n
        /// </summary>
        /// <param name="nUniqueId">id of the group or object</param>
        /// <param name="nCount">value to add to counter</param>
        public void UpdateObjectCounter(int nUniqueId, int nCount) {
            // nCount is added to the existing counter rather than replacing it.
            m_TreeControl.UpdateObjectCounter(nUniqueId, nCount);
        } // end method

        #region ICleanerScanTreeviewEventListener Members

        /// <summary>
        /// called when an item in the treeview was selected
        /// </summary>
        /// <param name="treeviewItem"></param>
        public void onTreeViewItemSelected(CleanerScanTreeviewItem treeviewItem) {
            // do nothing, but needed because this function is essentiell to interface
        } // end method

        /// <summary>
        /// called when an item in the treeview was clicked
        /// </summary>
        /// <param name="treeviewItem"></param>
        public void onTreeViewItemClicked(CleanerScanTreeviewItem treeviewItem) {
            // do nothing, but needed because this function is essentiell to interface
        } // end method
        #endregion

        /// <summary>
        /// enable all clickable objects provided
        /// </summary>
        /// <param name="levels">list of clickable objects</param>
        public void SetSelectedItems(List<PrivacyLevel> levels) {
            // Only the given privacy levels are passed on. An empty list passes no level.
            m_TreeControl.SetSelectedItems(levels);
        } // end method

        public bool IsObjectSelected(int nUniqueId) {
            return m_TreeControl.IsObjectSelected(nUniqueId);
        } // end method

        /// <summary>
        /// display the given cleaner protocol entry as prefix
        /// </summary>
        /// <param name="nUniqueId"></param>
        /// <param name="nResult"></param>
        public void SetCleanerResult(int nUniqueId, CleanerResult nResult) {
            // The result is shown as a prefix on the matching item.
            m_TreeControl.SetCleanerResult(nUniqueId, nResult);
        } // end method

        public void HandleUpdateCaptionsRecurse() {
            m_TreeControl.HandleUpdateCaptionsRecurse();
        } // end method
    } // end class
} // end ns

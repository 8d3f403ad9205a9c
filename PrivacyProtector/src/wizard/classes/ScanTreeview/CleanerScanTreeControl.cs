using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Controls.Primitives;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Threading;
using InteropClasses = PrivacyProtector.Interop.classes;

namespace PrivacyProtector.wizard.classes.ScanTreeview
{
    /// <summary>
    /// This class manages a treeview, e.g. insert elements, select elements, etc.
    /// </summary>    
    public class CleanerScanTreeControl : ICleanerScanTreeControl
    {
        /// <summary>
        /// Weak references keep this control from holding the tree view or the listener alive; once
        /// either is collected, getTreeView and getListener return null and callers must skip their
        /// work.
        /// </summary>
        WeakReference m_TreeView;
        WeakReference m_EventListener;

        /// <summary>
        /// The handlers are kept in fields so the finalizer can unsubscribe the same delegate
        /// instances that the constructor subscribed.
        /// </summary>
        RoutedEventHandler m_treeItemSelectedEvent;
        RoutedEventHandler m_treeItemClickedEvent;

        /// <summary>
        /// This always holds exactly one root at index 0, added by the constructor, and every
        /// method relies on m_rootItems[0] being present.
        /// </summary>
        ObservableCollection<CleanerScanTreeviewItem> m_rootItems = new ObservableCollection<CleanerScanTreeviewItem>();

        // Thread sync. object
        private Object m_groupLock = new Object();

        // Links between groupId and treeviewitem
        Dictionary<int, WeakReference> m_aItems = new Dictionary<int, WeakReference>();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="treeView">A treeView which is contained in a window</param>
        public CleanerScanTreeControl(CleanerScanTreeview treeView, ICleanerScanTreeviewEventListener eventListener, SystemCleanerStatusControl pStatusControl, int nGroupId, string uniqueGroupName, string sCaption, int nTrialUsage)
        {
            // Create a weak reference to the event listener
            m_EventListener = new WeakReference(eventListener);

            // Create a weak reference to the treeView
            m_TreeView = new WeakReference(treeView);

            // Create the event handlers
            m_treeItemSelectedEvent = new RoutedEventHandler(TreeItemSelected);
            m_treeItemClickedEvent = new RoutedEventHandler(TreeItemClicked);

            // Make the treeView's DataContext point to this class 
            treeView.DataContext = this;

            // Register event handler
            treeView.OnTreeViewSelectedItemChanged += m_treeItemSelectedEvent;
            treeView.OnTreeViewItemClicked += m_treeItemClickedEvent;

            // Create the root node
            CleanerScanTreeviewItem root = new CleanerScanTreeviewItem(pStatusControl, nGroupId, sCaption, uniqueGroupName, InteropClasses.PrivacyLevel.pl_unknown, nTrialUsage);

            // Make sure changing will call functions here so that the status control can be initialized accordingly
            pStatusControl.AddWeakRootTreeItemReference(root);

            // Add root to the rootItems            
            m_rootItems.Add(root);

            // Add root node to the item dictionary with the special id "-1"
            // We cannot use 0 as an ID because it may be needed for the first spyitem            
            m_aItems[-1] = new WeakReference(root);
        }

        /// <summary>
        /// Destructor
        /// Detaches from the treeview and releases references and event handlers
        /// </summary>
        ~CleanerScanTreeControl()
        {
            // Clean the treeview
            System.Windows.Threading.Dispatcher.CurrentDispatcher.Invoke((System.Action<CleanerScanTreeview>)((CleanerScanTreeview fsTreeView) =>
            {
                // The tree view may already have been collected, in which case getTreeView passes
                // null.
                if (fsTreeView != null)
                {
                    fsTreeView.DataContext = null;

                    // Unregister event handler
                    fsTreeView.OnTreeViewSelectedItemChanged -= m_treeItemSelectedEvent;
                    fsTreeView.OnTreeViewItemClicked -= m_treeItemClickedEvent;
                }
            }), getTreeView());

            // Clean up weak references
            m_TreeView = null;
            m_EventListener = null;

            // Clean up event handler
            m_treeItemSelectedEvent = null;
            m_treeItemClickedEvent = null;
        }

        #region Utility methods
        private CleanerScanTreeview getTreeView()
        {
            if (m_TreeView == null)
            {
                return null;
            }

            return m_TreeView.Target as CleanerScanTreeview;
        }

        private ICleanerScanTreeviewEventListener getListener()
        {
            if (m_EventListener == null)
            {
                return null;
            }

            return m_EventListener.Target as ICleanerScanTreeviewEventListener;
        }
        #endregion

        #region ICleanerScanTreeControl Members

        /// <summary>
        /// Returns the root ItemCollection of the treeView
        /// 
        /// You can use this to insert or modify the items at will
        /// </summary>
        public ObservableCollection<CleanerScanTreeviewItem> RootItems
        {
            get
            {
                return m_rootItems;
            }
        }

        /// <summary>
        /// This function is called from the main application to remove a given object
        /// 
        /// This is used if a user unselects an element in a list with an elementCollector.
        /// 
        /// </summary>
        /// <param name="nObjectId">Unique Id of the Item</param>
        public void RemoveObject(int nObjectId, bool bIsGroupItem)
        {
            // Every access to m_aItems and to the root's children happens under m_groupLock.
            lock (m_groupLock)
            {
                if (bIsGroupItem)
                {
                    // Clearing the group also drops the root's "-1" entry, so from here on the
                    // root is reached only through m_rootItems[0].
                    this.m_aItems.Clear();
                    this.m_rootItems[0].Children.Clear();
                    this.m_rootItems[0].CheckBoxVisibility = Visibility.Hidden;
                }
                else
                {
                    // An id that is not present leaves the dictionary unchanged.
                    m_aItems.Remove(nObjectId);
                    this.m_rootItems[0].RemoveChild(nObjectId);
                }
            }
        }

        /// <summary>
        /// This function is called from the main application to insert a new Object
        /// </summary>
        /// <param name="nObjectId"></param>
        /// <param name="sCaption"></param>
        /// <param name="privacyLevel"></param>
        public void AddObject(int nObjectId, string sCaption, InteropClasses.PrivacyLevel privacyLevel, int nTrialUsage)
        {
            CleanerScanTreeviewItem item;

            lock (m_groupLock)
            {
                item = this.m_rootItems[0].AddChild(nObjectId, sCaption, privacyLevel, nTrialUsage);
                // A repeated id replaces the earlier link, so only the newest child is found by
                // id.
                m_aItems[nObjectId] = new WeakReference(item);
            }
        }

        public void SetCleanerResult(int nUniqueId, InteropClasses.CleanerResult nResult)
        {
            WeakReference pItem;
            CleanerScanTreeviewItem item;

            lock (m_groupLock)
            {
                // The root itself is never given a cleaner result.
                if (m_rootItems[0].ObjectId == nUniqueId)
                {
                    return;
                }
                else if (!m_aItems.ContainsKey(nUniqueId))
                {
                    return;
                }

                // An entry may be null or point to a collected item; both cases are ignored.
                pItem = m_aItems[nUniqueId];

                if (pItem == null)
                {
                    return;
                }

                item = pItem.Target as CleanerScanTreeviewItem;

                if (item == null)
                {
                    return;
                }

                item.SetCleanerResult(nResult);
            }
        }

        /// <summary>
        /// This function is used to select the items matching the given privacy levels
        /// 
        /// This is especially useful on program start, if we want to set the actual selection 
        /// </summary>
        /// <param name="levels">A List of privacy levels which will be selected</param>
        public void SetSelectedItems(List<InteropClasses.PrivacyLevel> levels)
        {
            lock (m_groupLock)
            {
                bool hasSelectedChild = false;

                foreach (int nKey in m_aItems.Keys)
                {
                    WeakReference pActual = m_aItems[nKey];

                    if (pActual != null)
                    {
                        CleanerScanTreeviewItem actual = pActual.Target as CleanerScanTreeviewItem;
                        if (actual != null)
                        {
                            actual.SetSelectedQuiet = levels.Contains(actual.PrivacyLevel);
                            // Selected is read back after setting it, so an entry counts only if
                            // its selection actually took effect. While the root's "-1" entry is
                            // present, the root is also visited here.
                            hasSelectedChild |= actual.Selected;
                        }
                    }
                }
                // This runs after the loop and overrides whatever the loop set on the root. The
                // root is selected if its own level matches or any entry ended up selected.
                this.m_rootItems[0].SetSelectedQuiet = levels.Contains(this.m_rootItems[0].PrivacyLevel) || hasSelectedChild;
            }
        }

        /// <summary>
        /// This function returns wheter an element is already selected or not
        /// </summary>
        /// <param name="nUniqueId">unique id of the object to check</param>        
        public bool IsObjectSelected(int nUniqueId)
        {
            lock (m_groupLock)
            {
                if (m_rootItems[0].ObjectId == nUniqueId)
                {
                    return m_rootItems[0].Selected;
                }
                else if (!m_aItems.ContainsKey(nUniqueId))
                {
                    return false;
                }

                WeakReference pItem = m_aItems[nUniqueId];

                if (pItem == null)
                {
                    return false;
                }
                else
                {
                    CleanerScanTreeviewItem item = pItem.Target as CleanerScanTreeviewItem;

                    if (item != null)
                    {
                        return item.Selected;
                    }
                }
            }

            // Reached when the entry's item has already been collected.
            return false;
        }

        public void HandleUpdateCaptionsRecurse()
        {
            lock (m_groupLock)
            {
                foreach (WeakReference wr in m_aItems.Values)
                {
                    if (wr != null)
                    {
                        var item = wr.Target as CleanerScanTreeviewItem;

                        if (item != null)
                        {
                            // Assigning the counter to itself re-runs the property's setter for
                            // every entry. Removing it as a no-op would stop the refresh this
                            // method exists for.
                            item.ElementCounter = item.ElementCounter;
                        }
                    }
                }
            }
        }
        

        /// <summary>
        /// This function can be used to update the element counter
        /// </summary>
        /// <param name="nUniqueId"></param>
        /// <param name="nCount"></param>
        public void UpdateObjectCounter(int nUniqueId, int nCount)
        {
            lock (m_groupLock)
            {
                // Unknown ids are ignored without error. The root can be updated through its "-1"
                // key while that entry exists.
                if (!m_aItems.ContainsKey(nUniqueId))
                {
                    return;
                }

                WeakReference pItem = m_aItems[nUniqueId];

                if (pItem == null)
                {
                    return;
                }

                var item = pItem.Target as CleanerScanTreeviewItem;
                if (item != null)
                {
                    item.ElementCounter = nCount;
                }
            }
        }
        #endregion

        #region Event handling
        private void TreeItemSelected(object sender, RoutedEventArgs e)
        {
            CleanerScanTreeviewItem p_item = e.OriginalSource as CleanerScanTreeviewItem;

            if (p_item == null)
            {
                // The selection event may originate from the TreeViewItem container rather than
                // the data item; in that case the data item is its Header.
                TreeViewItem p_titem = e.OriginalSource as TreeViewItem;

                if (p_titem == null)
                {
                    return;
                }
                else
                {
                    p_item = p_titem.Header as CleanerScanTreeviewItem;
                }
            }

            if (p_item == null)
                return;
            
            ICleanerScanTreeviewEventListener listener = getListener();
            if (listener != null)
            {
                listener.onTreeViewItemSelected(p_item);
            }
        }

        private void TreeItemClicked(object sender, RoutedEventArgs e)
        {
            // Clicks are forwarded only when the original source is the item itself; containers
            // are not unwrapped here, unlike in TreeItemSelected.
            CleanerScanTreeviewItem p_item = e.OriginalSource as CleanerScanTreeviewItem;

            if (p_item == null)
            {
                return;
            }

            ICleanerScanTreeviewEventListener listener = getListener();
            if (listener != null)
            {
                listener.onTreeViewItemClicked(p_item);
            }
        }
        #endregion
    }
}

/*
 * Hosts a WPF TreeView whose items are CleanerScanTreeviewItem data objects, and translates
 * between those data objects and the TreeViewItem containers the TreeView generates for them. Both
 * FindItem lookups walk the tree depth-first through each level's ItemContainerGenerator. Only
 * nodes whose containers have been generated can be found; the others are skipped, and the lookup
 * returns null. The selection handler uses the container-to-data lookup as a fallback and
 * re-raises the change as OnTreeViewSelectedItemChanged, carrying the data item.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PrivacyProtector.Interop.classes;
using Ash_Lang2.Interop;

namespace PrivacyProtector.wizard.classes.ScanTreeview
{
    /// <summary>
    /// Interaction logic for CleanerScanTreeview.xaml
    /// </summary>
    public partial class CleanerScanTreeview : UserControl
    {
        public event RoutedEventHandler OnTreeViewItemClicked;
        public event RoutedEventHandler OnTreeViewSelectedItemChanged;

        public CleanerScanTreeview()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Reverse lookup from a generated container to its data item. It checks each item's
        /// container at this level and descends into that container's own generator only when it is
        /// not the match. Returns null when no generated container equals searchItem.
        /// </summary>
        public CleanerScanTreeviewItem FindItem(System.Windows.Controls.ItemContainerGenerator itemContainerGenerator, ICollection items, System.Windows.Controls.TreeViewItem searchItem)
        {
            foreach (CleanerScanTreeviewItem cleanerScanTreeviewItem in items)
            {
                TreeViewItem container = itemContainerGenerator.ContainerFromItem(cleanerScanTreeviewItem) as TreeViewItem;
                if (container != null)
                {
                    if (container == searchItem)
                        return cleanerScanTreeviewItem;
                    else
                    {
                        CleanerScanTreeviewItem scanTreeviewItem = FindItem(container.ItemContainerGenerator, container.Items, searchItem);
                        if (scanTreeviewItem != null)
                            return scanTreeviewItem;
                    }
                }
            }
            return null;
        }

        public TreeViewItem FindItem(CleanerScanTreeviewItem item)
        {
            return this.FindItem(this.TreeView.ItemContainerGenerator, this.TreeView.Items, item);
        }

        /// <summary>
        /// Asks this level's generator for dataItem's container first, then recurses into each
        /// generated child container. An item with no generated container has no descendants
        /// reachable from here.
        /// </summary>
        private TreeViewItem FindItem(ItemContainerGenerator itemContainerGenerator, ICollection items, CleanerScanTreeviewItem dataItem)
        {
            TreeViewItem container1 = itemContainerGenerator.ContainerFromItem(dataItem) as TreeViewItem;
            if (container1 != null)
                return container1;
            foreach (CleanerScanTreeviewItem cleanerScanTreeviewItem in items)
            {
                TreeViewItem container2 = itemContainerGenerator.ContainerFromItem(cleanerScanTreeviewItem) as TreeViewItem;
                if (container2 != null)
                {
                    TreeViewItem treeViewItem = this.FindItem(container2.ItemContainerGenerator, container2.Items, dataItem);
                    if (treeViewItem != null)
                        return treeViewItem;
                }
            }
            return null;
        }

        private void TreeView_OnTreeViewItemClicked(object sender, MouseButtonEventArgs e)
        {
            RoutedEventHandler treeViewItemClicked = this.OnTreeViewItemClicked;
        }

        private void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (this.OnTreeViewSelectedItemChanged == null)
                return;
            // NewValue is normally the bound data item. When it is not, the TreeViewItem raising
            // the event is mapped back to its data item through the reverse FindItem.
            CleanerScanTreeviewItem scanTreeviewItem = e.NewValue as CleanerScanTreeviewItem;
            if (scanTreeviewItem == null)
            {
                TreeViewItem originalSource = e.OriginalSource as TreeViewItem;
                if (originalSource != null)
                    scanTreeviewItem = this.FindItem(this.TreeView.ItemContainerGenerator, this.TreeView.Items, originalSource);
            }
            if (scanTreeviewItem == null || this.OnTreeViewSelectedItemChanged == null)
                return;
            // The data item travels as the event's Source, paired with Mouse.MouseUpEvent as the
            // routed event identity.
            this.OnTreeViewSelectedItemChanged(this, new RoutedEventArgs(Mouse.MouseUpEvent, scanTreeviewItem));
        }
    }
}

/*
 * A user control around a TreeView, named TreeView in its markup, whose items are TreeViewItemEx
 * data objects. It maps between those data objects, URIs and the TreeViewItem containers the
 * TreeView generates for them. Most lookups go through ContainerFromItem, which only finds
 * containers that have already been generated. For that reason the URI search expands branches and
 * updates layout to create child containers as it descends. Expanding an item loads its data
 * item's children. A click on an item's grid is resolved through the URI in the grid's Tag and
 * raised as OnTreeViewItemClicked. Three style properties fall back to styles from the control's
 * resources.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Markup;
using Peru;
using Uri = Peru.Uri;
using Color = System.Windows.Media.Color;

namespace Common.FilesystemTreeview
{
    public partial class FilesystemTreeview : UserControl
    {
        /// <summary>
        /// Stays null in the designer, and FindItemWithUri checks for null before comparing against
        /// it.
        /// </summary>
        private Uri m_networkPlacesUri;

        public FilesystemTreeview()
        {
            InitializeComponent();

            //Set default values for style properties
            if (DataTemplateGridStyle == null)
                DataTemplateGridStyle = (Style)Resources["DefaultStyle.DataTemplateGrid"];
            // A default is applied only when no style is set yet after InitializeComponent, so a
            // value supplied earlier is kept.
            if (LoadingTemplateGridStyle == null)
                LoadingTemplateGridStyle = (Style)Resources["DefaultStyle.LoadingTemplateGrid"];
            if (TreeViewStyle == null)
                TreeViewStyle = (Style)Resources["DefaultStyle.TreeViewStyle"];

            // The folder lookup runs only at runtime, because the designer creates the control
            // without a running application behind it.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                m_networkPlacesUri = Peru.System.GetUserFilesFolder(Peru.System.UserFilesFolderTypes.NETWORKPLACES_FOLDER);
            }
        }

        #region Styles
        /// <summary>
        /// DataTemplateGridStyle property
        /// </summary>
        public static readonly DependencyProperty DataTemplateGridStyleProperty =
            DependencyProperty.Register("DataTemplateGridStyle", typeof(Style), typeof(FilesystemTreeview),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
            new PropertyChangedCallback(OnDataTemplateGridStyleChanged)));
        /// <summary>
        /// Writes the new value back through the CLR property. Setting a dependency property to the
        /// value it already holds raises no new change, so this does not recurse.
        /// </summary>
        public static void OnDataTemplateGridStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FilesystemTreeview ctrl = (FilesystemTreeview)d;
            ctrl.DataTemplateGridStyle = (Style)e.NewValue;
        }
        [Description("Gets or sets the style for the main grid element of the data template.")]
        [Category("Layout")]
        public Style DataTemplateGridStyle
        {
            get
            {
                return (Style)GetValue(FilesystemTreeview.DataTemplateGridStyleProperty);
            }
            set
            {
                SetValue(FilesystemTreeview.DataTemplateGridStyleProperty, value);
            }
        }

        /// <summary>
        /// LoadingTemplateGridStyle property
        /// </summary>
        public static readonly DependencyProperty LoadingTemplateGridStyleProperty =
            DependencyProperty.Register("LoadingTemplateGridStyle", typeof(Style), typeof(FilesystemTreeview),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
            new PropertyChangedCallback(OnLoadingTemplateGridStyleChanged)));

        public static void OnLoadingTemplateGridStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FilesystemTreeview ctrl = (FilesystemTreeview)d;
            ctrl.LoadingTemplateGridStyle = (Style)e.NewValue;
        }
        [Description("Gets or sets the style for the main grid element of the loading template (Example style: see XAML file 'DefaultStyle.LoadingTemplateGrid').")]
        [Category("Layout")]
        public Style LoadingTemplateGridStyle
        {
            get
            {
                return (Style)GetValue(FilesystemTreeview.LoadingTemplateGridStyleProperty);
            }
            set
            {
                SetValue(FilesystemTreeview.LoadingTemplateGridStyleProperty, value);
            }
        }

        /// <summary>
        /// TreeViewStyle property
        /// </summary>
        public static readonly DependencyProperty TreeViewStyleProperty =
            DependencyProperty.Register("TreeViewStyle", typeof(Style), typeof(FilesystemTreeview),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
            new PropertyChangedCallback(OnTreeViewStyleChanged)));

        public static void OnTreeViewStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FilesystemTreeview ctrl = (FilesystemTreeview)d;
            ctrl.TreeViewStyle = (Style)e.NewValue;
        }

        [Description("Gets or sets the style for the TreeView control (Example style: see XAML file 'DefaultStyle.TreeViewStyle).")]
        [Category("Layout")]
        public Style TreeViewStyle
        {
            get
            {
                return (Style)GetValue(FilesystemTreeview.TreeViewStyleProperty);
            }
            set
            {
                SetValue(FilesystemTreeview.TreeViewStyleProperty, value);
            }
        }
        #endregion

        /// <summary>
        /// This function is used internally to search for a specific item in the list of tree view
        /// items. Sub-items on the path to the uri are expanded while searching, if requested.
        /// </summary>
        public TreeViewItemEx FindItemWithUri(
            ItemContainerGenerator itemContainerGenerator,
            System.Collections.ICollection items,
            Uri uri,
            bool bSearchInSubElems,
            out TreeViewItem treeViewItem)
        {
            if (uri == null)
            {
                treeViewItem = null;
                return null;
            }

            // A URI without a scheme counts as "file", on both the target and the data item side.
            string thisScheme = uri.Scheme ?? "file";

            // The foreach casts every element to TreeViewItemEx, so the collection passed in must
            // hold only that type.
            foreach (TreeViewItemEx dataItem in items)
            {
                TreeViewItem item = itemContainerGenerator.ContainerFromItem(dataItem) as TreeViewItem;
                // Items without a generated container are skipped entirely, including their
                // subtrees.
                if (item != null)
                {
                    if (dataItem.uri == null)
                    {
                        continue;
                    }

                    // exact match in URI
                    if (dataItem.uri.Equals(uri))
                    {
                        treeViewItem = item;
                        return dataItem;
                    }

                    // match scheme /etc/
                    string dataScheme = dataItem.uri.Scheme ?? "file";

                    // Worked example: for a file target, a data item with scheme "shellid" passes
                    // this check and is searched, while an item with any other non-file scheme is
                    // skipped.
                    if ((thisScheme != dataScheme) && // from different schemes...
                        ((dataScheme != "shellid") || (thisScheme != "file")))  // ...unless a shell item is searched for a file uri
                    {
                        continue;
                    }

                    // The network places item can still be returned by the exact match above, but
                    // it is never descended into.
                    if (m_networkPlacesUri != null && dataItem.uri.Equals(m_networkPlacesUri))
                    {
                        continue;
                    }

                    // file scheme may have sub folders...
                    // local files only contain children if they really are folders...
                    if (utils.uriHasScheme(dataItem.uri, "file") && !uri.IsChildOf(dataItem.uri))
                    {
                        continue;
                    }

                    // The exact match and the filters above come first, so with bSearchInSubElems
                    // false only the given level is matched.
                    if (bSearchInSubElems)
                    {

                        // ...then search in the sub-elements...
                        dataItem.EnsureChildrenInitialized();
                        // The item's children are initialized first, and its ItemsSource binding
                        // is then refreshed so the container shows them.
                        item.GetBindingExpression(ItemsControl.ItemsSourceProperty).UpdateTarget();

                        // Expanding and updating layout makes the generator create child
                        // containers. Without this, the recursive ContainerFromItem calls would
                        // find nothing.
                        bool wasExpanded = item.IsExpanded;
                        item.IsExpanded = true;
                        TreeView.UpdateLayout();

                        TreeViewItemEx dataItemChild = FindItemWithUri(item.ItemContainerGenerator, item.Items, uri, bSearchInSubElems, out treeViewItem);
                        if (dataItemChild != null)
                        {
                            // If the deeper call gave back no container, the child's container is
                            // looked up in this item's generator instead.
                            if (treeViewItem == null)
                            {
                                treeViewItem = item.ItemContainerGenerator.ContainerFromItem(dataItemChild) as TreeViewItem;
                            }
                            return dataItemChild;
                        }
                        // A branch that did not lead to the target gets back its earlier state, so
                        // the search expands only the matching path and keeps the user's branches.
                        item.IsExpanded = wasExpanded;
                        TreeView.UpdateLayout();
                    }
                }
            }

            // Reached when no item at this level matched or led to a match.
            treeViewItem = null;
            return null;
        }

        // used to find an TreeViewItem with a specific DataItem... use the treeview's
        // itemgenerator object to find the item container...
        public TreeViewItemEx FindItem(ItemContainerGenerator itemContainerGenerator, System.Collections.ICollection items, TreeViewItem searchItem)
        {
            // Depth-first search that compares containers by reference and returns the data item
            // of the one that matches searchItem. Only generated containers are visited, and
            // nothing is expanded.
            foreach (TreeViewItemEx dataItem in items)
            {
                // for the root items - this is the way to find the item...
                TreeViewItem item = itemContainerGenerator.ContainerFromItem(dataItem) as TreeViewItem;
                if (item != null)
                {
                    if (item == searchItem) // found the searched item...
                    {
                        return dataItem; // return the "user"-data for this item
                    }

                    TreeViewItemEx result = FindItem(item.ItemContainerGenerator, item.Items, searchItem);
                    if (result != null)
                    {
                        return result;
                    }
                }
            }

            return null;
        }

        public TreeViewItemEx FindItemWithUri(Uri uri, out TreeViewItem treeViewItem)
        {
            // Starts at the root with descending turned on, so this call can expand branches and
            // update layout.
            return FindItemWithUri(TreeView.ItemContainerGenerator, TreeView.Items, uri, true, out treeViewItem);
        }

        /// <summary>
        /// Returns the <see cref="TreeViewItem"/>-Control for the passed <see cref="TreeViewItemEx"/>-Control.
        /// </summary>
        /// <param name="item"><see cref="TreeViewItemEx"/>-Control, for which the <see cref="TreeViewItem"/>-Control will be returned.</param>
        public TreeViewItem FindItem(TreeViewItemEx item)
        {
            // Returns the container rather than the data item. It does not expand anything, so an
            // item inside a collapsed branch may not be found.
            return FindItem(TreeView.ItemContainerGenerator, TreeView.Items, item);
        }


        /// <summary>
        /// At each level it first asks this generator directly for the item's container, and only
        /// then recurses through each generated child container.
        /// </summary>
        private TreeViewItem FindItem(ItemContainerGenerator itemContainerGenerator, System.Collections.ICollection items, TreeViewItemEx dataItem)
        {
            TreeViewItem item = itemContainerGenerator.ContainerFromItem(dataItem) as TreeViewItem;
            if (item != null)
            {
                return item;
            }

            foreach (TreeViewItemEx dataItem2 in items)
            {
                item = itemContainerGenerator.ContainerFromItem(dataItem2) as TreeViewItem;
                if (item != null)
                {
                    var result = FindItem(item.ItemContainerGenerator, item.Items, dataItem);
                    if (result != null)
                    {
                        return result;
                    }
                }
            }
            return null;
        }

        public void ExpandItem(TreeViewItemEx item)
        {
            // Only the root generator is asked here, so nested items have no container in it and
            // are left unexpanded.
            TreeViewItem tvItem = TreeView.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
            if (tvItem != null)
            {
                tvItem.IsExpanded = true;
            }
        }

        /// <summary>
        /// Raised with Mouse.MouseUpEvent as the routed event and the matched TreeViewItemEx as the
        /// source.
        /// </summary>
        public event RoutedEventHandler OnTreeViewItemClicked;

        /// <summary>
        /// Raised on a double click on an item; the source is the item's uri.
        /// </summary>
        public event RoutedEventHandler OnTreeViewItemDoubleClicked;

        private void TreeView_OnTreeViewItemDoubleClicked(object sender, MouseButtonEventArgs e)
        {
            Grid grid = sender as Grid;
            // Only the second click of a double click raises the event. A single click has
            // ClickCount 1 and does nothing here.
            if (e.ClickCount == 2 && grid != null && OnTreeViewItemDoubleClicked != null)
            {
                OnTreeViewItemDoubleClicked(this, new RoutedEventArgs(Control.MouseDoubleClickEvent, grid.Tag));
            }
        }

        /// <summary>
        /// Called by WPF when a treeview item is expanded... re-reads the
        /// filesystem structure.
        /// </summary>
        private void TreeView_Expanded(object sender, RoutedEventArgs e)
        {
            // Expanded bubbles up from nested items, so OriginalSource, not sender, gives the item
            // that actually expanded.
            TreeViewItem viewItem = e.OriginalSource as TreeViewItem;
            if (viewItem != null)
            {
                // The data item is found by reference among generated containers, and its children
                // are then loaded.
                TreeViewItemEx dataItem = FindItem(TreeView.ItemContainerGenerator, TreeView.Items, viewItem);
                if (dataItem != null)
                {
                    dataItem.EnsureChildrenLoaded();
                }
            }
        }

        private void TreeView_OnTreeViewItemClicked(object sender, MouseButtonEventArgs e)
        {
            Grid grid = sender as Grid;
            if (grid == null)
            {
                return;
            }

            // The grid's Tag carries the item's URI. Without one, the click is ignored.
            Uri uri = grid.Tag as Uri;
            if (uri == null)
            {
                return;
            }

            TreeViewItem treeViewItem = null;
            // The full search runs and may expand branches along the way. Nothing is raised when
            // no data item matches.
            TreeViewItemEx Item = FindItemWithUri(TreeView.ItemContainerGenerator, TreeView.Items, uri, true, out treeViewItem);
            if (Item == null)
            {
                return;
            }

            if (OnTreeViewItemClicked == null)
            {
                return;
            }

            OnTreeViewItemClicked(this, new RoutedEventArgs(Mouse.MouseUpEvent, Item));
        }

    }

}

/*
 * Connects a FilesystemTreeview to a collection of root folder items and turns the view's
 * selection and click events into calls on a listener. It sets itself as the view's DataContext,
 * so the view can bind to RootItems, which fills itself from the root URIs of FileSystemManager on
 * first read. SelectFolder normalizes the URI it is given and then relies on the view's URI search
 * to expand and select the matching item. Refresh rebuilds the roots and selects either the old
 * folder or a fallback folder. Dispose removes the handler and DataContext set by the constructor.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Common.Logging.Classes;
using Peru;
using Uri = Peru.Uri;
using System.Windows;
using System.Windows.Controls;

namespace Common.FilesystemTreeview
{
    public class FolderTreeControl : IFolderTreeControl, ITreeviewActionHandler
    {
        private readonly FilesystemTreeview m_TreeView;
        private ITreeviewEventListener m_EventListener;

        /// <summary>
        /// Null until RootItems, SelectFolder or InitInitial first builds it. Refresh clears it
        /// without a null check, so it must already be built by then.
        /// </summary>
        private ObservableCollection<TreeViewItemEx> rootItems;
        private static readonly Common.Logging.Interfaces.ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Used only by Refresh, when the previously selected folder no longer exists.
        /// </summary>
        private readonly Peru.System.UserFilesFolderTypes m_FallbackFolder;

        /// <summary>
        /// FallbackFolder is selected by Refresh when the selected folder is gone.
        /// </summary>
        public FolderTreeControl(FilesystemTreeview TreeView, ITreeviewEventListener EventListener, Peru.System.UserFilesFolderTypes FallbackFolder)
        {
            m_FallbackFolder = FallbackFolder;
            m_EventListener = EventListener;
            m_TreeView = TreeView;

            m_TreeView.DataContext = this;

            // Registered with handledEventsToo set to true, so selections still reach
            // TreeItemSelected when another handler has already marked the event handled.
            m_TreeView.TreeView.AddHandler(TreeViewItem.SelectedEvent, new RoutedEventHandler(TreeItemSelected), true);

            m_TreeView.OnTreeViewItemClicked += TreeItemClicked;
        }

        public ObservableCollection<TreeViewItemEx> RootItems
        {
            get
            {
                // Reading this property the first time fills the collection.
                if (rootItems == null)
                {
                    InitInitial();
                }
                return rootItems;
            }
        }

        /// <summary>
        /// Adds root entries to whatever the collection already holds and does not clear it first.
        /// </summary>
        protected void InitInitial()
        {
            if (rootItems == null)
            {
                rootItems = new ObservableCollection<TreeViewItemEx>();
            }
            InitRootEntries();
        }

        //
        // event handlers...
        //

        private void TreeItemSelected(object sender, RoutedEventArgs e)
        {
            TreeViewItem Item = e.OriginalSource as TreeViewItem;
            if (Item == null)
            {
                return;
            }

            // skip empty/dummy items...
            if (Item.Header is TreeViewItemLoading)
            {
                return;
            }

            TreeViewItemEx dataItem = Item.Header as TreeViewItemEx;
            if (dataItem == null)
            {
                return;
            }

            if (m_EventListener != null)
            {
                m_EventListener.onTreeViewItemSelected(dataItem);
            }
        }

        private void TreeItemClicked(object sender, RoutedEventArgs e)
        {
            // The click event from FilesystemTreeview carries the matched data item as its source,
            // not a UI element.
            TreeViewItemEx dataItem = e.OriginalSource as TreeViewItemEx;
            if (dataItem == null)
            {
                return;
            }

            if (m_EventListener != null)
            {
                m_EventListener.onTreeViewItemClicked(dataItem);
            }
        }

        //
        // public interface...
        //
        private Uri GetSelectedFolderURI(bool bAllowVirtual)
        {
            var dataItem = (TreeViewItemEx)m_TreeView.TreeView.SelectedItem;
            Uri uri = null;
            if (dataItem != null)
            {
                uri = dataItem.uri;
            }

            // When virtual locations are not allowed, any URI without the file scheme is reported
            // as null.
            if (uri != null && !bAllowVirtual && !utils.uriHasScheme(uri, "file"))
            {
                uri = null;
            }

            return uri;
        }

        private bool IsSelectedFolderURI(Uri uri)
        {
            TreeViewItemEx dataItem = m_TreeView.TreeView.SelectedItem as TreeViewItemEx;
            if (dataItem == null)
            {
                return false;
            }
            // Compares the selected item's URI with uri. A selected item with a null URI would
            // throw here.
            return dataItem.uri.Equals(uri);
        }

        public Uri GetSelectedFolder()
        {
            TreeViewItemEx dataItem = m_TreeView.TreeView.SelectedItem as TreeViewItemEx;
            if (dataItem == null)
            {
                return null;
            }

            return dataItem.uri;
        }

        public bool SelectFolder(Uri uri)
        {
            if (uri == null)
                return false;

            // An existing file is replaced by its parent folder, so selecting a file selects the
            // folder that holds it.
            if (Peru.System.FileExists(uri) && Pathes.HasParentFolder(uri))
            {
                uri = Pathes.GetParentFolderUri(uri);
            }

            if (!Peru.System.FolderExists(uri))
                return false;

            string sUri = uri.ToString();
            // File URIs get a trailing slash, so a folder given with or without one produces the
            // same URI before the comparisons below.
            if (utils.uriHasScheme(uri, "file") && !sUri.EndsWith("/"))
            {
                uri = new Uri(sUri + "/");
            }

            Uri currentURI = GetSelectedFolder();
            // The folder is already selected, so no search or layout pass is needed.
            if ((currentURI != null) && (currentURI.Equals(uri)))
            {
                return true;
            }

            // An empty tree gets its root entries added before the search.
            if (m_TreeView.TreeView.Items.Count == 0)
            {
                InitInitial();
            }

            // A layout pass first, so root containers exist for FindItemWithUri to find.
            m_TreeView.UpdateLayout();

            TreeViewItem item;
            m_TreeView.FindItemWithUri(uri, out item);

            // If no matching item is found, nothing is selected, yet the method still returns true
            // because the folder exists.
            if (item != null)
            {
                item.IsSelected = true;
                // Layout is updated after selecting so BringIntoView scrolls to the item's current
                // position.
                m_TreeView.TreeView.UpdateLayout();
                item.BringIntoView();
            }
            return true;
        }

        public bool SelectTreeNode(TreeViewItemEx treeNode)
        {
            // Finds only generated containers. The method returns false when none exists and does
            // not expand anything to create one.
            TreeViewItem item = m_TreeView.FindItem(treeNode);
            if (item != null)
            {
                item.IsSelected = true;
                item.IsExpanded = true;
                m_TreeView.TreeView.UpdateLayout();
                item.BringIntoView();
            }
            return item != null;
        }

        private void InitRootEntries()
        {
            // Each root URI is wrapped in a TreeViewItemEx built from its file object's URI, icon
            // and name. URIs and file objects that come back null are skipped. A null enumeration
            // adds nothing.
            Peru.Enum e = FileSystemManager.GetRootURIEnum();
            if (e != null)
            {
                while (e.HasMore())
                {
                    Uri uri = FileSystemManager.GetNextRootURI(e);
                    if (uri != null)
                    {
                        string sUri = uri.ToString();
                        // Roots whose URI contains this fixed marker string are logged and left
                        // out.
                        if (sUri.Contains("2e8002e86b3d0dfc9545a304e611f97089dc"))
                        {
                            log.Info("nero scout detected in rootitems - ignoring");
                            continue;
                        }

                        FileObject fo = FileSystemManager.GetFileObject(uri);
                        if (fo != null)
                        {
                            rootItems.Add(new TreeViewItemEx(fo.GetURI(), fo.GetIconURI(false), fo.GetName()));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the root entries and then reselects the previous folder, or the fallback
        /// folder when the previous one is gone; the result is always 0.
        /// </summary>
        public int Refresh()
        {
            // The selection is read before clearing, because clearing the roots removes the
            // selected item.
            Uri origURI = GetSelectedFolder();

            rootItems.Clear();
            InitRootEntries();

            if (origURI != null && Peru.System.FolderExists(origURI))
            {
                SelectFolder(origURI);
            }
            else
            {
                Uri uri = Peru.System.GetUserFilesFolder(m_FallbackFolder);
                SelectFolder(uri);
            }

            // The results of the SelectFolder calls are ignored.
            return 0;
        }

        /// <summary>
        /// Detaches from the tree view.
        /// </summary>
        public void Dispose()
        {
            // A new delegate for the same instance and method is equal to the one added in the
            // constructor, so this removes that handler.
            m_TreeView.TreeView.RemoveHandler(TreeViewItem.SelectedEvent, new RoutedEventHandler(TreeItemSelected));
            m_TreeView.OnTreeViewItemClicked -= TreeItemClicked;
            m_TreeView.DataContext = null;
        }

    }
}

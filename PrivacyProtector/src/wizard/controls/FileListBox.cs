/*
 * Shows the contents of one folder in a WPF ListBox and keeps the list in step with the disk.
 * SetCurrentFolderUri clears the list and starts a background worker. The worker reads the
 * folder's visible file-scheme entries, sorts them by a stored setting, and adds each item on the
 * UI thread through the dispatcher. When the worker completes without an error, a
 * FileSystemWatcher is rebuilt for the folder, and its handlers add, remove or rename items from
 * the watcher's thread. Selection lives both in ListBox.SelectedItems and in each item's Selected
 * flag, and routed select events and item PropertyChanged keep the two in step. Between
 * PrepareBatchProcessing and FinalizeBatchProcessing, create and delete events for the URIs
 * selected at the start neither add nor remove items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using PrivacyProtector;
using PrivacyProtector.classes;
using System.ComponentModel;
using System.Collections.ObjectModel;
using PrivacyProtector.classes.utils;
using Peru;
using Common.Logging.Interfaces;
using Common.Logging.Classes;
using Common;
using System.Management;
using Uri = Peru.Uri;
using StringComparer = Peru.StringComparer;

namespace PrivacyProtector.wizard.controls
{
    class FileListBox:IFileListBox
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();
        
        private ListBox m_ListBox;
        /// <summary>
        /// The folder currently shown. It is null after InitInitial or after SetCurrentFolderUri
        /// receives a null folder.
        /// </summary>
        private Uri m_ActualUri;
        /// <summary>
        /// Only the worker for the latest folder is kept here. An earlier worker is asked to cancel
        /// but is not waited for.
        /// </summary>
        private BackgroundWorker m_ListFillWorker;

        /// <summary>
        /// Rebuilt after each fill that completes without an error, and swapped under
        /// m_WatcherLock, because the worker's completion and the watcher's own threads can both
        /// reach it.
        /// </summary>
        private System.IO.FileSystemWatcher m_watcher;
        /// <summary>
        /// While this is true, EnableWatcher creates no watcher and the list is not updated live.
        /// It starts false.
        /// </summary>
        private bool m_bWatcherDisabled = false;

        /// <summary>
        /// Both comparers are static and shared by every instance, and each constructor recreates
        /// them. If creation fails, both are null, and the sort delegates then return 0 for every
        /// pair.
        /// </summary>
        private static StringComparer alphanumericStringComparer;
        private static StringComparer numericBasedStringComparer;

        private FileListboxItem m_SelectedItem;
        /// <summary>
        /// A plain store: nothing in this class reads or sets it.
        /// </summary>
        public FileListboxItem SelectedItem
        {
            get { return m_SelectedItem; }
            set
            {
                m_SelectedItem = value;
            }
        }

        /// <summary>
        /// Carries the folder and an optional file to the worker through the single argument of
        /// RunWorkerAsync.
        /// </summary>
        struct startParams
        {
            public Uri folder;
            public Uri file;
        }

        /// <summary>
        /// The ListBox's ItemsSource. The worker and the watcher handlers change it only inside
        /// Dispatcher.Invoke, because an ObservableCollection bound to a control must be changed on
        /// that control's thread.
        /// </summary>
        ObservableCollection<FileListboxItem> listBoxItems = new ObservableCollection<FileListboxItem>();
        object m_WatcherLock = new object();

        /// <summary>
        /// bCanSelectFolders decides whether subfolders are listed along with files. The folder
        /// starts as null, so the first SetCurrentFolderUri with any folder starts a fill.
        /// </summary>
        public FileListBox(ListBox listBox, bool bCanSelectFolders)
        {
            m_bCanSelectFolders = bCanSelectFolders;

            m_ListBox = listBox;
            m_ListBox.DataContext = this;
            
            m_ListBox.ItemsSource = listBoxItems;
            listBoxItems.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(listBoxItems_CollectionChanged);

            // Passing true as handledEventsToo lets these handlers run even when an inner element
            // has already marked the select or unselect event as handled.
            m_ListBox.AddHandler(ListBoxItem.SelectedEvent, new RoutedEventHandler(ListBoxItemSelected), true);
            m_ListBox.AddHandler(ListBoxItem.UnselectedEvent, new RoutedEventHandler(ListBoxItemUnSelected), true);
            
            try
            {
                FileListBox.alphanumericStringComparer = Peru.StringComparer.CreateStringComparer(Peru.StringComparer.DefaultStringComparer.ALPHANUMERIC);
                FileListBox.numericBasedStringComparer = Peru.StringComparer.CreateStringComparer(Peru.StringComparer.DefaultStringComparer.NUMERIC);
            }
            catch (Exception ex)
            {
                FileListBox.alphanumericStringComparer = null;
                FileListBox.numericBasedStringComparer = null;
                log.Exception(ex);
            }
            InitInitial();
        }

        /// <summary>
        /// A copy of the items, taken on the UI thread, where the list is changed; the watcher's
        /// handlers run on another thread and look through this copy.
        /// </summary>
        private List<FileListboxItem> CopyOfItems()
        {
            // Invoke blocks the calling watcher thread until the UI thread has built the copy.
            // Every item in the copy is therefore one that was in the list at that moment.
            return m_ListBox.Dispatcher.Invoke(() => listBoxItems.ToList());
        }

        /// <summary>
        /// Passes changes to the item collection on to this class's CollectionChanged subscribers,
        /// keeping the original sender.
        /// </summary>
        private void listBoxItems_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (CollectionChanged != null)
            {
                CollectionChanged(sender, e);
            }
        }

        /// <summary>
        /// Event raising is switched off before the reference is dropped, so the previous folder's
        /// watcher stops reporting into the list of the new folder.
        /// </summary>
        private void DisableWatcher()
        {
            lock (m_WatcherLock)
            {
                if (m_watcher != null)
                {
                    m_watcher.EnableRaisingEvents = false;
                    m_watcher = null;
                }
            }
        }
        /// <summary>
        /// If the watcher cannot be created, for example because the path cannot be watched, the
        /// exception is logged and m_watcher stays null. The list then simply stops following disk
        /// changes.
        /// </summary>
        private void EnableWatcher()
        {
            lock (m_WatcherLock)
            {
                if (!m_bWatcherDisabled)
                {
                    try
                    {
                        m_watcher = new System.IO.FileSystemWatcher(Peru.Pathes.UriToNativePath(m_ActualUri));
                        if (m_watcher != null)
                        {
                            m_watcher.IncludeSubdirectories = false;
                            m_watcher.EnableRaisingEvents = true;
                            // Only name and last-write changes are reported. Renames, creations
                            // and deletions therefore arrive, along with Changed events for
                            // writes.
                            m_watcher.NotifyFilter = (System.IO.NotifyFilters.FileName | System.IO.NotifyFilters.LastWrite);
                            m_watcher.Renamed += new System.IO.RenamedEventHandler(onFileRenamed);
                            m_watcher.Created += new System.IO.FileSystemEventHandler(onFileCreated);
                            m_watcher.Deleted += new System.IO.FileSystemEventHandler(onFileDeleted);
                            m_watcher.Changed += new System.IO.FileSystemEventHandler(onFileChanged);
                        }
                    }
                    catch (Exception ex)
                    {
                        log.Exception(ex);
                        m_watcher = null;
                    }
                }
            }
        }

        /// <summary>
        /// Resetting the folder to null means any later folder counts as new in
        /// SetCurrentFolderUri.
        /// </summary>
        protected void InitInitial()
        {
            m_ActualUri = null;
        }

        /// <summary>
        /// Globals.VIEWSTATE.Tile picks the vertical wrap style. Every other mode value picks the
        /// horizontal one.
        /// </summary>
        public void ChangeVisualMode(int nMode)
        {
            if (nMode == (int)Globals.VIEWSTATE.Tile)
            {
                Style style = (Style)MainWindow.Instance.loadResource("ListBoxVerticalWrapStyle");
                m_ListBox.Style = style;
            }
            else
            {
                Style style = (Style)MainWindow.Instance.loadResource("ListBoxHorizontalWrapStyle");
                m_ListBox.Style = style;
            }
        }

        public void HandleUpdateItemSizes()
        {
        }

        /// <summary>
        /// Mirrors an item's Selected flag into ListBox.SelectedItems, then raises Reset on
        /// CollectionChanged so listeners re-read the selection. On select, the Contains check
        /// stops an item from being added twice and suppresses a redundant Reset. On unselect,
        /// Reset is raised even if the item was not in SelectedItems.
        /// </summary>
        void previewItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("Selected"))
            {
                FileListboxItem fileItem = sender as FileListboxItem;
                if (fileItem.Selected == true)
                {
                    if (m_ListBox.SelectedItems.Contains(fileItem) == false)
                    {
                        m_ListBox.SelectedItems.Add(fileItem);
                        if (CollectionChanged != null)
                        {
                            CollectionChanged(this, new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
                        }
                    }
                }
                else
                {
                    m_ListBox.SelectedItems.Remove(fileItem);
                    if (CollectionChanged != null)
                    {
                        CollectionChanged(this, new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
                    }
                }
            }
        }

        /// <summary>
        /// Carries a selection made in the UI into the item's flag. If the item reports this
        /// through PropertyChanged, previewItem_PropertyChanged finds it already in SelectedItems
        /// and adds nothing.
        /// </summary>
        private void ListBoxItemSelected(object sender, RoutedEventArgs e)
        {
            ListBoxItem lbi = e.OriginalSource as ListBoxItem;
            if (lbi != null)
            {
                FileListboxItem fb = lbi.Content as FileListboxItem;
                if (fb != null)
                {
                    fb.Selected = true;
                }
            }
        }

        private void ListBoxItemUnSelected(object sender, RoutedEventArgs e)
        {
            ListBoxItem lbi = e.OriginalSource as ListBoxItem;
            if (lbi != null)
            {
                FileListboxItem fb = lbi.Content as FileListboxItem;
                if (fb != null)
                {
                    fb.Selected = false;
                }
            }
        }

        /// <summary>
        /// Returns true only when a new fill was started. A null folder clears the list and returns
        /// false. The same folder again returns false and leaves the list untouched. For example,
        /// passing folder A and then A returns true and then false, while passing A and then B
        /// clears the list, cancels A's worker and starts one for B.
        /// </summary>
        bool IFileListBox.SetCurrentFolderUri(Uri folder, Uri file)
        {
            if (folder == null)
            {
                ClearFileList();
                m_ActualUri = folder;
                return false;
            }

            if ((m_ActualUri != null) && m_ActualUri.Equals(folder))
            {
                return false;
            }
            ClearFileList();
            m_ActualUri = folder;
            if (m_ListFillWorker != null)
            {
                // The old worker checks its own CancellationPending before each item it adds,
                // including inside the dispatched delegate. Once cancelled, it stops adding to the
                // list cleared above.
                m_ListFillWorker.CancelAsync();
            }
            m_ListFillWorker = new AshBackgroundWorker();
            m_ListFillWorker.DoWork += new DoWorkEventHandler(FillFileListThread);
            m_ListFillWorker.WorkerSupportsCancellation = true;

            startParams param = new startParams();
            param.folder = m_ActualUri;
            param.file = file;

            m_ListFillWorker.RunWorkerAsync(param);
            m_ListFillWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(m_ListFillWorker_RunWorkerCompleted);
            return true;
        }

        /// <summary>
        /// A run that stops on cancellation returns normally from FillFileListThread without
        /// setting e.Cancel. It therefore also arrives with no Error and rebuilds the watcher, for
        /// whatever m_ActualUri is at that moment. An exception thrown outside the worker's own try
        /// blocks, such as one from creating the cursor, leaves the watcher as it was.
        /// </summary>
        void m_ListFillWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                if (m_ListBox.Items != null)
                {
                    int nCount = m_ListBox.Items.Count;
                }

                if (e != null)
                {
                    if (e.Error == null)
                    {
                        // The old watcher is stopped before a new one is created, so two watchers
                        // never feed the same list.
                        DisableWatcher();
                        try
                        {
                            EnableWatcher();
                        }
                        catch (Exception ex)
                        {
                            log.Exception(ex);
                            m_watcher = null;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Exception(ex);
                m_watcher = null;
            }
        }

        /// <summary>
        /// Guards m_SelectedUrisBeforeBatch, which the UI thread replaces and clears while the
        /// watcher threads read it.
        /// </summary>
        private object _FileListLock = new Object();
        /// <summary>
        /// Holds URIs only between PrepareBatchProcessing and FinalizeBatchProcessing, and is empty
        /// at other times.
        /// </summary>
        private List<Uri> m_SelectedUrisBeforeBatch = new List<Uri>();
        private bool m_bCanSelectFolders = true;

        /// <summary>
        /// Runs on a watcher thread. A deleted URI that was selected when the batch started is
        /// ignored. Otherwise, the first item with an equal URI is removed on the UI thread, by
        /// reference, taken from the copy of the list.
        /// </summary>
        private void onFileDeleted(object sender, System.IO.FileSystemEventArgs e)
        {
            string deletedDirectory = e.FullPath;
            Uri uriFile = Pathes.NativePathToUri(deletedDirectory);
            bool bFound = false;
            lock (_FileListLock)
            {
                foreach (Uri uri in m_SelectedUrisBeforeBatch)
                {
                    if (uri.Equals(uriFile))
                    {
                        bFound = true;
                        break;
                    }
                }
            }
            if (bFound == true)
            {
                return; //deletes triggered by proper file operations are ignored
            }

            foreach (FileListboxItem item in CopyOfItems())
            {
                if (item.uri.Equals(uriFile))
                {
                    m_ListBox.Dispatcher.Invoke(
                            System.Windows.Threading.DispatcherPriority.Normal,
                            new System.Action(delegate()
                            {
                                listBoxItems.Remove(item);
                            }
                            ));
                    break;
                }
            }
        }
        /// <summary>
        /// Shared by creation events and by renames whose old name is not listed. A URI selected
        /// before the batch adds nothing, whether or not it is already listed. Any other URI is
        /// added only if its parent folder equals the shown folder. If m_ActualUri is null, Equals
        /// throws, and the exception is logged here.
        /// </summary>
        private void handleOnFileCreated(Uri newUri)
        {
            bool bFound = false;
            lock (_FileListLock)
            {
                foreach (Uri uri in m_SelectedUrisBeforeBatch)
                {
                    if (uri.Equals(newUri))
                    {
                        bFound = true;
                        break;
                    }
                }
            }
            if (bFound == true)
            {
                foreach (FileListboxItem item in CopyOfItems())
                {
                    if (item.uri.Equals(newUri))
                    {
                        return; //already added triggered by proper file operations are ignored
                    }
                }
            }
            else
            {
                try
                {
                    Uri uriFolder = Pathes.NativePathToUri(Pathes.GetParentFolder(newUri));
                    if (m_ActualUri.Equals(uriFolder))
                    {
                        // The handler is attached before the item is inserted, so a selection made
                        // during the insert is already mirrored.
                        FileListboxItem newItem = new FileListboxItem(newUri, true);
                        newItem.PropertyChanged += new PropertyChangedEventHandler(previewItem_PropertyChanged);
                        m_ListBox.Dispatcher.Invoke(
                            System.Windows.Threading.DispatcherPriority.Normal,
                            new System.Action(delegate()
                            {
                                // The new item goes before the first item whose caption
                                // string.Compare ranks higher. For example, with captions "a.txt"
                                // and "c.txt", "b.txt" goes in at index 1. If no caption ranks
                                // higher, the item is appended, and nInsert stays equal to the old
                                // count, which is the appended item's index.
                                int nInsert = listBoxItems.Count();
                                bool bInsert = false;
                                for (int i = 0; i < listBoxItems.Count(); i++)
                                {
                                    FileListboxItem compareitem = listBoxItems[i];
                                    if (string.Compare(compareitem.FileItemCaption, newItem.FileItemCaption) > 0)
                                    {
                                        bInsert = true;
                                        listBoxItems.Insert(i, newItem);
                                        nInsert = i;
                                        break;
                                    }
                                }
                                if (!bInsert)
                                {
                                    listBoxItems.Add(newItem);
                                }

                                bool bSelected = false;
                                foreach (FileListboxItem item in listBoxItems)
                                {
                                    if (item.Selected == true)
                                    {
                                        bSelected = true;
                                        break;
                                    }
                                }
                                // A new item is selected only when nothing is selected yet, so an
                                // existing selection is never replaced.
                                if (!bSelected)
                                {
                                    SelectItem(nInsert, true);
                                }
                            }
                            ));
                    }
                }
                catch (Exception ex)
                {
                    log.Exception(ex);
                }
            }
        }
        /// <summary>
        /// Runs on a watcher thread. It converts the native path into a URI and passes it on.
        /// </summary>
        private void onFileCreated(object sender, System.IO.FileSystemEventArgs e)
        {
            string createdDirectory = e.FullPath;
            Uri uriFile = Pathes.NativePathToUri(createdDirectory);
            handleOnFileCreated(uriFile);
        }

        private void onFileChanged(object sender, System.IO.FileSystemEventArgs e)
        {
            string changedDirectory = e.FullPath;
            Uri uriFile = Pathes.NativePathToUri(changedDirectory);

            foreach (FileListboxItem item in CopyOfItems())
            {
                if (item.uri.Equals(uriFile))
                {
                    break;
                }

            }
            return;
        }
        /// <summary>
        /// If the old URI is listed, that item's uri is updated in place on the UI thread, and the
        /// list is not re-sorted. Otherwise the new name is treated as a creation. The synchronous
        /// Invoke guarantees that bFound is already set when it is read below.
        /// </summary>
        private void onFileRenamed(object sender, System.IO.RenamedEventArgs e)
        {
            string newDirectory = e.FullPath;
            string oldDirectory = e.OldFullPath;
            Uri oldUri = Pathes.NativePathToUri(oldDirectory);
            Uri newUri = Pathes.NativePathToUri(newDirectory);

            bool bFound = false;

            foreach (FileListboxItem item in CopyOfItems())
            {
                if (item.uri.Equals(oldUri))
                {
                    m_ListBox.Dispatcher.Invoke(
                            System.Windows.Threading.DispatcherPriority.Normal,
                            new System.Action(delegate()
                            {
                                item.uri = newUri;
                                bFound = true;
                            }
                            ));
                    break;
                }
            }
            if (bFound == false)
            {
                handleOnFileCreated(newUri);
            }
        }


        /// <summary>
        /// A linear search comparing URIs with Equals. It returns -1 when no item matches.
        /// </summary>
        public int GetItemIndex(Uri file)
        {
            
            for (int n = 0; n < m_ListBox.Items.Count; n++)
            {
                if(((FileListboxItem)m_ListBox.Items[n]).uri.Equals(file)) 
                {
                    return n;
                }
            }
            return -1;
        }
        /// <summary>
        /// Every listed item whose URI is not in items is unselected, so the result replaces the
        /// previous selection rather than adding to it.
        /// </summary>
        public void SelectItems(List<Uri> items)
        {
            foreach (FileListboxItem item in m_ListBox.Items)
            {
                item.Selected = items.Contains(item.uri);                
            }            
        }
        /// <summary>
        /// If nIndex is already selected, the index is first reset to -1, so that setting it again
        /// raises the selection events anew. For example, with index 3 selected, SelectItem(3) goes
        /// 3 → -1 → 3. Passing -1 leaves nothing selected, and nothing is scrolled.
        /// </summary>
        public void SelectItem(int nIndex, bool bEnsureItemVisible)
        {
            if (m_ListBox.SelectedIndex == nIndex)
            {
                if (nIndex >= 0)
                {
                    m_ListBox.SelectedIndex = -1;
                }
            }

            m_ListBox.SelectedIndex = nIndex;
            if (m_ListBox.SelectedItem != null)
            {
                FileListboxItem fb = m_ListBox.SelectedItem as FileListboxItem;
                if (fb != null)
                {
                    fb.Selected = true;                    
                }
                m_ListBox.Dispatcher.Invoke(
                    System.Windows.Threading.DispatcherPriority.Normal,
                    new System.Action(delegate()
                    {
                        m_ListBox.ScrollIntoView(m_ListBox.SelectedItem);
                    }
                    ));
            }
        }

        /// <summary>
        /// URIs come back in the order of SelectedItems.
        /// </summary>
        public List<Uri> GetSelectedItemUris()
        {
            List<Uri> uris = new List<Uri>();
            foreach (FileListboxItem item in m_ListBox.SelectedItems)
            {
                uris.Add(item.uri);
            }
            return uris;
        }
        public int GetSelectedCount()
        {
            return m_ListBox.SelectedItems.Count;
        }
        public int GetItemCount()
        {
            return m_ListBox.Items.Count;
        }
        public void SelectAllItems()
        {
            foreach (FileListboxItem item in m_ListBox.Items)
            {
                item.Selected = true;
            }
        }
        public void UnSelectAllItems()
        {
            foreach (FileListboxItem item in m_ListBox.Items)
            {
                item.Selected = false;
            }
        }

        /// <summary>
        /// Picks the unselected item next to a selection. If the first item is selected, it returns
        /// the first unselected index. Otherwise it returns the index just before the first
        /// selected item. For example, flags [F,F,T,F] give 1, [T,T,F] give 2, and both [F,F] and
        /// [T,T] give -1. An empty list also gives -1.
        /// </summary>
        public int GetBestFitUnselectedItemId()
        {
            if (m_ListBox.Items.Count == 0)
            {
                return -1;
            }
            if (((FileListboxItem)m_ListBox.Items[0]).Selected)
            {
                return GetFirstUnselectedItemId();
            }
            else
            {
                for (int n = 1; n < m_ListBox.Items.Count; n++)
                {
                    if (((FileListboxItem)m_ListBox.Items[n]).Selected)
                    {
                        return (n - 1);
                    }
                }
                return -1;
            }
        }
        /// <summary>
        /// Returns -1 when the list is empty or every item is selected.
        /// </summary>
        public int GetFirstUnselectedItemId()
        {
            for (int n = 0; n < m_ListBox.Items.Count; n++)
            {
                if (((FileListboxItem)m_ListBox.Items[n]).Selected == false)
                {
                    return n;
                }
            }
            return -1;
        }

        public int GetActualItemIndex()
        {
            return m_ListBox.SelectedIndex;
        }

        /// <summary>
        /// Cleared items keep their PropertyChanged handler attached.
        /// </summary>
        private void ClearFileList()
        {
            listBoxItems.Clear();            
        }

        /// <summary>
        /// Takes a snapshot of the selected URIs, so watcher events caused by the batch on those
        /// files do not add or remove items. FinalizeBatchProcessing must follow, or such events
        /// stay ignored afterwards.
        /// </summary>
        public void PrepareBatchProcessing()
        {
            lock (_FileListLock)
            {
                m_SelectedUrisBeforeBatch = GetSelectedItemUris();
            }
        }
        public void FinalizeBatchProcessing()
        {
            lock (_FileListLock)
            {
                m_SelectedUrisBeforeBatch.Clear();
            }
        }

        #region Filelistsorter
        /// <summary>
        /// Only requests cancellation. The worker stops at its next check, and items already added
        /// stay in the list.
        /// </summary>
        public void BreakLoading()
        {
            if (m_ListFillWorker != null)
            {
                m_ListFillWorker.CancelAsync();
            }
        }

        /// <summary>
        /// Both comparers compare whole URI strings, so for entries from one folder the names
        /// decide the order. Returning 0 for every pair leaves the order unspecified, because
        /// List.Sort is not stable.
        /// </summary>
        private static int NumericBasedStringComparer(Uri uri1, Uri uri2)
        {            
            if (uri1 == null || uri2 == null || FileListBox.numericBasedStringComparer == null)
                return 0;

            string string1 = uri1.ToString();
            string string2 = uri2.ToString();
            return FileListBox.numericBasedStringComparer.CompareStrings(string1, string2);
        }
        private static int AlphanumericStringComparer(Uri uri1, Uri uri2)
        {
            if (uri1 == null || uri2 == null || FileListBox.alphanumericStringComparer == null)
                return 0;

            string string1 = uri1.ToString();
            string string2 = uri2.ToString();
            return FileListBox.alphanumericStringComparer.CompareStrings(string1, string2);
        }



        /// <summary>
        /// Runs on the worker thread. When the given file lies directly in the folder, it is added
        /// first so that something shows at once. After that, visible file-scheme entries are
        /// collected, sorted, and added folders first and then files, each through a blocking
        /// Invoke. The early file therefore stays at the top, ahead of the folders.
        /// </summary>
        private void FillFileListThread(Object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = (BackgroundWorker)sender;
            startParams param = (startParams)e.Argument;

            Uri folder = param.folder;
            Uri firstFile = null;
            if ((param.file != null) && Pathes.HasParentFolder(param.file) && Pathes.GetParentFolderUri(param.file).Equals(param.folder))
            {
                firstFile = param.file;

                try
                {
                    //try to add the file direct to see that we have something to play with
                    FileListboxItem item = new FileListboxItem(param.file, true);

                    // Cancellation is checked before each dispatch and again inside it, because
                    // CancelAsync can arrive while the delegate waits in the dispatcher queue.
                    if (worker.CancellationPending == true)
                    {
                        return;
                    }
                    m_ListBox.Dispatcher.Invoke(
                            System.Windows.Threading.DispatcherPriority.Normal,
                            new System.Action(delegate()
                            {
                                if (worker.CancellationPending == true)
                                {
                                    return;
                                }
                                item.PropertyChanged += new PropertyChangedEventHandler(previewItem_PropertyChanged);
                                listBoxItems.Add(item);
                            }
                            ));
                }
                catch (Exception ex)
                {
                    log.Exception(ex);
                }
            }

            List<Uri> files = new List<Uri>();
            List<Uri> dirs = new List<Uri>();

            
            // Created outside the try, so a failure here becomes the worker's Error and skips the
            // watcher rebuild. A failure while reading is logged, and whatever was collected so
            // far is still sorted and added.
            FileObjectCursor cur = FileSystemManager.CreateVirtualFolderContentsCursor(folder);
            try
            {
                while (cur.Next())
                {
                    if (worker.CancellationPending == true)
                    {
                        return;
                    }
                    Uri uri = cur.GetURI();
                    // Entries whose URI lacks the file scheme are skipped, as are hidden ones.
                    if (common.uriHasScheme(uri, "file"))
                    {
                        if (!cur.IsHidden())
                        {
                            if (cur.IsFile())
                            {
                                if (uri.Equals(firstFile))
                                {
                                    continue; //uri is already added
                                }
                                files.Add(uri);
                                // The check runs after the add, so the list can hold one more file
                                // than Globals.MaximumItemsInListview. For example, a limit of
                                // 1000 stops after the 1001st file.
                                if (files.Count > Globals.MaximumItemsInListview)
                                {
                                    break;
                                }
                            }
                            else
                            {
                                if (m_bCanSelectFolders)
                                {
                                    dirs.Add(uri);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Exception(ex);
            }
            finally
            {
                if (cur != null)
                {
                    cur.Dispose();
                }
            }
            // The stored sort method defaults to numeric. Any value other than the two known modes
            // leaves both lists in the order the cursor returned them.
            int sortMethod = MainWindow.Instance.LoadInt(Globals.REG_FILELIST_SORTMETHOD, (int)Globals.nCompareModes.COMPARE_NUMERIC);

            switch (sortMethod)
            {
                case (int)Globals.nCompareModes.COMPARE_ALPHANUMERIC:
                    files.Sort(AlphanumericStringComparer);
                    dirs.Sort(AlphanumericStringComparer);
                    break;
                case (int)Globals.nCompareModes.COMPARE_NUMERIC:
                    files.Sort(NumericBasedStringComparer);
                    dirs.Sort(NumericBasedStringComparer);
                    break;
                default:
                    break;
            }
            
            for (int n = 0; n < dirs.Count(); n++)
            {
                try
                {
                    FileListboxItem item = new FileListboxItem(dirs[n], false);
                    if (worker.CancellationPending == true)
                    {
                        return;
                    }
                    m_ListBox.Dispatcher.Invoke(
                            System.Windows.Threading.DispatcherPriority.Normal,
                            new System.Action(delegate()
                            {
                                if (worker.CancellationPending == true)
                                {
                                    return;
                                }
                                item.PropertyChanged += new PropertyChangedEventHandler(previewItem_PropertyChanged);
                                listBoxItems.Add(item);
                            }
                            ));
                }
                catch (Exception ex)
                {
                    log.Exception(ex);
                }
            }
            for (int n = 0; n < files.Count(); n++)
            {
                try
                {
                    FileListboxItem item = new FileListboxItem(files[n], true);
                    // Here break and return have the same effect, because nothing follows the
                    // loop.
                    if (worker.CancellationPending == true)
                    {
                        break;
                    }
                    m_ListBox.Dispatcher.Invoke(
                        System.Windows.Threading.DispatcherPriority.Normal,
                        new System.Action(delegate()
                        {                            
                            if (worker.CancellationPending == true)
                            {
                                return;
                            }
                            item.PropertyChanged += new PropertyChangedEventHandler(previewItem_PropertyChanged);
                            listBoxItems.Add(item);
                        }
                        ));
                }
                catch (Exception ex)
                {
                    log.Exception(ex);
                }
            }
        }
        #endregion




        /// <summary>
        /// Raised for every change to the item collection, and with Reset whenever an item's
        /// selection flag changes.
        /// </summary>
        public event System.Collections.Specialized.NotifyCollectionChangedEventHandler CollectionChanged;
    }
}

/*
 * Represents one node of a lazily filled folder tree for WPF binding. Each item holds a Peru URI,
 * a header and an icon URI. Its child list is built on a BackgroundWorker that enumerates the
 * URI's folder contents, keeps only folders, and publishes a new collection through the Children
 * setter, which raises PropertyChanged. After loading, a FileSystemWatcher is attached on the UI
 * dispatcher for file and shellid URIs, and its rename, create and delete events patch the
 * children in place. Reads and writes of the children list go through _childrenLock, and until
 * loading finishes Children returns a one-item placeholder list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;

namespace Common.FilesystemTreeview
{
    /// <summary>
    /// One item of a filesystem tree. 
    /// </summary>
    public class TreeViewItemEx : INotifyPropertyChanged
    {
        /// <summary>
        /// For logging purposes.
        /// </summary>
        private static readonly Common.Logging.Interfaces.ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Guards _children and the check-then-start of the worker; watcher handlers release it
        /// before waiting on the UI dispatcher, and the dispatcher actions take it themselves.
        /// </summary>
        private Object _childrenLock = new Object();
        /// <summary>
        /// Stays null until the worker publishes a list; null means not loaded yet, which the
        /// Children getter and both Ensure methods test.
        /// </summary>
        private ObservableCollection<TreeViewItemEx> _children;
        /// <summary>
        /// Non-null from startWorker until worker_DoWork clears it, so WorkerRunning reports
        /// whether a load is still in progress.
        /// </summary>
        private BackgroundWorker worker;
        private ImageSource _icon;
        private FileSystemWatcher watcher;
        /// <summary>
        /// Held weakly so a child does not keep its parent alive; Parent returns null once the
        /// parent has been collected.
        /// </summary>
        private WeakReference _parent;

        /// <summary>
        /// Shared by all instances and only changed through Interlocked, since items are created on
        /// both the worker thread and the UI thread.
        /// </summary>
        private static int globalId=0;

        private int enumIndex = -1;

        private bool bUpdated = false;

        private int id;

        /// <summary>
        /// Construct new one.
        /// </summary>
        public TreeViewItemEx(Peru.Uri _uri, Peru.Uri _iconUri, string _name)
        {
            // Interlocked.Increment returns the incremented value, so subtracting one numbers
            // items from zero: the first item gets 0, the second 1.
            id = Interlocked.Increment(ref globalId) - 1;

            this.uri = _uri;
            this.iconUri = _iconUri;
            this.Header = _name;
            this.enumIndex = -1;

            this.bUpdated = false;
        }

        /// <summary>
        /// Destructs item.
        /// </summary>
        ~TreeViewItemEx()
        {
            // Each child's parent link is cleared so its Parent returns null rather than this
            // finalized item.
            _icon = null;

            if (this._children != null)
            {
                foreach (TreeViewItemEx t in this._children)
                {
                    t._parent = null;
                }
            }
        }

        /// <summary>
        /// Gets a flag indicating if worker is running.
        /// </summary>
        public bool WorkerRunning
        {
            get
            {
                // Polled by EnsureChildrenInitialized; worker_DoWork sets the field to null on
                // each of its return paths, before RunWorkerCompleted runs.
                return (this.worker != null);
            }
        }

        /// <summary>
        /// Gets/sets parent item.
        /// </summary>
        public TreeViewItemEx Parent
        {
            get
            {
                // Null when no parent was ever set; if the parent was collected, Target is null
                // and the cast also yields null.
                if (this._parent == null)
                {
                    return null;
                }

                return (TreeViewItemEx)this._parent.Target;
            }
            set
            {
                // A null value is still wrapped, so the getter then goes through Target and
                // returns null.
                this._parent = new WeakReference(value);
            }
        }

        
        /// <summary>
        /// Both callers hold _childrenLock and first check that worker is null, so at most one load
        /// runs per item at a time.
        /// </summary>
        private void startWorker()
        {
            this.worker = new BackgroundWorker();
            this.worker.DoWork += new DoWorkEventHandler(worker_DoWork);
            this.worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
            this.worker.RunWorkerAsync();
        }

        private Peru.Uri convertUri(Peru.Uri uri)
        {
            // Only shellid URIs are rewritten, into file URIs by the Win32 filesystem; any other
            // URI, file included, is returned as is, so the watcher handlers compare file URIs on
            // both sides.
            if (utils.uriHasScheme(uri, "shellid"))
            {
                return new Peru.FileSystems.FileSystemWin32().ToFileUri(uri);
            }

            return uri;
        }

        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e == null) return;
            
             // FileSystemWatcher is used only for urls that map to a native path
            
            System.Windows.Application.Current.Dispatcher.Invoke
            (
                new Action(() =>
            {
                    // The watcher is created once, on the UI dispatcher, only for file or shellid
                    // URIs and only once the children have been loaded, since its handlers update
                    // them. If it cannot be created, the error is logged and the item simply stops
                    // following disk changes.
                    if ((this.watcher == null) && (this.uri != null) && (this._children != null))
                    { 
                        if (utils.uriHasScheme(this.uri, "file") || utils.uriHasScheme(this.uri, "shellid"))
                        {
                            Peru.Uri fileUri = convertUri(this.uri);

                            if (fileUri != null)
                            {
                                try
                                {
                                    // If the directory does not exist, the FileSystemWatcher
                                    // constructor throws ArgumentException, which the catch below
                                    // logs.
                                    string path = Peru.Pathes.UriToNativePath(fileUri);

                                    if (!String.IsNullOrWhiteSpace(path))
                                    { 
                                        this.watcher = new FileSystemWatcher(path);

                                        if (this.watcher != null)
                                        {
                                            // Only direct entries of this folder are watched,
                                            // matching the single level held in Children.
                                            this.watcher.IncludeSubdirectories = false;
                                            this.watcher.EnableRaisingEvents = true;

                                            // Only directory name changes raise events, which fits
                                            // the children list, since the worker keeps folders
                                            // only.
                                            this.watcher.NotifyFilter = NotifyFilters.DirectoryName;

                                            this.watcher.Renamed += new RenamedEventHandler(watcher_Renamed);
                                            this.watcher.Created += new FileSystemEventHandler(watcher_Created);
                                            this.watcher.Deleted += new FileSystemEventHandler(watcher_Deleted);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    log.Exception(ex);
                                }
                            }
                        }
                    }
                }
            ));
        }

        void watcher_Renamed(object sender, RenamedEventArgs e)
        {
            if ((e == null) || (e.FullPath == null)) return;
            
            string path = e.FullPath;
            // Both paths get a trailing backslash before conversion, e.g. C:\data\docs becomes
            // C:\data\docs\, so they reach NativePathToUri in the same form whether or not the
            // event supplied one.
            if (path.EndsWith("\\") == false) path += "\\";

            string oldpath = e.OldFullPath;
            if (oldpath.EndsWith("\\") == false) oldpath += "\\";

            Peru.Uri olduriToFind = Peru.Pathes.NativePathToUri(oldpath);
            Peru.Uri newUri = Peru.Pathes.NativePathToUri(path);
            if ((olduriToFind == null) || (newUri == null)) return;
            
            // The new name is the text after the last backslash of the unmodified path:
            // C:\data\new gives new.
            string newfilename = e.FullPath.Substring( e.FullPath.LastIndexOf("\\")+1 );

            bool lockTaken = false;
            try
            {
                // Dispatcher.Invoke runs synchronously and this watcher raises its events one at a
                // time, so i still indexes the matched child inside the lambda. The lock is
                // released before it, since the UI thread may be waiting for the lock.
                Monitor.Enter(this._childrenLock, ref lockTaken);
                
                // Each child URI passes through convertUri so shellid children are compared as
                // file URIs against the event path.
                for (int i = 0; i < this._children.Count; i++)
                {
                    Peru.Uri tmpuri = convertUri(this._children[i].uri);

                    if ((tmpuri != null) && (tmpuri.Equals(olduriToFind)))
                    {
                        Monitor.Exit(this._childrenLock); lockTaken = false;
                        System.Windows.Application.Current.Dispatcher.Invoke
                        (
                            new Action(() =>
                            {
                                this._children[i].uri = newUri;
                                this._children[i].Header = newfilename;

                                // Header and uri are plain auto-properties that raise nothing
                                // themselves, so the change is announced here on the child for its
                                // bindings.
                                this._children[i].notifyPropertyChanged("uri");
                                this._children[i].notifyPropertyChanged("Header");
                            }
                        ));

                        // Only the first matching child is updated.
                        break;
                    }
                }
            }
            finally
            {
                // Still held only when no child matched or an exception occurred before the
                // release.
                if (lockTaken) Monitor.Exit(this._childrenLock);
            }
        }

        void watcher_Deleted(object sender, FileSystemEventArgs e)
        {
            if ((e == null) || (e.FullPath == null)) return;

            string path = e.FullPath;
            if (path.EndsWith("\\") == false) path += "\\";
            Peru.Uri uriToFind = Peru.Pathes.NativePathToUri(path);
            // If the path cannot be turned into a URI, nothing is removed.
            if (uriToFind == null) return;

            bool lockTaken = false;
            try
            {
                Monitor.Enter(this._childrenLock, ref lockTaken);

                for (int i = 0; i < this._children.Count; i++)
                {
                    Peru.Uri tmpuri = convertUri(this._children[i].uri);

                    if ((tmpuri != null) && (tmpuri.Equals(uriToFind)))
                    {
                        // As in watcher_Renamed, the lock is not held while waiting on the UI
                        // thread; the removal takes it there.
                        Monitor.Exit(this._childrenLock); lockTaken = false;
                        System.Windows.Application.Current.Dispatcher.Invoke
                        (
                            new Action(() =>
                            {
                                lock (this._childrenLock) this._children.RemoveAt(i);
                            }
                        ));

                        // Only the first matching child is removed.
                        break;
                    }
                }
            }
            finally
            {
                if (lockTaken) Monitor.Exit(this._childrenLock);
            }
        }

        void watcher_Created(object sender, FileSystemEventArgs e)
        {
            if ((e == null) || (e.FullPath == null)) return;

            string path = e.FullPath;
            if (path.EndsWith("\\") == false) path += "\\";
            Peru.Uri newUri = Peru.Pathes.NativePathToUri(path);
            // The new folder is looked up through Peru; when no file object is returned, no child
            // is added.
            Peru.FileObject fo = Peru.FileSystemManager.GetFileObject(newUri);
            if (fo != null)
            {
                Peru.Uri iconUri = fo.GetIconURI(false);
                string filename = e.FullPath.Substring(e.FullPath.LastIndexOf("\\") + 1);

                System.Windows.Application.Current.Dispatcher.Invoke
                (
                       new Action(() =>
                        {                            
                            // The new child starts with no children and loads them on demand like
                            // any other item; it is appended at the end, without re-sorting by
                            // header.
                            TreeViewItemEx item = new TreeViewItemEx(newUri, iconUri, filename);
                            item.Parent = this;
                            // The lock is taken here on the UI thread, not held by this thread
                            // while it waits for the UI thread.
                            lock (this._childrenLock) this._children.Add(item);
                        }
                ));
            }
        }
        
        
        private static int compareByHeader(TreeViewItemEx a, TreeViewItemEx b)
        {
            // String.CompareTo is a culture-sensitive comparison, so the order follows the current
            // culture rather than ordinal character codes.
            return a.Header.CompareTo(b.Header);
        }

        /// <summary>
        /// Worker - ensure populating subitems to each item.
        /// </summary>
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Without a URI nothing can be enumerated; the worker is cleared and _children stays
            // null.
            if (this.uri == null)
            {
                this.worker = null;
                return;
            }

            List<TreeViewItemEx> tmpchildren = new List<TreeViewItemEx>();
            
            try
            {
                {
                    string u = this.uri.ToString();

                    // A URI containing this fixed marker string is not enumerated at all, so
                    // _children stays null.
                    if ( u.Contains("2e8002e86b3d0dfc9545a304e611f97089dc") ) 
                    {
                        // ellemex scout detected
                        // shouldn't happen here...
                        log.Warning("ellemex scout detected - but should not happen here...");
                        this.worker = null;
                        return;
                    }
                }

                // The cursor both iterates and, through the casts below, serves as the current
                // Peru.FileObject.
                Peru.FileObjectCursor cur = Peru.FileSystemManager.CreateVirtualFolderContentsCursor(this.uri);

                if (cur != null)
                {
                    while (cur.Next())
                    {
                        if (cur == null) break; // workaround for Peru crash

                        // Only folders that might contain non-virtual items become children; files
                        // and purely virtual folders are skipped.
                        if ((((Peru.FileObject)cur).IsFolder() == true) && (((Peru.FileObject)cur).MightContainNonVirtualItems() == true))
                        {
                            // ***************************************************************
                            // due to Peru bug workaround 
                            {
                                Peru.Uri u = ((Peru.FileObject)cur).GetURI();
                                if (u != null)
                                {
                                    string istr = u.ToString();

                                    if (istr.Contains("2e8002e86b3d0dfc9545a304e611f97089dc"))
                                    {
                                        // ellemex scout detected
                                        // => ignore detection
                                        log.Info("ellemex scout detected in subfolders - ignoring");
                                        // Skips just this entry; enumeration continues with the
                                        // next one.
                                        continue;
                                    }
                                }
                            }
                            // ***************************************************************

                            TreeViewItemEx newItem = new TreeViewItemEx(((Peru.FileObject)cur).GetURI(), ((Peru.FileObject)cur).GetIconURI(false), ((Peru.FileObject)cur).GetName());
                            // Each new child only gets a weak back-reference, and its own children
                            // are not loaded until requested.
                            newItem.Parent = this;
                            tmpchildren.Add(newItem);
                        }
                    }
                }

                // Only file URIs are sorted by header, consistent with SortByText; other folders
                // keep the cursor's enumeration order.
                if (utils.uriHasScheme(this.uri, "file"))
                { 
                    tmpchildren.Sort(compareByHeader);
                }

                // The collection is filled off the UI thread and only then published, so bound
                // views see a complete list through one Children change notification rather than
                // item-by-item additions.
                ObservableCollection<TreeViewItemEx> newCollection = new ObservableCollection<TreeViewItemEx>();
               
                foreach(var v in tmpchildren)
                    newCollection.Add(v);

                // The setter assigns under the lock and raises PropertyChanged on this worker
                // thread.
                this.Children = newCollection;
            }
            catch (Exception ex)
            {
                // After a failure before the list is published, _children stays null, so a later
                // Ensure call starts a new load.
                log.Exception(ex);
            }

            // Clearing worker ends the wait loop in EnsureChildrenInitialized.
            this.worker = null;
        }

        /// <summary>
        /// Start async task (if already not started) to gets this item children.
        /// </summary>
        internal void EnsureChildrenInitialized()
        {
            // Fast path without the lock; the check is repeated under the lock below so two
            // callers cannot both start a worker.
            if (this._children != null) return;

            bool lockTaken = false;
            try
            {
                Monitor.Enter(this._childrenLock, ref lockTaken);

                if ((this._children == null) && (this.worker == null))
                {
                    this.startWorker();
                }
            }
            finally
            {
                if (lockTaken) Monitor.Exit(this._childrenLock);
            }

            // Blocks the calling thread, polling every 50 ms, until worker_DoWork has cleared
            // worker; a load started by another caller is waited for too. The watcher may still be
            // missing afterwards, since it is attached later on the dispatcher.
            while (this.WorkerRunning)
            {
                // wait till finish
                // to ensure item has populated children
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// Start async task (if already not started) to gets this item children.
        /// </summary>
        public void EnsureChildrenLoaded()
        {
            // Unlike EnsureChildrenInitialized, this skips items without a URI and returns at once
            // without waiting for the load.
            if (this.uri == null)
            {
                return;
            }

            bool lockTaken = false;
            try
            {
                Monitor.Enter(this._childrenLock, ref lockTaken);

                if ((this._children == null) && (this.worker == null))
                {
                    this.startWorker();
                }
            }
            finally
            {
                if (lockTaken) Monitor.Exit(this._childrenLock);
            }
        }

        public ObservableCollection<TreeViewItemEx> Children
        {
            get
            {
                // Items without a URI report no children at all rather than a placeholder.
                if (this.uri == null) return null;

                bool lockTaken = false;
                try
                {
                    Monitor.Enter(this._childrenLock, ref lockTaken);

                    if (this._children == null)
                    {
                        // A fresh placeholder list is returned on each call while loading is
                        // pending; the getter itself does not start loading.
                        return new ObservableCollection<TreeViewItemEx>() { new TreeViewItemLoading() };
                    }

                    return this._children;
                }
                finally
                {
                    if (lockTaken) Monitor.Exit(this._childrenLock);
                }
            }

            set
            {
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(this._childrenLock, ref lockTaken);
                    this._children = value;
                }
                finally
                {
                    if (lockTaken) Monitor.Exit(this._childrenLock);
                }

                // Raised outside the lock, on whichever thread called the setter.
                this.notifyPropertyChanged("Children");
            }
        }

       
      
        public ImageSource Icon
        {
            get
            {
                if (this._icon == null)
                {
                    // Loaded once and cached; later calls reuse _icon.
                    this._icon = utils.LoadIcon(iconUri);

                    if (this._icon == null)
                    {
                        // Fallback when no icon loads: a 2x2 image with 1 bit per pixel and a
                        // one-color transparent palette; a stride of 1 byte covers the 2 bits of a
                        // row, and the 4-byte buffer covers both rows.
                        this._icon = BitmapSource.Create(2, 2, 96, 96, PixelFormats.Indexed1, new BitmapPalette(new List<Color> { Colors.Transparent }), new byte[] { 0, 0, 0, 0 }, 1);
                    }

                    // A frozen ImageSource can be read from any thread, not only the one that
                    // created it.
                    this._icon.Freeze();
                }
                return this._icon;
            }
        }
        
        public string Header { get; set; }

        public Peru.Uri uri
        {
            get;
            set;
        }

        public Peru.Uri iconUri
        {
            get;
            set;
        }
        
        /// <summary>
        /// Gets a flag indicating whether the contents of this TreeViewItemEx 
        /// have to be sorted by text or by enumeration index.
        /// </summary>
        public bool SortByText
        {
            // True only for file URIs, the same test worker_DoWork uses to decide whether to sort
            // children by header.
            get { return utils.uriHasScheme(this.uri,"file"); }
        }


        public int EnumIndex
        {
            // Defaults to -1, set by both the field initializer and the constructor.
            get { return this.enumIndex; }
            set { this.enumIndex = value; }
        }

        public bool Updated
        {
            get
            {
                return this.bUpdated;
            }
            set
            {
                this.bUpdated = value;
            }
        }

        public int Id
        {
            get
            {
                // Set from the global counter in the constructor; the setter can replace it, so
                // uniqueness holds only while nobody calls it.
                return this.id;
            }
            set
            {
                this.id = value;
            }
        }
       
        #region INotifyPropertyChanged Members

        /// <summary>
        /// Object of Property changed event.
        /// </summary>
        private PropertyChangedEventHandler mPropertyChanged;

        /// <summary>
        /// Event, occurs when property has been changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { mPropertyChanged += value; }
            remove { mPropertyChanged -= value; }
        }

        /// <summary>
        /// Triggered when property has been changed with specific name.
        /// </summary>
        /// <param name="property"></param>
        private void notifyPropertyChanged(String property)
        {
            // Handlers run on the calling thread, which is the worker thread when worker_DoWork
            // sets Children.
            if (null != mPropertyChanged)
            {
                this.mPropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
        #endregion
    }
}

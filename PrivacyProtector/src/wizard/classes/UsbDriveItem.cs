/*
 * Represents one USB drive in the wizard's drive list: its letter, volume name, model, sizes,
 * selection, and whether a password file lies on it. When the state is unknown at construction,
 * TriggerReload starts a BackgroundWorker that walks the drive folder's contents looking for a
 * file named Globals.PasswordFilename. Its completion handler settles the state through
 * UpdateControls, raises change notifications for the icon and captions, and then tells the
 * listener held by a weak reference. On disposal of a loading item, DisposeInstance polls until
 * the scan clears m_reloadWorker; after disposal, late completions are ignored.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using Peru;
using PrivacyProtector.classes;
using PrivacyProtector.classes.utils;
using PrivacyProtector.PinAuthHandling;

namespace PrivacyProtector.wizard.classes
{
    public class UsbDriveItem : BaseBindingItem, IDisposable
    {
        private static readonly ILog Log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// pw_Unknown means no scan has finished yet. Any finished scan replaces it with one of the
        /// other two values.
        /// </summary>
        public enum PasswordState
        {
            pw_Unknown,
            pw_NoPassword,
            pw_HasPassword
        };

        private string m_sDriveLetter;
        private string m_sVolume;
        private string m_sModel;
        private ulong m_nCapacity;
        private bool m_bIsSelected;
        private ulong m_nFreeSpace;
        private PasswordState m_state;

        /// <summary>
        /// Passed as the worker argument. The scan reads only DriveLetter from it.
        /// </summary>
        protected class ReloadWorkerParameter
        {
            public string DriveLetter { get; set; }
        }

        /// <summary>
        /// Built on the worker thread and handed back through e.Result. ContainsPasswordFile starts
        /// false and is set only when a matching file is found.
        /// </summary>
        protected class ReloadWorkerResult
        {
            public ReloadWorkerResult(string sDrivePath)
            {
                DrivePath = sDrivePath;
                ContainsPasswordFile = false;
            }

            public string DrivePath { get; set; }
            public bool UpdateAllParams { get; set; }

            public bool ContainsPasswordFile { get; set; }
        }

        private BackgroundWorker m_reloadWorker;
        private bool m_bIsLoading;

        /// <summary>
        /// A weak reference, so the item does not keep its listener alive. getListener returns null
        /// once the listener has been collected.
        /// </summary>
        private WeakReference m_EventListener;
        /// <summary>
        /// Set by DisposeInstance. A scan that completes after this is dropped.
        /// </summary>
        private bool m_bIsDisposed;

        public UsbDriveItem(string sDriveLetter, string sModel, string sVolumeName, ulong nFreeSpace, ulong nCapacity, PasswordState state, IUsbDriveEventListener EventListener)
        {
            m_sDriveLetter = sDriveLetter;
            m_sVolume = sVolumeName;
            m_sModel = sModel;

            m_nFreeSpace = nFreeSpace;
            m_nCapacity = nCapacity;

            m_bIsSelected = false;

            m_state = state;
            // A null listener is wrapped too; getListener then returns null.
            m_EventListener = new WeakReference(EventListener);

            // Only an unknown state starts a scan. A known state passed in by the caller is kept
            // as given until TriggerReload is called.
            if (m_state == PasswordState.pw_Unknown)
            {
                TriggerReload();
            }
        }

        /// <summary>
        /// Clears the listener and then runs the same disposal as Dispose. Dispose suppresses this
        /// finalizer, so the disposal does not run twice.
        /// </summary>
        ~UsbDriveItem()
        {
            m_EventListener = null;
            Dispose();
        }

        private IUsbDriveEventListener getListener()
        {
            if (m_EventListener == null)
            {
                return null;
            }
            else
            {
                return m_EventListener.Target as IUsbDriveEventListener;
            }
        }

        /// <summary>
        /// Drive letter and volume name are joined with no separator; for example, "E:" and "STICK"
        /// give "E:STICK".
        /// </summary>
        public override string ToString()
        {
            return m_sDriveLetter + m_sVolume;
        }

        /// <summary>
        /// Picks a localized template by state and replaces %STATE% with the localized prefix.
        /// Having no free space outranks the password state: a drive with 0 bytes free reads as an
        /// error even if it holds a keyfile. For example, the prefix "State:" with pw_NoPassword
        /// gives "State: ok, no password detected".
        /// </summary>
        public string StateCaption
        {
            get
            {
                string prefix = Ash_Lang2.Interop.Lang._("PrivacyProtector.PasswordDrive.StatePrefix", "State:");
                string msg = Ash_Lang2.Interop.Lang._("PrivacyProtector.PasswordDrive.StateError", "%STATE% error");

                // The field is a ulong, so this is true only when it is exactly 0.
                if (m_nFreeSpace <= 0)
                {
                    msg = Ash_Lang2.Interop.Lang._("PrivacyProtector.PasswordDrive.StateError", "%STATE% error");
                }
                else if (m_state == PasswordState.pw_HasPassword)
                {
                    msg = Ash_Lang2.Interop.Lang._("PrivacyProtector.PasswordDrive.StateHasPassword", "%STATE% contains a keyfile");
                }
                else if (m_state == PasswordState.pw_NoPassword)
                {
                    msg = Ash_Lang2.Interop.Lang._("PrivacyProtector.PasswordDrive.StateNoPassword", "%STATE% ok, no password detected");
                }
                else if (m_state == PasswordState.pw_Unknown)
                {
                    msg = Ash_Lang2.Interop.Lang._("PrivacyProtector.PasswordDrive.StateUnknown", "%STATE% unknown");
                }

                msg = msg.Replace("%STATE%", prefix);

                return msg;
            }
        }

        public PasswordState State
        {
            get
            {
                return m_state;
            }
        }

        /// <summary>
        /// Drive letter, a backslash, then the file name; for example, "E:" gives E:\ followed by
        /// Globals.PasswordFilename.
        /// </summary>
        public string PasswordPath
        {
            get
            {
                return m_sDriveLetter + "\\" + Globals.PasswordFilename;
            }
        }

        public string DriveLetter
        {
            get
            {
                return m_sDriveLetter;
            }
        }

        public ulong FreeSpace
        {
            get
            {
                return m_nFreeSpace;
            }
        }

        public ulong Capacity
        {
            get
            {
                return m_nCapacity;
            }
        }

        public string VolumeName
        {
            get
            {
                return m_sVolume;
            }
        }

        public string DriveModel
        {
            get
            {
                return m_sModel;
            }
        }

        public bool IsSelected
        {
            get
            {
                return m_bIsSelected;
            }
            // Notifies only on a real change, so setting the same value twice raises nothing.
            // DriveIcon is raised along with IsSelected.
            set
            {
                if (value != m_bIsSelected)
                {
                    m_bIsSelected = value;
                    notifyPropertyChanged("IsSelected");
                    notifyPropertyChanged("DriveIcon");
                }
            }
        }

        /// <summary>
        /// Picks an image resource key. Invalid is used when there is no free space, HasPassword
        /// when a keyfile was found, and Common otherwise. The free-space test comes first, as in
        /// StateCaption.
        /// </summary>
        public ImageSource DriveIcon
        {
            get
            {
                string theme = null;
                theme = "UsbDriveSelectionPage.Common";

                if (m_nFreeSpace <= 0)
                {
                    theme = "UsbDriveSelectionPage.Invalid";
                }
                else
                {
                    theme = "UsbDriveSelectionPage.Common";
                    if (State == PasswordState.pw_HasPassword)
                    {
                        theme = "UsbDriveSelectionPage.HasPassword";
                    }
                }

                return (ImageSource)Application.Current.Resources[theme];
            }
        }

        /// <summary>
        /// Indicates if item is in loading state (changing check-state on USB dongle, actually)
        /// </summary>
        public bool IsLoading
        {
            get
            {
                return m_bIsLoading;
            }
            set
            {
                // Setting the same value returns early. A change raises DriveIcon, not IsLoading.
                if (value == m_bIsLoading)
                {
                    return;
                }

                m_bIsLoading = value;
                notifyPropertyChanged("DriveIcon");
            }
        }

        /// <summary>
        /// Each call creates a new worker and overwrites m_reloadWorker. An earlier worker keeps
        /// running and clears the field only if the field still points at that worker. DriveIcon is
        /// raised before the scan starts.
        /// </summary>
        public void TriggerReload()
        {
            ReloadWorkerParameter parms = new ReloadWorkerParameter();
            parms.DriveLetter = m_sDriveLetter;

            m_reloadWorker = new BackgroundWorker();
            m_reloadWorker.DoWork += new DoWorkEventHandler(worker_ReloadWorkerDoWork);
            m_reloadWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_ReloadWorkerCompleted);

            notifyPropertyChanged("DriveIcon");
            m_reloadWorker.RunWorkerAsync(parms);
        }

        private void worker_ReloadWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // After disposal the result is dropped, and the state, notifications and listener are
            // left untouched.
            if (m_bIsDisposed)
            {
                return;
            }

            // Now back in the UI thread; a failed scan gives no result
            ReloadWorkerResult results = e.Error == null ? e.Result as ReloadWorkerResult : null;
            UpdateControls(results);

            // The listener is looked up only now. If it was null or has been collected, only the
            // item's own notifications fire.
            IUsbDriveEventListener EventListener = getListener();
            if (EventListener != null)
            {
                EventListener.onStateChanged(DriveLetter);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. e.Result stays null when the argument is missing or a
        /// cancellation check returns early, and UpdateControls reads null as no password file.
        /// Errors while iterating are logged, and the partial result is still returned. An
        /// exception while building the URI or opening the cursor leaves e.Result null and reaches
        /// the completion handler as e.Error.
        /// </summary>
        private void worker_ReloadWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = (BackgroundWorker)sender;
            ReloadWorkerParameter parms = e.Argument as ReloadWorkerParameter;
            e.Result = null;

            try
            {
                if (parms != null)
                {
                    string sDriveLetter = parms.DriveLetter;
                    ReloadWorkerResult result = new ReloadWorkerResult(sDriveLetter);

                    result.ContainsPasswordFile = false;

                    Peru.Uri baseUri = Peru.Pathes.NativePathToUri(sDriveLetter);

                    using (var cursor = FileSystemManager.CreateVirtualFolderContentsCursor(baseUri))
                    {
                        try
                        {
                            while (cursor.Next())
                            {
                                if (worker.CancellationPending)
                                {
                                    return;
                                }

                                var candidate = cursor.GetURI();

                                // A match needs all three: a file-scheme URI, an entry that is a
                                // file, and a filename equal to Globals.PasswordFilename.
                                var is_a_password_file = common.uriHasScheme(candidate, "file") && cursor.IsFile() && candidate.Filename.Equals(Globals.PasswordFilename);

                                if (is_a_password_file)
                                {
                                    result.ContainsPasswordFile = true;
                                    // Stops at the first match, so the rest of the folder is not
                                    // walked.
                                    break;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Exception(ex);
                        }
                    }

                    e.Result = result;
                }
            }
            finally
            {
                // Cleared on the worker thread, also when the scan threw. DisposeInstance polls for
                // this. A newer scan may have replaced the field; that worker clears it.
                System.Threading.Interlocked.CompareExchange(ref m_reloadWorker, null, worker);
            }
        }

        protected void UpdateControls(ReloadWorkerResult result)
        {
            // Any completed scan settles the state as pw_HasPassword or pw_NoPassword; a scan that
            // gave no result found no password file.
            m_state = result != null && result.ContainsPasswordFile ? PasswordState.pw_HasPassword : PasswordState.pw_NoPassword;

            // DriveIcon, State and StateCaption all derive from m_state, so each one is raised
            // after the state has been written.
            notifyPropertyChanged("DriveIcon");
            notifyPropertyChanged("State");
            notifyPropertyChanged("StateCaption");
        }

        /// <summary>
        /// Synchronized locks on the instance, so a second Dispose call waits for the first and
        /// then finds m_bIsDisposed already set.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        protected void DisposeInstance()
        {
            if (m_bIsDisposed == false)
            {
                if (m_bIsLoading == true)
                {
                    if (m_reloadWorker != null)
                    {
                        // Polls every 50 ms until the worker's finally block clears the field. The
                        // calling thread is blocked for the rest of the scan.
                        while (m_reloadWorker != null)
                        {
                            System.Threading.Thread.Sleep(50);
                        }
                    }
                    m_bIsLoading = false;
                }
                m_bIsDisposed = true;
            }
        }

        public void Dispose()
        {
            DisposeInstance();
            // Stops the finalizer from running the disposal a second time.
            GC.SuppressFinalize(this);
        }
    }
}

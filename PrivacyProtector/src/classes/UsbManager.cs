using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Windows.Forms;
using System.ComponentModel;

using PrivacyProtector.wizard.classes;
using PrivacyProtector.PinAuthHandling;
using Common;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using PrivacyProtector.Interop.classes;
using PrivacyProtector.utils;
using System.Threading;



namespace PrivacyProtector.classes
{
    /// <summary>
    /// Keeps the list of attached USB drives and their password state, and turns drive arrivals,
    /// removals and property changes into events for the rest of the application.
    /// </summary>
    public class UsbManager : IUsbDriveEventListener
    {
        /// <summary>
        /// Carries one drive notification from the DriverWindow event to the reload worker thread.
        /// </summary>
        protected class ReloadWorkerParameter
        {
            public String DriveLetter;
            public bool Added;
            public bool Removed;
            public bool Changed;
        }

        /// <summary>Event-handler for events related to usb-drives.</summary>
        /// <param name="bAdded">True if a drive was added.</param>
        /// <param name="bRemoved">True if a drive was removed.</param>
        /// <param name="bChanged">True if a drive was changed.</param>
        /// <param name="sDriveLetter">The drive-letter of the drive that was changed.</param>
        public delegate void UsbStateChangedEventHandler(bool bAdded, bool bRemoved, bool bChanged, String sDriveLetter, UsbDriveItem newItem);
        public delegate void UsbStateChangedEventHandlerFirstDrive(String sDriveLetter);
        
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        private DriverWindow driverWindow;

        /// <summary>Thread used to search for usb-drive (activated at start-up).</summary>
        private AshBackgroundWorker m_DriveFindWorker;

        private bool m_enableUsb;
        /// <summary>List containing info about any found usb-drives that contains a password-file.</summary>
        private List<UsbDriveItem> m_UsbDrives = new List<UsbDriveItem>();
        /// <summary>
        /// Every read or write of m_UsbDrives happens inside this lock. The events are raised after
        /// the lock is released.
        /// </summary>
        private Object m_DrivesListLock = new Object();

        /// <summary>Event to trigger if a usb-drive status has changed (added/removed/changed).</summary>
        public event UsbStateChangedEventHandler UsbStateChangedEvent;

        /// <summary>Event to trigger when a usb-drive status has changed,
        /// used to update which drive is valid for login.
        /// (this event should only be triggered for the first drive with login that should be used by PP.</summary>
        public event UsbStateChangedEventHandlerFirstDrive UsbStateChangedEventFirstDrive;

        public UsbManager()
        {
            // Any non-zero value enables USB handling. When it is zero, the scan and the reload
            // worker do nothing, so the getters return "", null or empty lists.
            m_enableUsb = !(PPApp.Instance.Features.bEnableSecurityKey == 0);
            driverWindow = null;

            m_DriveFindWorker = new AshBackgroundWorker();
            m_DriveFindWorker.DoWork += new DoWorkEventHandler(FindUsbDrivesThread);            
            m_DriveFindWorker.WorkerSupportsCancellation = true;
            m_DriveFindWorker.RunWorkerAsync();
            // The completion handler creates the DriverWindow. Plug and remove notifications are
            // therefore only received after the start-up scan has finished.
            m_DriveFindWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(FindUsbDrives_RunWorkerCompleted);
        }



        ~UsbManager()
        {
            if (driverWindow != null)
            {
                driverWindow.UsbStateChangedEvent -= UsbDriveChanged;
                driverWindow.Dispose();
                driverWindow = null;
            }
        }

        /// <summary>Retrieves the drive-letter from the first drive, with a password file.</summary>
        /// <returns>The drive-letter (like "E:") of the first drive-item (that has a password-file)
        /// in the internal list of valid drives, or an empty string if none has been found.</returns>
        public String GetFirstPasswordDriveLetter()
        {
            lock (m_DrivesListLock)
            {
                foreach (UsbDriveItem item in m_UsbDrives)
                {
                    // The list keeps insertion order: first the start-up scan order, then plug-in
                    // order. "First" means the earliest added drive with pw_HasPassword.
                    if (item.State == UsbDriveItem.PasswordState.pw_HasPassword)
                        return item.DriveLetter;
                }
            }
            // An empty string, not null, means no drive was found, so callers must test for "".
            return "";
        }
        /// <summary>Retrieves the password-file for the specified drive-letter, if it has one.</summary>
        /// <returns>The password-file-path (like "E:\test\pwfile") of the drive-item with the specified 
        /// drive-letter (that has a password-file), or an empty string if none has been found.</returns>
        public String GetPasswordPathFromDriveLetter(String sDriveLetter)
        {
            lock (m_DrivesListLock)
            {
                foreach (UsbDriveItem item in m_UsbDrives)
                {
                    // CompareTo is a culture-sensitive comparison, while removal matches letters
                    // with String.Equals, which is ordinal.
                    if ((item.State == UsbDriveItem.PasswordState.pw_HasPassword) &&
                        (item.DriveLetter.CompareTo(sDriveLetter) == 0))
                        return item.PasswordPath;
                }
            }
            return "";
        }
        /// <summary>Retrieves the path to the password-file of the first drive-item
        /// in the list of valid drives that has a password-file.</summary>
        /// <returns>A string containing the path to the password-file of the first
        /// usb-drive item that has one (or an empty string if none has been found).</returns>
        public String GetFirstDrivePasswordPath()
        {
            lock (m_DrivesListLock)
            {
                foreach (UsbDriveItem item in m_UsbDrives)
                {
                    if (item.State == UsbDriveItem.PasswordState.pw_HasPassword)
                        return item.PasswordPath;
                }
            }
            return "";
        }


        /// <summary>Retrieves info. about the selected drive.</summary>
        /// <returns>A copy of the drive-item with the specified drive-letter,
        /// or null if none has been found.</returns>
        public UsbDriveItem GetItem(String sDriveLetter)
        {
            lock (m_DrivesListLock)
            {
                foreach (UsbDriveItem item in m_UsbDrives)
                {
                    if (item.DriveLetter.CompareTo(sDriveLetter) == 0)
                    {
                        // Returns a new object built with a null last argument, so callers never
                        // hold a reference into m_UsbDrives.
                        return new UsbDriveItem(
                                item.DriveLetter,
                                item.DriveModel,
                                item.VolumeName,
                                item.FreeSpace,
                                item.Capacity,
                                item.State,
                                null);
                    }
                }
            }
            return null;
        }
        /// <summary>Updates a drive with new list of password-files.</summary>
        /// <param name="sDriveLetter">The drive-letter of the drive to reload.</param>
        public void UpdateDrive(String sDriveLetter)
        {
            lock (m_DrivesListLock)
            {
                foreach (UsbDriveItem item in m_UsbDrives)
                {
                    if (item.DriveLetter.CompareTo(sDriveLetter) == 0)
                    {
                        item.TriggerReload();
                    }
                }
            }
        }
        /// <summary>
        /// Only drives in pw_HasPassword state are copied. Drives in any other state are left out.
        /// </summary>
        public List<UsbDriveItem> GetDrivesWithPWFile()
        {
            List<UsbDriveItem> list = new List<UsbDriveItem>();
            lock (m_DrivesListLock)
            {
                foreach (UsbDriveItem item in m_UsbDrives)
                {
                    if (item.State == UsbDriveItem.PasswordState.pw_HasPassword)
                    {
                        UsbDriveItem newItem = new UsbDriveItem(
                                item.DriveLetter,
                                item.DriveModel,
                                item.VolumeName,
                                item.FreeSpace,
                                item.Capacity,
                                item.State,
                                null);
                        list.Add(newItem);
                    }
                }
            }
            return list;
        }
        /// <summary>Retrieves a list of "valid" drives.</summary>
        /// <returns>A List object with info about any detected usb-drive.</returns>
        public List<UsbDriveItem> GetDrives()
        {
            List<UsbDriveItem> list = new List<UsbDriveItem>();
            lock (m_DrivesListLock)
            {
                foreach (UsbDriveItem item in m_UsbDrives)
                {
                    // These are copies, like in GetItem, so editing the returned list or its items
                    // leaves the internal list unchanged.
                    UsbDriveItem newItem = new UsbDriveItem(
                            item.DriveLetter,
                            item.DriveModel,
                            item.VolumeName,
                            item.FreeSpace,
                            item.Capacity,
                            item.State,
                            null);
                    list.Add(newItem);
                }
            }
            return list;
        }

        /// <summary>
        /// Each notification gets its own BackgroundWorker, so the WMI queries and their one-second
        /// sleeps run off the thread that raised the event.
        /// </summary>
        private void UsbDriveChanged(bool bAdded, bool bRemoved, bool bChanged, String sName)
        {
            ReloadWorkerParameter parm = new ReloadWorkerParameter();
            parm.DriveLetter = sName;
            parm.Added = bAdded;
            parm.Removed = bRemoved;
            parm.Changed = bChanged;
            reloadWorker = new BackgroundWorker();
            reloadWorker.DoWork += worker_ReloadWorkerDoWork;
            reloadWorker.RunWorkerAsync(parm);
        }
                 
        private BackgroundWorker reloadWorker;
        private void worker_ReloadWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            ReloadWorkerParameter parm = e.Argument as ReloadWorkerParameter;
            e.Result = null;

            // Nothing is raised when USB is disabled or the notification has no drive letter.
            // Otherwise both events fire even if the lookup returned null or threw.
            if (m_enableUsb && parm != null && parm.DriveLetter != null)
            {
                UsbDriveItem updated = null;
                try
                {
                    if (parm.Added)
                    {
                        updated = getDriveFromPath(parm.DriveLetter);
                        if (updated != null)
                        {
                            lock (m_DrivesListLock)
                            {
                                m_UsbDrives.Add(updated);
                            }
                        }
                    }
                    else if (parm.Removed)
                    {
                        lock (m_DrivesListLock)
                        {
                            foreach (UsbDriveItem item in m_UsbDrives)
                            {
                                if (item.DriveLetter.Equals(parm.DriveLetter))
                                {
                                    // Removing inside the foreach only works because the loop
                                    // breaks right away. Continuing the enumeration after Remove
                                    // would throw InvalidOperationException.
                                    m_UsbDrives.Remove(item);
                                    break;
                                }
                            }
                        }
                    }
                }

                catch (Exception ex)
                {
                    log.Exception(ex);
                }

                // This runs on a thread-pool thread, not the UI thread. Handlers that touch
                // Windows Forms controls must marshal back themselves.
                if (UsbStateChangedEvent != null)
                    UsbStateChangedEvent(parm.Added, parm.Removed, parm.Changed, parm.DriveLetter, updated);

                //Grab first driveletter
                if (UsbStateChangedEventFirstDrive != null)
                {
                    String sFirstLetter = "";
                    lock (m_DrivesListLock)
                    {
                        foreach (UsbDriveItem item in m_UsbDrives)
                        {
                            if (item.State == UsbDriveItem.PasswordState.pw_HasPassword)
                            {
                                sFirstLetter = item.DriveLetter;
                                break;
                            }
                        }
                    }
                    UsbStateChangedEventFirstDrive(sFirstLetter);
                }
            }

            reloadWorker = null;
        }

        private UsbDriveItem getDriveFromPath(String sName)
        {
            UsbDriveItem updated = null;

            int nCounter = 0;

            //try for 5 seconds to get drive
            while ((updated == null) && (nCounter < 5))
            {
                nCounter++;
                System.Threading.Thread.Sleep(1000);
                try
                {
                    foreach (ManagementObject drive in new ManagementObjectSearcher("select DeviceID, Model from Win32_DiskDrive where InterfaceType='USB'").Get())
                    {
                        ManagementObject partition = new ManagementObjectSearcher(
                            String.Format("associators of {{Win32_DiskDrive.DeviceID='{0}'}} where AssocClass = Win32_DiskDriveToDiskPartition", drive["DeviceID"])).First();

                        if (partition != null)
                        {
                            ManagementObject logical = new ManagementObjectSearcher(
                                String.Format("associators of {{Win32_DiskPartition.DeviceID='{0}'}} where AssocClass = Win32_LogicalDiskToPartition", partition["DeviceID"])).First();

                            if (logical != null)
                            {
                                // Only the logical disk whose name equals sName exactly
                                // (case-sensitive, e.g. "E:") is turned into an item.
                                if (logical["Name"].ToString().Equals(sName))
                                {
                                    ManagementObject prop = new ManagementObjectSearcher(
                                        String.Format("select FreeSpace, Size, VolumeName from Win32_LogicalDisk where Name='{0}'", logical["Name"])).First();
                                    // Items kept in the list start as pw_Unknown and get this
                                    // manager as the last argument. The copies handed out by the
                                    // getters get null.
                                    updated = new UsbDriveItem(
                                                logical["Name"].ToString(),
                                                drive["Model"].ToString(),
                                                prop["VolumeName"].ToString(),
                                                (UInt64)prop["FreeSpace"],
                                                (UInt64)prop["Size"],
                                                UsbDriveItem.PasswordState.pw_Unknown,
                                                this);
                                    // This break only leaves the foreach. The while loop then ends
                                    // because updated is no longer null.
                                    break;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failed attempt is logged and counts as one of the five tries. It does not
                    // end the search.
                    log.Exception(ex);
                }
            }
            return updated;
        }

        private void FindUsbDrivesThread
            (Object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = (BackgroundWorker)sender;
            
            if (m_enableUsb)
            {
                try
                {
                    lock (m_DrivesListLock)
                    {
                        // The list is cleared and then filled one drive at a time, each under its
                        // own lock. A reader during the scan can therefore see a partial list.
                        m_UsbDrives.Clear();
                    }

                    foreach (ManagementObject drive in new ManagementObjectSearcher("select DeviceID, Model from Win32_DiskDrive where InterfaceType='USB'").Get())
                    {
                        ManagementObject partition = new ManagementObjectSearcher(
                            String.Format("associators of {{Win32_DiskDrive.DeviceID='{0}'}} where AssocClass = Win32_DiskDriveToDiskPartition", drive["DeviceID"])).First();

                        if (partition != null)
                        {
                            ManagementObject logical = new ManagementObjectSearcher(
                                String.Format("associators of {{Win32_DiskPartition.DeviceID='{0}'}} where AssocClass = Win32_LogicalDiskToPartition", partition["DeviceID"])).First();

                            if (logical != null)
                            {
                                ManagementObject prop = new ManagementObjectSearcher(
                                    String.Format("select FreeSpace, Size, VolumeName from Win32_LogicalDisk where Name='{0}'", logical["Name"])).First();
                                UsbDriveItem item = new UsbDriveItem(
                                            logical["Name"].ToString(),
                                            drive["Model"].ToString(),
                                            prop["VolumeName"].ToString(),
                                            (UInt64)prop["FreeSpace"],
                                            (UInt64)prop["Size"],
                                            UsbDriveItem.PasswordState.pw_Unknown,
                                            this);

                                lock (m_DrivesListLock)
                                {
                                    m_UsbDrives.Add(item);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception ends the whole scan. Drives added before it stay in the list.
                    log.Exception(ex);
                }
            }
        }

        void FindUsbDrives_RunWorkerCompleted(
                    object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // If the window cannot be created, the error is only logged and drive arrivals and
                // removals are no longer followed.
                driverWindow = new DriverWindow();
                driverWindow.UsbStateChangedEvent += UsbDriveChanged;           
            }
            catch (System.Exception ex)
            {
                log.Exception(ex);
            }
        }

        //SmartIdMan.PinAuthHandling.IUsbDriveEventListener implementation

        /// <summary>Triggered any time a property that could impact the allowed login-methods
        /// for a specific drive has been changed.</summary>
        /// <param name="sDriveLetter">Drive-letter of the usb-drive with the changed property.</param>
        /// <remarks>This method (or rather delegate) is called from the SmartIdMan "library".
        /// It allows PP to know if the users are allowed to use PIN to login to PP, because of a new or
        /// revoked cert. on a smart-card or changed property on a usb-drive.</remarks>
        public void onStateChanged(String sDriveLetter)
        {
            // Here the first drive with a password wins because of the break. An empty string is
            // still sent when none has one.
            if (UsbStateChangedEventFirstDrive != null)
            {
                String sFirstLetter = "";
                lock (m_DrivesListLock)
                {
                    foreach (UsbDriveItem item in m_UsbDrives)
                    {
                        if (item.State == UsbDriveItem.PasswordState.pw_HasPassword)
                        {
                            sFirstLetter = item.DriveLetter;
                            break;
                        }
                    }
                }
                UsbStateChangedEventFirstDrive(sFirstLetter);
            }
            if (UsbStateChangedEvent != null)
                UsbStateChangedEvent(false, false, true, sDriveLetter, null);

        }
    }
}

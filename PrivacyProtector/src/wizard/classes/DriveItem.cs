using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Threading;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using PrivacyProtector.Interop;
using PrivacyProtector;
using PrivacyProtector.classes.utils;
using Adav2.Interop;
using Adav2.Interop.Types;

namespace PrivacyProtector.wizard.classes {
    /// <summary>
    /// extends the ADAV drive class by some GUI-specific attributes and actions
    /// </summary>
    public class DriveItem : BaseBindingItem, IDisposable {
        /// <summary>
        /// class wide logger
        /// </summary>
        private readonly static ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// called this function when the drive needs to get updated from plugin
        /// </summary>
        /// <param name="driveToCheck"></param>
        /// <returns>true when this drive is ok and can be used</returns>
        public delegate bool DriveOkHandler(object driveToCheck);

        /// <summary>
        /// called this function when the drive needs to get updated from plugin
        /// </summary>
        public event DriveOkHandler OnDriveOkCheck;

        /// <summary>
        /// reload worker for updating ADAV stuff to final GUI display
        /// </summary>
        BackgroundWorker reloadWorker;
        /// <summary>
        /// remember whether the drive is loading currently
        /// </summary>
        bool m_bIsLoading;
        /// <summary>
        /// remember the capacity bytes, -1 = no disc
        /// </summary>
        long m_nCapacityBytes = -1;
        /// <summary>
        /// remember disc type
        /// </summary>
        MediumType m_DiscType = MediumType.ADAV_MEDIUM_UNKNOWN;
        /// <summary>
        /// called when drive is ok
        /// </summary>
        DriveOkHandler m_onDriveOkCheckCallback;
        /// <summary>
        /// remember whether this item is disposed
        /// </summary>
        private bool m_bIsDisposed;

        /// <summary>
        /// this is triggered when the drive begins to load
        /// </summary>
        public event EventHandler OnLoadingStart;

        /// <summary>
        /// this is triggered when the drive has finished loading
        /// </summary>
        public event EventHandler OnLoadingDone;

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="drive"></param>
        /// <param name="onDriveOkCheckCallback">user provided function that is called when drive status is checked</param>
        /// <param name="bMakeFullReload">decide wether drive becomes fully reloaded after construction</param>
        public DriveItem(Drive drive, DriveOkHandler onDriveOkCheckCallback, bool bMakeFullReload = false) {
            // The item works on its own copy of the drive. DisposeInstance disposes this copy,
            // never the caller's instance.
            m_drive = (Drive)drive.Clone();
            m_driveSpeeds = new ObservableCollection<PrivacyProtector.wizard.classes.DriveSpeed>();

            // check for successfull creation
            if (m_drive == null) {
                return;
            } // end if

            // fill property fields with live data
            Path = m_drive.Path;
            Name = m_drive.Name;

            // callback when drive is ok
            if (onDriveOkCheckCallback != null) {
                this.m_onDriveOkCheckCallback = onDriveOkCheckCallback;
                // The handler is also kept in a field so that DisposeInstance can unsubscribe
                // exactly this delegate.
                this.OnDriveOkCheck += this.m_onDriveOkCheckCallback;
            } // end if

            // load data from plugin and update GUI
            TriggerReload(bMakeFullReload);
        } // end constructor

        /// <summary>
        /// called when this item is to be disposed
        /// </summary>
        ~DriveItem() {
            Dispose();
        } // end destructor

        /// <summary>
        /// <see cref="Object.ToString"/>
        /// </summary>
        /// <returns></returns>
        public override string ToString() {
            // Path and Name are joined with no separator, e.g. "D:\" and "DVD-RW" give
            // "D:\DVD-RW".
            return this.m_sPath + this.m_sName;
        } // end method ToString

        #region drive data

        /// <summary>
        /// remember drive path
        /// </summary>
        private string m_sPath;
        /// <summary>
        /// drive path
        /// </summary>
        public string Path {
            get {
                return m_sPath;
            }
            set {
                m_sPath = value;
                notifyPropertyChanged("Path");
                // DriveLetter is derived from Path, so bindings on it are refreshed too.
                notifyPropertyChanged("DriveLetter");
            }
        } // end prop Path

        /// <summary>
        /// remember drive name
        /// </summary>
        private string m_sName;
        /// <summary>
        /// drive name
        /// </summary>
        public string Name {
            get {
                return m_sName;
            }
            set {
                m_sName = value;
                notifyPropertyChanged("Name");
            }
        } // end prop Name

        /// <summary>
        /// get the path's first character = drive letter
        /// </summary>
        public string DriveLetter {
            get {
                if (m_sPath == null)
                    return null;
                // Only the first character is returned, e.g. "D" for "D:\".
                return m_sPath.Substring(0, 1);
            }
        } // end prop DriveLetter

        /// <summary>
        /// remember whether drive has disc
        /// </summary>
        private bool m_bHasDisc;
        /// <summary>
        /// whether drive has disc
        /// </summary>
        public bool HasDisc {
            get {
                return m_bHasDisc;
            }
            set {
                m_bHasDisc = value;
                notifyPropertyChanged("HasDisc");
                // Disc and DriveIcon both depend on the disc state and are refreshed with it.
                notifyPropertyChanged("Disc");
                notifyPropertyChanged("DriveIcon");
            }
        } // end prop HasDisc

        /// <summary>
        /// set capacity bytes and update GUI
        /// </summary>
        private long CapacityBytesValue {
            set {
                m_nCapacityBytes = value;
                notifyPropertyChanged("CapacityBytesTitleString");
                notifyPropertyChanged("CapacityBytesValueString");
            }
        } // end prop CapacityBytes

        /// <summary>
        /// current disc capacity title string
        /// </summary>
        public string CapacityBytesTitleString {
            get {
                // A negative capacity stands for "no disc", including the whole time a reload
                // runs.
                if (m_nCapacityBytes < 0) {
                    // no disc
                    return Ash_Lang2.Interop.Lang._("PrivacyProtector.DriveItem.CapacityState", "State:");
                } else {
                    // disc
                    return Ash_Lang2.Interop.Lang._("PrivacyProtector.Converter.Capacity", "Capacity:");
                } // end if
            }
        } // end prop CapacityBytes

        /// <summary>
        /// current disc capacity value string
        /// </summary>
        public string CapacityBytesValueString {
            get {
                if (m_nCapacityBytes < 0) {
                    // While loading, the capacity is always -1, so this branch shows the loading
                    // text instead of "No disc.".
                    if (IsLoading) {
                        return Ash_Lang2.Interop.Lang._(
                            "PrivacyProtector.DriveItem.CapacityIsLoading",
                            "Loading...");
                    }
                    return Ash_Lang2.Interop.Lang._(
                        "PrivacyProtector.DriveItem.CapacityNoDisc",
                        "No disc.");
                } else {
                    string sToken;

                    // Only the formatted size is returned here; the matching label comes from
                    // CapacityBytesTitleString.
                    sToken = "%SIZE%";
                    sToken = sToken.Replace("%SIZE%",
                                    common.signedBytesDiscTypeToString(m_nCapacityBytes, m_DiscType));
                    return sToken;
                } // end if
            }
        } // end prop CapacityBytes

        /// <summary>
        /// current disc capacity string
        /// </summary>
        public string CapacityBytesString {
            get {
                if (m_nCapacityBytes < 0) {
                    // no disc
                    if (IsLoading) {
                        return Ash_Lang2.Interop.Lang._(
                            "PrivacyProtector.DriveItem.CapacityIsLoading",
                            "Loading...");
                    }
                    return Ash_Lang2.Interop.Lang._(
                        "PrivacyProtector.DriveItem.CapacityNoDisc",
                        "No disc.");
                } else { // disc
                    string sToken = Ash_Lang2.Interop.Lang._(
                        "PrivacyProtector.Converter.Capacity.String",
                        "Capacity: %SIZE%");
                    sToken = sToken.Replace("%SIZE%",
                                    common.signedBytesDiscTypeToString(m_nCapacityBytes, m_DiscType));
                    return sToken;
                } // end if
            }
        } // end prop CapacityBytes

        /// <summary>
        /// get whether the drivespeedscombobox is selectable
        /// </summary>
        public bool AreDriveSpeedsSelectable {
            get {
                // This is false while loading and when no speeds are listed. After a reload that
                // returns a result, "Auto" is always listed, so even a disc without write speeds
                // stays selectable.
                return !IsLoading && this.m_driveSpeeds != null && this.m_driveSpeeds.Count > 0;
            }
        } // end prop AreSpeedsSelectable

        /// <summary>
        /// remember the drivespeeds
        /// </summary>
        private ObservableCollection<DriveSpeed> m_driveSpeeds;
        /// <summary>
        /// get the drivespeeds
        /// </summary>
        public ObservableCollection<DriveSpeed> DriveSpeeds {
            get {
                return m_driveSpeeds;
            }
        } // end prop DriveSpeeds

        /// <summary>
        /// get reference to this drive item
        /// </summary>
        public WeakReference DriveReference {
            get {
                // A new weak reference is made on each read, so holders of it do not keep this
                // item alive.
                return new WeakReference(this);
            }
        } // end method

        /// <summary>
        /// remember the index of current selected drivespeed index
        /// </summary>
        private int m_nSelectedDriveSpeedIndex = -1;
        /// <summary>
        /// current selected drivespeed index
        /// </summary>
        public int SelectedDriveSpeedIndex {
            get {
                return m_nSelectedDriveSpeedIndex;
            }
            set {
                m_nSelectedDriveSpeedIndex = value;
                // An index outside the list, including -1, clears the selected speed instead of
                // throwing.
                if (m_nSelectedDriveSpeedIndex >= 0 &&
                    m_nSelectedDriveSpeedIndex < m_driveSpeeds.Count )
                    this.m_selectedDriveSpeed =
                        m_driveSpeeds.ElementAt(m_nSelectedDriveSpeedIndex);
                else this.m_selectedDriveSpeed = null;
                notifyPropertyChanged("SelectedDriveSpeedIndex");
                notifyPropertyChanged("SelectedDriveSpeed");
            }
        } // end prop SelectedDriveSpeedIndex
        /// <summary>
        /// remember selected drive speed
        /// </summary>
        private DriveSpeed m_selectedDriveSpeed;
        /// <summary>
        /// drive speed that is selected by user at respective drive
        /// </summary>
        public DriveSpeed SelectedDriveSpeed {
            get {
                return m_selectedDriveSpeed;
            }
        } // end prop SelectedDriveSpeed

        /// <summary>
        /// remember drive isLoading
        /// </summary>
        public bool IsLoading {
            get {
                return m_bIsLoading;
            }
            set {

                if (value != m_bIsLoading) {
                    // The field is set before the reset below, so the capacity strings refreshed
                    // there already read "Loading...".
                    m_bIsLoading = value;

                    // trigger an event if needed
                    if (m_bIsLoading) {
                        // Entering the loading state drops all disc data from the last reload.
                        // OnLoadingStart is raised after this reset, so handlers see the cleared
                        // state.
                        HasDisc = false;
                        CapacityBytesValue = -1;
                        this.m_DiscType = MediumType.ADAV_MEDIUM_UNKNOWN;
                        this.m_selectedDriveSpeed = null;
                        if (OnLoadingStart != null)
                            OnLoadingStart(this, new EventArgs());

                    } // end if

                    // OnLoadingDone is raised before the property notifications below.
                    if (!m_bIsLoading)
                        if (OnLoadingDone != null)
                            OnLoadingDone(this, new EventArgs());

                    // update gui
                    notifyPropertyChanged("IsLoading");
                    notifyPropertyChanged("AreDriveSpeedsSelectable");
                    notifyPropertyChanged("DriveIcon");
                    notifyPropertyChanged("CapacityBytesTitleString");
                    notifyPropertyChanged("CapacityBytesValueString");
                } // end if
            }
        } // end prop IsLoading

        /// <summary>
        /// remember the drive 
        /// </summary>
        private Drive m_drive;
        /// <summary>
        /// get the drive
        /// </summary>
        public Drive BaseDrive {
            get {
                return m_drive;
            }
        } // end prop BaseDrive

        /// <summary>
        /// get the disc
        /// </summary>
        public Disc Disc {
            get {
                if (IsInDesignMode || m_drive == null || !m_drive.HasDisc)
                    return null;
                else return m_drive.Disc;
            }
        } // end prop Disc

        /// <summary>
        /// remember whether the drive is selected
        /// </summary>
        private bool m_bIsSelected;
        /// <summary>
        /// get whether the drive is selected
        /// </summary>
        public bool IsSelected {
            get {
                return m_bIsSelected;
            }
            set {
                if (value != m_bIsSelected) {
                    m_bIsSelected = value;
                    notifyPropertyChanged("IsSelected");
                    notifyPropertyChanged("DriveIcon");
                }
            }
        } // end prop IsSelected

        /// <summary>
        /// remember whether the drive has a required disc
        /// </summary>
        private bool m_bIsDiscOk;
        /// <summary>
        /// get whether the drive has a required disc
        /// </summary>
        public bool IsDiscOk {
            get {
                return m_bIsDiscOk;
            }
            protected set {
                // Equal values are ignored so the icon is not rebuilt needlessly.
                if (m_bIsDiscOk == value) return;
                m_bIsDiscOk = value;
                notifyPropertyChanged("IsDiscOk");
                notifyPropertyChanged("DriveIcon");
            }
        } // end prop IsDiscOk

        /// <summary>
        /// get a drive icon depending on drive and disc status
        /// </summary>
        public System.Windows.Media.ImageSource DriveIcon {
            get {
                string sResName = null;

                // determine selection
                if (IsLoading) {
                    sResName = "DriveSelectionPage.Drive.Loading";
                } else if (!HasDisc) {
                    sResName = "DriveSelectionPage.Drive.NoDisc";
                } else if (IsDiscOk) {
                    sResName = "DriveSelectionPage.Drive.Ok";
                } else {
                    sResName = "DriveSelectionPage.Drive.NotOk";
                } // end if

                // load image from application resources
                if (sResName != null && sResName.Length > 0) {
                    // The key is looked up in the application resources. A missing key yields null
                    // and no icon.
                    return (System.Windows.Media.ImageSource)System.Windows.Application.Current.Resources[sResName];
                } else {
                    return null;
                } // end if
            }
        } // end prop DriveIcon

        /// <summary>
        /// remember whether drive is locked
        /// </summary>
        private bool m_bIsLocked = false;
        /// <summary>
        /// get whether drive is locked
        /// </summary>
        public bool IsLocked {
            get {
                return m_bIsLocked;
            }
            protected set {
                // After DisposeInstance the drive is null and the lock state can no longer change.
                if (m_drive == null)
                    return; // happens when drive dissapeared
                try {
                    if (m_bIsLocked == value) return;
                    // The flag changes only after Lock or Unlock returns. If either throws, the
                    // exception is swallowed and the flag keeps its old value.
                    if (value) {
                        m_drive.Lock();
                        m_bIsLocked = true;
                    } else {
                        m_drive.Unlock();
                        m_bIsLocked = false;
                    } // end if
                } catch (Exception) {
                } // end catch
            }
        } // end prop IsLocked

        /// <summary>
        /// lock the drive
        /// </summary>
        /// <returns>true on success</returns>
        public bool Lock() {
            this.IsLocked = true;
            // The returned value is the resulting state read back, so false means the lock was not
            // taken.
            return IsLocked;
        } // end method

        /// <summary>
        /// unlock the drive
        /// </summary>
        /// <returns>true on success</returns>
        public bool UnLock() {
            // The result is true only if the flag ends up cleared.
            this.IsLocked = false;
            return !IsLocked;
        } // end method

        /// <summary>
        /// open drive tray
        /// </summary>
        /// <returns></returns>
        public bool OpenTray() {
            Drive drive = this.m_drive;
            // check for successfull creation
            if (drive == null) {
                // A missing drive returns true without any action.
                return true; // not fulfilled
            } // end if

            // The loading state is set before the tray opens, so the disc data is cleared and the
            // icon shows loading during the eject.
            IsLoading = true;

            // issue command
            bool bSuccess = false;
            try {
                // Any lock this item holds is released before the open command is sent.
                this.UnLock();
                drive.Open();
                bSuccess = true;
            } catch (ADAVException e) {
                log.Exception(e);
                bSuccess = false;
            } catch (Exception e) {
                log.Exception(e);
                bSuccess = false;
            } finally {
                // release reference
                drive = null;
            } // end catch

            // if command executed successfully
            // then trigger a reload
            if (bSuccess) {
                // IsLoading is already true, so the reload raises no second OnLoadingStart.
                TriggerReload(false);
            } else {
                // On failure the loading state ends here, which raises OnLoadingDone without a
                // reload.
                IsLoading = false;
            } // end if

            return bSuccess;
        } // end method OpenTray

        #endregion

        #region drive worker

        /// <summary>
        /// this function triggers the reload of the drive, asynchronously in background thread
        /// </summary>
        /// <param name="bReloadDrive">decide wether to reload usb drive before examienign GUI data</param>
        public void TriggerReload(
            bool bReloadDrive = true) {

            // check for successfull creation
            if (m_drive == null) {
                return;
            } // end if

            ReloadWorkerParameter workerParams =
                new ReloadWorkerParameter();

            workerParams.DoReloadDrive = bReloadDrive;
            // The worker uses the same drive instance on a pool thread while the UI thread can
            // still read it.
            workerParams.Drive = m_drive;

            // spawn worker thread
            reloadWorker = new BackgroundWorker();
            reloadWorker.DoWork += new DoWorkEventHandler(
                worker_ReloadWorkerDoWork);
            reloadWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(
                worker_ReloadWorkerCompleted);
            // change drive's loading state
            IsLoading = true;
            reloadWorker.RunWorkerAsync(workerParams);
        } // end method

        /// <summary>
        /// provide arguments for reload worker function
        /// </summary>
        protected class ReloadWorkerParameter {
            /// <summary>
            /// Input handed to the worker so it does not read the item's fields.
            /// </summary>
            public Drive Drive { get; set; }
            public bool DoReloadDrive { get; set; }
        } // end subclass

        /// <summary>
        /// result class of reload worker function
        /// </summary>
        protected class ReloadWorkerResult {
            /// <summary>
            /// constructor
            /// </summary>
            /// <param name="sDrivePath"></param>
            public ReloadWorkerResult(string sDrivePath) {
                // DriveSpeeds starts empty, never null. An empty list still leads to an "Auto"
                // entry.
                this.DrivePath = sDrivePath;
                this.DriveSpeeds = new List<double>();
            } // end constructor

            /// <summary>
            /// drive path
            /// </summary>
            public string DrivePath { get; set; }

            /// <summary>
            /// write speeds
            /// </summary>
            public List<double> DriveSpeeds { get; protected set; }
        } // end subclass

        /// <summary>
        /// function is called when a drive is been updated in GUI
        /// </summary>
        /// <param name="newDriveData">result of background worker</param>
        protected void UpdateControls(ReloadWorkerResult newDriveData) {

            // check for successfull creation
            if (m_drive == null) {
                return;
            } // end if

            // update name fields
            Path = m_drive.Path;
            // This runs from the completed handler, so bound properties and the observable list
            // are changed there, not on the worker thread.
            Name = m_drive.Name;

            // store drivespeed selected by user to later assign again; the loading state has
            // cleared SelectedDriveSpeed, so it is read at its index
            DriveSpeed selectedSpeed = (m_nSelectedDriveSpeedIndex >= 0 && m_nSelectedDriveSpeedIndex < m_driveSpeeds.Count) ?
                m_driveSpeeds[m_nSelectedDriveSpeedIndex] : null;
            int nNewSelectedIndex = -1;

            // update drive speeds
            m_driveSpeeds.Clear();
            if (newDriveData != null && newDriveData.DriveSpeeds != null) {
                for (int i = 0; i < newDriveData.DriveSpeeds.Count; i++) {
                    double fVal = newDriveData.DriveSpeeds[i];
                    // Every speed is stored in KB/s, matching the unit requested in the worker.
                    m_driveSpeeds.Add(new DriveSpeed(fVal,
                        Adav2.Interop.Types.DriveSpeedUnits.ADAV_DRIVE_SPEED_KBS));
                    // remember the new index
                    if (selectedSpeed != null &&
                        selectedSpeed.Speed == fVal &&
                        selectedSpeed.DriveSpeedUnits ==
                            Adav2.Interop.Types.DriveSpeedUnits.ADAV_DRIVE_SPEED_KBS) {

                        nNewSelectedIndex = m_driveSpeeds.Count() - 1;
                    }
                } // end for

                // append options like auto
                m_driveSpeeds.Add(new DriveSpeed(0, Ash_Lang2.Interop.Lang._("PrivacyProtector.drivespeed.auto", "Auto")));

                // select auto if there is no selection
                if (nNewSelectedIndex < 0) {
                    nNewSelectedIndex = m_driveSpeeds.Count() - 1;
                }
            } // end if
            // A null result leaves the list empty and the index -1, so no speed is selected.
            notifyPropertyChanged("AreDriveSpeedsSelectable");

            // assign last selected
            selectedSpeed = null;

            // set drive speed before disc type to update disc icon ok status
            SelectedDriveSpeedIndex = nNewSelectedIndex;

            // update disc type information
            if (m_drive.HasDisc) {
                Disc disc = m_drive.Disc;

                HasDisc = true;
                // Setting the capacity refreshes the title and value strings. A negative value
                // would still display as "no disc".
                this.CapacityBytesValue = disc.CapacityBytes;
                this.m_DiscType = disc.MediumType;
            } else {
                HasDisc = false;
                CapacityBytesValue = -1; // no disc
                this.m_DiscType = MediumType.ADAV_MEDIUM_UNKNOWN;
            } // end if

            // update whether the drive has the required disc type
            if (this.OnDriveOkCheck != null) {
                // The handler receives this DriveItem, not the underlying drive. With no handler
                // subscribed, a disc is never considered ok.
                this.IsDiscOk = this.OnDriveOkCheck(this);
            } else {
                this.IsDiscOk = false;
            } // end if
        } // end method

        /// <summary>
        /// called when worker thread updated drive's internal values and has finished
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void worker_ReloadWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {

            if (m_bIsDisposed) return;
            // A newer reload is still running; it updates the controls and ends the loading state.
            if (reloadWorker != null && reloadWorker != sender) return;

            // update controls with values (a failed worker gives no result)
            ReloadWorkerResult result = (e.Error == null ? e.Result as ReloadWorkerResult : null);
            UpdateControls(result);

            // set new state of drive
            IsLoading = false;
        } // end method
        
        /// <summary>
        /// search for given speed and continue searching behind start index
        /// </summary>
        /// <param name="input">collection of speeds to search in</param>
        /// <param name="fValue">speed to search (KB/s)</param>
        /// <param name="nStartIndex">start index (-1 for start)</param>
        /// <returns></returns>
        private int GetSpeedIndex(ReadOnlyCollection<double> input, double fValue, int nStartIndex) {
            // A start index of -1 reads element 0 through Math.Max. Values within 0.00001 count as
            // equal.
            for (int i = nStartIndex; i < input.Count; i++)
                if (Math.Abs(input[Math.Max(i, 0)] - fValue) < 0.00001)
                    return i;
            return -1;
        } // end method GetSpeedIndex

        /// <summary>
        /// determine and provide unique good speeds that shall be selectable by user
        /// </summary>
        /// <param name="input">collection of speed string values</param>
        /// <returns></returns>
        private List<double> CleanUpSpeedValues(
            ReadOnlyCollection<double> input) {

            List<double> output = new List<double>();

            // Searches for 1x, 2x, 4x, 8x, 16x and 32x DVD speed in KB/s, the units of the input.
            // Each search starts after the last hit, or at index 0 after a miss.
            double fNextSpeed = 1385; // KB/s (1x DVD)
            int nFoundIndex = -1;
            for (int i = 0; i < 6; i++) {
                // search speed in list (from start)
                nFoundIndex = GetSpeedIndex(input, fNextSpeed, nFoundIndex + 1);
                if (nFoundIndex >= 0)
                    output.Add(input[nFoundIndex]);
                fNextSpeed *= 2;
            } // end for

            // append last element if not already added
            if (nFoundIndex + 1 < input.Count)
                output.Add(input[input.Count - 1]);

            return output;
        } // end method CleanUpSpeedValues

        /// <summary>
        /// main work code for the backgroundworker
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">particularized arguments</param>
        private void worker_ReloadWorkerDoWork(
            object sender, DoWorkEventArgs e) {

            // Runs on a pool thread. It only builds a result and touches no bound property.
            ReloadWorkerParameter workerParams =
                (e.Argument as ReloadWorkerParameter);
            // A null result makes UpdateControls clear the speeds without adding "Auto".
            e.Result = null;

            try {
                // check for successfull arguments
                if (workerParams != null && workerParams.Drive != null) {
                    Drive workDrive = workerParams.Drive;
                    ReloadWorkerResult result =
                        new ReloadWorkerResult(workDrive.Path);

                    // reload drive by issuing system commands
                    if (workerParams.DoReloadDrive) {
                        // Reload is only issued when requested; otherwise the drive's current state is
                        // read.
                        workDrive.Reload();
                    } // end if

                    // check whether there is a disc
                    if (workDrive.HasDisc) {
                        // fetch write speeds to display which ones can be selected
                        ReadOnlyCollection<double> dDriveSpeeds = null;
                        // Only writable or erasable discs are asked for write speeds. Others get a
                        // result with an empty list.
                        if (workDrive.Disc.IsWritable || workDrive.Disc.IsErasable) {
                            dDriveSpeeds =
                                workDrive.Disc.GetWriteSpeeds(
                                    Adav2.Interop.Types.DriveSpeedUnits.ADAV_DRIVE_SPEED_KBS);
                        }
                        // break up got values: let the user decide from a few numbers
                        // not many strangely looking ones
                        if (dDriveSpeeds != null && dDriveSpeeds.Count > 0) {

                            // Up to 7 speeds are kept as they are. From 8 on, the list is reduced by
                            // CleanUpSpeedValues.
                            if (dDriveSpeeds.Count < 8) {
                                result.DriveSpeeds.AddRange(dDriveSpeeds);
                            } else {
                                result.DriveSpeeds.AddRange(
                                    CleanUpSpeedValues(dDriveSpeeds));
                            } // end if
                        } // end if

                        // finish good reload result
                        e.Result = result; // DriveSpeeds

                    } // end if
                } else {
                    if (workerParams == null) {
                        log.Warning("AdavDrive.worker_DoWork: workerParams==null");
                    } // end if
                    if (workerParams != null && workerParams.Drive == null) {
                        log.Warning("AdavDrive.worker_DoWork: workerParams.Drive = null");
                    } // end if
                } // end if
            } finally {
                // Clearing the field ends the wait loop in DisposeInstance, also when the work
                // threw. A newer reload may have replaced the field; that worker clears it.
                Interlocked.CompareExchange(ref reloadWorker, null, (BackgroundWorker)sender);
            } // end try
        } // end method
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Synchronized locks on this instance, so Dispose and the finalizer cannot run this body
        /// at the same time.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected void DisposeInstance() {
            // release stuff
            if (!this.m_bIsDisposed) {
                if (m_bIsLoading) {
                    // wait for an probably active worker thread to finish
                    if (this.reloadWorker != null) {
                        // Polls every 50 ms until the worker has cleared the field at the end of
                        // its work.
                        while (this.reloadWorker != null) {
                            Thread.Sleep(50);
                        } // end loop
                    } // end if
                    // The field is set directly, so no loading events or notifications are raised
                    // during disposal.
                    m_bIsLoading = false;
                } // end if

                // The lock is released while the drive still exists, because the drive is disposed
                // below.
                UnLock();
                if (this.m_onDriveOkCheckCallback != null) {
                    this.OnDriveOkCheck -= this.m_onDriveOkCheckCallback;
                } // end if
                this.m_onDriveOkCheckCallback = null;


                // free references
                if (m_drive != null)
                    m_drive.Dispose();
                // Clearing the drive turns later calls to TriggerReload, UpdateControls, IsLocked
                // and OpenTray into no-ops.
                this.m_drive = null;
                this.m_driveSpeeds = null;
                this.m_bIsDisposed = true;
            } // end if

        } // end method DisposeInstance

        /// <summary>
        /// called when this object is supposed to be disposed
        /// </summary>
        public void Dispose() {
            DisposeInstance();
            // After an explicit dispose the finalizer is not run again.
            GC.SuppressFinalize(this);
        } // end method Dispose

        #endregion
    } // end class DriveItem
} // end ns

/*
 * Shows a list of drives in a WPF ListView and keeps three views of the selection in step: the
 * ListView's SelectedItems, each DriveItem's IsSelected flag, and the shared wizard data's
 * SelectedDestinationDrive. UpdateDrives clears the list, initialises ADAV through
 * AdavDriveHelper, then rebuilds one DriveItem per drive and preselects the previous destination
 * or, failing that, drive 0. UpdateDrive finds an existing item by path when a drive change is
 * reported. Changes to the item collection and to item selection are passed on through the
 * CollectionChanged event.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows;
using System.Collections.Specialized;

using Ash_Lang2.Interop;

using Peru;

using PrivacyProtector.wizard.classes;

using Adav2.Interop;

using Common.Logging.Classes;
using Common.Logging.Interfaces;
using PrivacyProtector.classes;

namespace PrivacyProtector.wizard.controls
{
    /// <summary>
    ///     Kapselt die Darstellung der Laufwerksliste
    /// </summary>
    internal class DriveListView
    {
        /// <summary>
        /// Static, so every instance of this class shares one logger.
        /// </summary>
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();
        #region Member

        /// <summary>
        /// Bound as the ListView's ItemsSource. Items are added only by FillDrivesList and removed
        /// only by ClearList.
        /// </summary>
        private readonly ObservableCollection<DriveItem> m_listViewItems = new ObservableCollection<DriveItem>();

        private ListView m_ListView;
        /// <summary>
        /// Shared wizard state. Its SelectedDestinationDrive is written when an item is selected
        /// and read on refill to choose which drive to preselect.
        /// </summary>
        private EncryptionBurnDiscData m_data;

        #endregion
        
        /// <summary>
        ///     Initialisiert die Klasse
        /// </summary>
        /// <param name="listView">Lieferant der ListView</param>
        /// <param name="data">Encryption Data</param>
        public DriveListView(ListView listView, EncryptionBurnDiscData data)
        {
            m_data = data;
            m_ListView = listView;
            
            // Setting the DataContext to this object lets bindings inside the ListView reach its
            // public members, such as IsEmpty.
            m_ListView.DataContext = this;
            m_ListView.ItemsSource = m_listViewItems;

            m_listViewItems.CollectionChanged += listViewItems_CollectionChanged;
            // Passing true for handledEventsToo means these handlers still run when another
            // handler has already marked the Selected or Unselected event as handled.
            m_ListView.AddHandler(ListViewItem.SelectedEvent, new RoutedEventHandler(ListViewItemSelected), true);
            m_ListView.AddHandler(ListViewItem.UnselectedEvent, new RoutedEventHandler(ListViewItemUnSelected), true);

            // Runs last in the constructor. The body is empty, so the list stays empty until
            // UpdateDrives is called.
            InitInitial();
        }
        
        /// <summary>
        /// True before the first UpdateDrives, after ClearList, and when no drive could be read.
        /// </summary>
        public Boolean IsEmpty { get { return m_listViewItems.Count == 0; } }
        private void listViewItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Forwards the collection's own change, so the sender here is the collection and not
            // this object.
            if (CollectionChanged != null) CollectionChanged(sender, e);
        }

        protected void InitInitial()
        {
        }

        /// <summary>
        /// Mirrors an item's IsSelected into ListView.SelectedItems whenever the item raises
        /// PropertyChanged for that property. This handler is attached only to DriveItems created
        /// in FillDrivesList.
        /// </summary>
        private void previewItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("IsSelected"))
            {
                var item = sender as DriveItem;
                if (item.IsSelected)
                {
                    // When a click selects the item, ListViewItemSelected sets IsSelected while
                    // the item is already in SelectedItems. This check then skips the Add and
                    // raises no event. When code sets IsSelected, as the preselection does, the
                    // item is added and a Reset is raised.
                    if (!m_ListView.SelectedItems.Contains(item))
                    {
                        m_ListView.SelectedItems.Add(item);
                        if (CollectionChanged != null)
                        {
                            CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                        }
                    }
                }
                else
                {
                    // Deselection raises Reset in every case, whether or not the item was in
                    // SelectedItems.
                    m_ListView.SelectedItems.Remove(item);
                    if (CollectionChanged != null)
                    {
                        CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                    }
                }
            }
        }

        private void ListViewItemSelected(object sender, RoutedEventArgs e)
        {
            // Only events that come from a ListViewItem container holding a DriveItem are handled.
            var lvi = e.OriginalSource as ListViewItem;
            if (lvi != null)
            {
                var item = lvi.Content as DriveItem;
                if (item != null)
                {
                    // Runs before IsSelected is set, so the shared data already names this drive
                    // when previewItem_PropertyChanged fires. The most recently selected item
                    // wins.
                    m_data.SelectedDestinationDrive = item;
                    item.IsSelected = true;
                }
            }
        }

        private void ListViewItemUnSelected(object sender, RoutedEventArgs e)
        {
            var lvi = e.OriginalSource as ListViewItem;
            if (lvi != null)
            {
                var item = lvi.Content as DriveItem;
                if (item != null)
                {
                    // The shared SelectedDestinationDrive is left unchanged, so it still names the
                    // last drive that was selected.
                    item.IsSelected = false;
                }
            }
        }


        private void ClearList()
        {
            m_listViewItems.Clear();
        }

        /// <summary>
        ///     Lädt alle Drives aus ADAV neu in die Lite
        /// </summary>
        public void UpdateDrives()
        {
            // Clearing raises a Reset through CollectionChanged before ADAV is initialised and the
            // list is refilled.
            ClearList();
            InitAdav();
            FillDrivesList();
        }

        /// <summary>
        ///     Gibt ein @DriveItem zu einem Pfad
        /// </summary>
        /// <param name="sPath">Pfad des Drives</param>
        /// <returns>@DriveItem oder null wenn nichts gefunden wurde</returns>
        public DriveItem GetAdavDriveByPath(string sPath)
        {
            if (string.IsNullOrEmpty(sPath))
            {
                return null;
            }
            
            // Linear scan using ordinal, case-sensitive string equality. If several items share a
            // path, the first one is returned.
            foreach (DriveItem driveItem in m_listViewItems)
            {
                if (driveItem.Path == sPath)
                {
                    return driveItem;
                }
            }
            
            return null;
        }

        public void UpdateDrive(IntPtr ADAVDrive, ADAV.DriveChangeStatus nStatus)
        {
            // The native handle is wrapped only long enough to read its path, and the wrapper is
            // disposed on leaving the block.
            using (var adavdrive = new Drive(ADAVDrive))
            {
                var driveItem = GetAdavDriveByPath(adavdrive.Path);
                
                // Paths that are not in the list are ignored, so a newly plugged drive only shows
                // up after the next UpdateDrives.
                if (driveItem != null)
                {
                    if (nStatus == ADAV.DriveChangeStatus.Plugged)
                    {
                        driveItem.IsLoading = true;
                    }
                    else
                    {
                        driveItem.TriggerReload(true);
                    }
                }
            }
        }

        private void FillDrivesList()
        {
            try
            {
                
                // The count is read once, and the loop below uses this snapshot.
                var idriveCount = ADAV.DriveCount;
                string preSelectedAdavDrive = null;

                if (m_data.SelectedDestinationDrive != null)
                {
                    preSelectedAdavDrive = m_data.SelectedDestinationDrive.Path;
                }
                else if (idriveCount > 0) {
                    
                    try
                    {
                        using ( Drive firstDrive = (ADAV.GetDrive(0)) ) 
                        {
                            preSelectedAdavDrive = firstDrive.Path;
                        }

                    }
                    catch (ADAVException ex)
                    {
                        // If drive 0 cannot be read, the error is only logged and the list is
                        // still filled, without any preselection.
                        log.Info("OnEntered: Error while preselecting first adav drive");
                        log.Exception(ex);
                        log.Error(ADAV.LogText);
                    }
                }  
                log.Info("Updating drive list");

                for (int dsIdx = 0; dsIdx < idriveCount; dsIdx++) {
                    Drive driveInfo = null;
                    try
                    {
                        driveInfo = ADAV.GetDrive(dsIdx);
                        log.Info("Drive " + driveInfo.ToString());
                        var datadriveItem = new DriveItem(driveInfo, m_data.driveOkCheck, true);
                        datadriveItem.PropertyChanged += previewItem_PropertyChanged;
                        m_listViewItems.Add(datadriveItem);
                        driveInfo.Dispose();
                        // Nulling the reference stops the finally block from disposing the same
                        // Drive a second time.
                        driveInfo = null;

                        if (preSelectedAdavDrive != null && datadriveItem.Path == preSelectedAdavDrive )
                        {
                            datadriveItem.IsSelected = true;
                            
                            // The new item replaces the old DriveItem object that had the same
                            // path. For example, if the old destination's path matches drive 2,
                            // the new drive 2 item becomes the destination.
                            if ( m_data.SelectedDestinationDrive != datadriveItem )
                            {
                                m_data.SelectedDestinationDrive = datadriveItem;
                            }
                            System.Diagnostics.Debug.WriteLine("-> DriveSelectionPage: Drive reload (" + datadriveItem.Path + ") @ OnEntered");
                            datadriveItem.TriggerReload(true);
                        }
                    }
                    catch (ADAVException ex)
                    {
                        log.Info("OnEntered: Error while updating drive list entry");
                        log.Exception(ex);
                        log.Error(ADAV.LogText);
                    }
                    catch (Exception ex)
                    {
                        log.Info("OnEntered: Error while updating drive list entry");
                        log.Exception(ex);
                    }
                    finally
                    {
                        if (driveInfo != null)
                        {
                            driveInfo.Dispose();
                        }
                        driveInfo = null;
                    }
                }
                log.Info("Updating drive list -> end");

                // The prompt appears only when no drives were found and extended search is not
                // already stored as true. Answering No stores nothing, so the question is asked
                // again on the next refill.
                if (idriveCount == 0 && !MainWindow.Instance.LoadBool(Globals.REG_DRIVES_EXTENDEDSEARCH, false))
                {
                    string text = Lang._("PrivacyProtector.Pages.DriveSelectionPage.Message.NoDriveFound.Text", "No drives were found. Activate extended drive search?\nYou have to restart the application if you confirm this setting.");
                    string caption = Lang._("PrivacyProtector.Pages.DriveSelectionPage.Message.NoDriveFound.Caption", "No drives were found");
                    if (MainWindow.Instance.ShowMessage(text, caption, MessageBoxButton.YesNo, MessageBoxImage.Question, 0) == MessageBoxResult.Yes)
                    {
                        MainWindow.Instance.StoreBool(Globals.REG_DRIVES_EXTENDEDSEARCH, true);
                        log.Info("-> Enabled extended search");
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures outside the per-drive handling, such as reading
                // ADAV.DriveCount. The list keeps whatever was added before the failure.
                log.Exception( ex );
            }
        }

        #region AdavDriveList

        
        #region ADAV Initialization
        private void InitAdav()
        {
            // Called on every UpdateDrives, between clearing and refilling the list.
            AdavDriveHelper.InitAdav();
        }
        #endregion
        #endregion // AdavDriveList

        /// <summary>
        ///     Liste wurde verändert
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged;
    }
}

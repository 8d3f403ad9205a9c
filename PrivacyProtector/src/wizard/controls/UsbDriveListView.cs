/*
 * Keeps a WPF ListView filled with the UsbDriveItems that a UsbManager reports, and follows the
 * manager's change events. The constructor binds the view to an ObservableCollection and forwards
 * that collection's change events through CollectionChanged. It also listens to the view's routed
 * selection events to mark items selected and remember the last selected drive letter.
 * UpdateDrives rebuilds the list from GetDrives, while UsbDriveChanged adds, removes or rebuilds
 * in response to drive events, running those collection changes through the view's dispatcher.
 * m_DrivesListLock is taken around each change and copy of the collection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using PrivacyProtector.classes;
using PrivacyProtector.wizard.classes;

namespace PrivacyProtector.wizard.controls
{
    // Class which displays the available usb drives and handles changes
    class UsbDriveListView
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// This is the view's ItemsSource, so adding or removing items here updates the view.
        /// </summary>
        private ObservableCollection<UsbDriveItem> m_listViewItems = new ObservableCollection<UsbDriveItem>();
        private ListView m_ListView;
        private Object m_DrivesListLock = new Object();
        private UsbManager m_UsbManager;
        /// <summary>
        /// Stays empty until a row is selected. It is reset to empty on each refill and is kept
        /// when a row is unselected.
        /// </summary>
        private string m_sSelectedItemDriveLetter;

        public UsbDriveListView(ListView listView, UsbManager usbManager)
        {
            m_UsbManager = usbManager;
 
            m_sSelectedItemDriveLetter = "";
            
            m_ListView = listView;
            m_ListView.DataContext = this;
            m_ListView.ItemsSource = m_listViewItems;

            m_listViewItems.CollectionChanged += listViewItems_CollectionChanged;

            // handledEventsToo is true, so selection events arrive even when an element inside the
            // view has already marked them handled.
            m_ListView.AddHandler(ListView.SelectedEvent, new RoutedEventHandler(ListViewItemSelected), true);
            m_ListView.AddHandler(ListView.UnselectedEvent, new RoutedEventHandler(ListViewItemUnSelected), true);

            if (m_UsbManager != null)
            {
                m_UsbManager.UsbStateChangedEvent += UsbDriveChanged;
            }
        }

        /// <summary>
        /// Detaches from the manager's event when this object is finalized.
        /// </summary>
        ~UsbDriveListView()
        {
            if (m_UsbManager != null)
            {
                m_UsbManager.UsbStateChangedEvent -= UsbDriveChanged;
            }        
        }

        public ObservableCollection<UsbDriveItem> ListViewItems
        {
            get
            {
                return m_listViewItems;
            }
        }

        private void listViewItems_CollectionChanged(Object sender, NotifyCollectionChangedEventArgs e)
        {
            if (CollectionChanged != null)
            {
                CollectionChanged(sender, e);
            }
        }

        private void previewItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("Selected"))
            {
                UsbDriveItem item = sender as UsbDriveItem;
                if (item.IsSelected)
                {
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
            // OriginalSource is the ListViewItem container whose selection changed, and its
            // Content is the bound UsbDriveItem.
            ListViewItem source = e.OriginalSource as ListViewItem;
            if (source != null)
            {
                UsbDriveItem item = source.Content as UsbDriveItem;

                if (item != null)
                {
                    m_sSelectedItemDriveLetter = item.DriveLetter;
                    item.IsSelected = true;
                }
            }
        }

        private void ListViewItemUnSelected(object sender, RoutedEventArgs e)
        {
            ListViewItem source = e.OriginalSource as ListViewItem;
            if (source != null)
            {
                UsbDriveItem item = source.Content as UsbDriveItem;

                if (item != null)
                {
                    // Only IsSelected is cleared; the remembered drive letter keeps the last
                    // selection.
                    item.IsSelected = false;
                }
            }
        }

        private void ClearList()
        {
            lock (m_DrivesListLock)
            {
                m_listViewItems.Clear();
            }
        }

        public void UpdateDrives()
        {
            // Clearing runs on the calling thread, and refilling adds each drive through the
            // dispatcher.
            ClearList();
            FillDrivesList();
        }

        public string SelectedItemDriveLetter
        {
            get
            {
                return m_sSelectedItemDriveLetter;
            }
        }

        /// <summary>
        /// Holds the lock while Dispatcher.Invoke waits for each add on the UI thread; when this is
        /// already the UI thread, Invoke runs the add directly. An exception from GetDrives or an
        /// add is logged, and the list keeps the drives added so far. The selected drive letter is
        /// reset either way, because the refilled list has no selection.
        /// </summary>
        private void FillDrivesList()
        {
            lock (m_DrivesListLock)
            {
                try
                {
                    if (m_UsbManager != null)
                    {
                        List<UsbDriveItem> drives = m_UsbManager.GetDrives();
                        foreach (UsbDriveItem drive in drives)
                        {
                            m_ListView.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate()
                            {
                                m_listViewItems.Add(drive);
                            });
                        }
                    }
                }
                catch (Exception e)
                {
                    log.Exception(e);
                }
                m_sSelectedItemDriveLetter = "";
            }
        }

        /// <summary>
        /// Flags are checked in the order added, removed, changed. A removal returns early, so when
        /// bRemoved and bChanged are both set, no rebuild happens. An add with a null newItem is
        /// ignored. For example, bAdded and bRemoved for the same letter first add newItem, then
        /// remove the first item with that letter in list order.
        /// </summary>
        private void UsbDriveChanged(bool bAdded, bool bRemoved, bool bChanged, string sDriveLetter, UsbDriveItem newItem)
        {
            if (bAdded)
            {
                if (newItem != null)
                {
                    m_ListView.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate()
                    {
                        lock (m_DrivesListLock)
                        {
                            m_listViewItems.Add(newItem);
                        }
                    });
                }
            }

            if (bRemoved)
            {
                // This runs off the UI thread, so it looks through a copy taken under the lock.
                List<UsbDriveItem> items;
                lock (m_DrivesListLock)
                {
                    items = new List<UsbDriveItem>(m_listViewItems);
                }
                foreach (UsbDriveItem item in items)
                {
                    // Drive letters are compared with ordinal, case-sensitive equality, and only
                    // the first match is removed.
                    if (item.DriveLetter.Equals(sDriveLetter))
                    {
                        m_ListView.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate()
                        {
                            lock (m_DrivesListLock)
                            {
                                m_listViewItems.Remove(item);
                            }
                        });
                        break;
                    }
                }
                return;
            }

            if (bChanged)
            {
                // A change event rebuilds the whole list on the UI thread instead of updating a
                // single item.
                m_ListView.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate()
                {
                    UpdateDrives();
                });
            }
        }

        /// <summary>
        /// Raised for every change to the item collection, with the collection as the sender.
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged;
    }
}

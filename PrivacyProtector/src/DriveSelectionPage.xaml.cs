/*
 * Lets the user pick a disc drive as the burn destination, and keeps the wizard from moving
 * forward until that drive holds a usable disc with room for the data. The constructor binds the
 * shared burn data as DataContext and wraps the XAML list in a DriveListView, which the
 * drive-change handler and the tray command both use. OnEnter refreshes the file data and the
 * drive list, then registers DriveChangedCallbackFunc on the shared data. OnLeave clears it, so
 * drive notifications reach the list only while the page is shown.
 */
using System.Windows;
using System.Windows.Controls;
using PrivacyProtector.wizard.classes;
using Common.Wizard.Interfaces;
using Adav2.Interop;
using Peru;
using PrivacyProtector.wizard.controls;
using Ash_Lang2.Interop;
using PrivacyProtector.Interop.classes;
using Common;
using Common.Logging.Interfaces;
using Common.Logging.Classes;
using PrivacyProtector.wizard.classes.utils;

namespace PrivacyProtector
{
    public partial class DriveSelectionPage : UserControl, IWizardPage
    {
        /// <summary>
        /// One logger shared by every instance; it records the chosen drive letter and tray
        /// commands.
        /// </summary>
        static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();


        private DriveListView m_DriveListView;
        PrivacyProtector.wizard.classes.EncryptionBurnDiscData m_data;

        public DriveSelectionPage(PrivacyProtector.wizard.classes.EncryptionBurnDiscData data)
        {
            m_data = data;

            InitializeComponent();

            DataContext = data;

            // Created after InitializeComponent because DrivesListView is a XAML-generated field
            // that is null before that call.
            m_DriveListView = new DriveListView(DrivesListView, data);
        }

        public bool CanLeavePage(bool nextPage)
        {
            // Going back skips every disc check; only the defaults are stored, so the choices made
            // on this page persist.
            if (!nextPage)
            {
                // update default settings
                m_data.StoreDefaultValues();
                return true;
            }

            // check if is not selected drive
            DriveItem item = m_data.SelectedDestinationDrive;
            // Each failed check below shows a Hand-icon message and returns false, which keeps the
            // wizard on this page; checking stops at the first failure.
            if (item == null)
            {
                // setup error message
                string msg = Lang._("PrivacyProtector.DriveSelectionPage.NoSelectedDrive.Text", "No drive selected. Please select a drive.");
                string captionText = Lang._("PrivacyProtector.DestinationPage.Error.Caption", "Error");

                // show error message
                MainWindow.Instance.ShowMessage(msg, captionText,
                            System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand, 0);

                return false;
            }
           

            // check if drive is loading
            if (item.IsLoading)
            {
                // setup error message
                string msg = Lang._("PrivacyProtector.DriveSelectionPage.DriveIsLoading.Text", "The selected drive is currently loading. Please wait until this process is completed.");
                string captionText = Lang._("PrivacyProtector.DestinationPage.Error.Caption", "Error");

                // show error message
                MainWindow.Instance.ShowMessage(msg, captionText,
                            System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand, 0);

                return false;
            }

            // check if there is a disc available in selected drive
            if (!item.HasDisc)
            {
                // setup error message
                string msg = Lang._("PrivacyProtector.DriveSelectionPage.DriveIsEmpty.Text", "The selected drive is empty. Please insert a disc.");
                string captionText = Lang._("PrivacyProtector.DestinationPage.Error.Caption", "Error");

                // show error message
                MainWindow.Instance.ShowMessage(msg, captionText,
                            System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand, 0);

                return false;
            }


            log.Info("Driveselectionpage - selected drive: " + item.DriveLetter);

            // check some disc faetures
            Disc disc = item.Disc;

            // check if disc is still erasable or is new and erasable
            if (!disc.IsWritable && !disc.IsErasable
                || (disc.IsWritable && !disc.IsEmpty && !disc.IsErasable))
            {
                // setup error message
                string msg = Lang._("PrivacyProtector.DriveSelectionPage.DiscNotWritable.Text", "The disc is not writable. Please insert a writable disc.");
                string captionText = Lang._("PrivacyProtector.DestinationPage.Error.Caption", "Error");

                // show error message
                MainWindow.Instance.ShowMessage(msg, captionText,
                            System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand, 0);

                return false;
            }


            // check if erasable disc is not empty
            if (disc.IsErasable && !disc.IsEmpty)
            {
                // The medium name fills the %MEDIUMTYPE% token in both text and caption; Replace
                // runs after translation, so localized strings must keep the token.
                string sMediaType = Utils.MediumTypeToString(disc.MediumType);

                string msg = Lang._("PrivacyProtector.DriveSelectionPage.Message.EraseMedium.Text", "Would you like to erase the %MEDIUMTYPE%?");
                msg = msg.Replace("%MEDIUMTYPE%", sMediaType);

                string captionText = Lang._("PrivacyProtector.DriveSelectionPage.Message.EraseMedium.Caption", "There is data available on the %MEDIUMTYPE%");
                captionText = captionText.Replace("%MEDIUMTYPE%", sMediaType);

                // query if user want to erase the mediy
                if (MainWindow.Instance.ShowMessage(msg,
                                 captionText,
                                 System.Windows.MessageBoxButton.YesNo,
                                 System.Windows.MessageBoxImage.Question, 0)
                    == System.Windows.MessageBoxResult.No)
                {
                    return false;
                }
            }

            // check if there is a enough space on the disc for the content ?
            if (disc.CapacityBytes <= m_data.BurnDataSize)
            {                
                string sMediaType = Utils.MediumTypeToString(disc.MediumType);

                string msg = Lang._("PrivacyProtector.DriveSelectionPage.Message.NotEnoughSpace.Text", "There is not enough space on the %MEDIUMTYPE%.\nPlease remove some files or use a medium with more space.");
                msg = msg.Replace("%MEDIUMTYPE%", sMediaType);

                string captionText = Lang._("PrivacyProtector.DriveSelectionPage.Message.NotEnoughSpace.Caption", "Not enough space");

                // show message
                MainWindow.Instance.ShowMessage(msg, captionText,
                                 System.Windows.MessageBoxButton.OK,
                                 System.Windows.MessageBoxImage.Hand, 0);

                return false;
            }

            // update default settings
            m_data.StoreDefaultValues();


            return true;
        }

        public string HelpTopic
        {
            get { return PrivacyProtector.classes.Globals.HelpIDDriveSelectionPage; }
        }


        public IWizardPage Next
        {
            get;
            set;
        }

        public void DriveChangedCallbackFunc(System.IntPtr adavDrive, ADAV.DriveChangeStatus nStatus)
        {
            // Forwards the native drive pointer and change status so the list view can update that
            // one entry.
            m_DriveListView.UpdateDrive(adavDrive, nStatus);
        }

        public  void UpdateDrives()
        {
            m_DriveListView.UpdateDrives();
            
        }



        public void OnEnter(bool nextPage)
        {
            stepControl.setStep(m_data.SelectDiscDrivePageNumber, m_data.TotalPageNumbers);
            stepControl.StepDescription = m_data.SelectDiscDrivePageDescription;

            // update file entries
            m_data.UpdateFilesToBurnData();

            UpdateDrives();

            // Registered after the full UpdateDrives refresh, so later notifications only have to
            // patch individual entries.
            m_data.DriveChangedCallback = new ADAV.DriveChangedCallback(DriveChangedCallbackFunc);
            // Evaluated only on entry; a drive that appears later does not hide this border from
            // here.
            noDrivesBorder.Visibility = m_DriveListView.IsEmpty ? Visibility.Visible: Visibility.Collapsed;
        }

        public void OnEntered(bool nextPage)
        {

        }

        public void OnLeave(bool nextPage)
        {
            // Cleared on leaving in either direction, so drive changes stop reaching this page's
            // list.
            m_data.DriveChangedCallback = null;
        }

        public IWizardPage Prev
        {
            get;
            set;
        }

        private void OpenTrayClicked_CommandExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            log.Info("Driveselectionpage - open command executed: " + e.Parameter);

            // get adav drive
            DriveItem driveItem = m_DriveListView.GetAdavDriveByPath(e.Parameter as string);

            // check if adav drive found
            if ((driveItem != null) && (driveItem.BaseDrive != null))
                driveItem.OpenTray();
        }

        private void OpenTrayClicked_CommandCanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            // The command is always enabled; a path that matches no drive simply does nothing in
            // the Executed handler.
            e.Handled = true;
            e.CanExecute = true;
        }
    }
}

/*
 * Lets the user pick a removable drive from a list, then asks the engine to write a security key
 * file to that drive's key path, reporting the result in a message box.
 */
using System.Windows;
using System.Windows.Controls;
using Ash_Lang2.Interop;
using Peru;
using PrivacyProtector.classes;
using PrivacyProtector.Interop.classes;
using PrivacyProtector.wizard.classes;
using PrivacyProtector.wizard.controls;

namespace PrivacyProtector.wizard.pages
{
    /// <summary>
    /// Creates a security key: a key file written by the engine into the root of the removable
    /// drive that the user picks.
    /// </summary>
    public partial class CreatePasswordDiscWindow : UserControl
    {
        private readonly UsbDriveListView m_DriveListView;

        public CreatePasswordDiscWindow()
        {
            InitializeComponent();
            TitleText.Text = Lang._("PrivacyProtector.CreatePasswordDisc.Title", "Create a security key");
            DescriptionText.Text = Lang._("PrivacyProtector.CreatePasswordDisc.Description", "Select the removable drive that shall hold the key file.");
            CreateButton.Content = Lang._("PrivacyProtector.CreatePasswordDisc.Create", "Create security key");

            // The list is filled once here; it is not refreshed again in this class.
            m_DriveListView = new UsbDriveListView(DriveList, MainWindow.Instance.GetUsbManager());
            m_DriveListView.UpdateDrives();
        }

        private void CreateButton_Click(object sender, RoutedEventArgs e)
        {
            UsbManager usbManager = MainWindow.Instance.GetUsbManager();
            // Null when no drive in the manager matches the selected letter, for example when
            // nothing is selected.
            UsbDriveItem drive = usbManager.GetItem(m_DriveListView.SelectedItemDriveLetter);
            if (drive == null)
            {
                MainWindow.Instance.ShowMessage(
                    Lang._("PrivacyProtector.CreatePasswordDisc.NoDrive.Text", "Please select a removable drive."),
                    Lang._("PrivacyProtector.CreatePasswordDisc.NoDrive.Caption", "No drive selected"),
                    MessageBoxButton.OK, MessageBoxImage.Asterisk, 0);
                // Nothing is written without a drive.
                return;
            }

            // The engine answers 1 when the key file was written.
            if (PPApp.Instance.TryCreatePasswordFile(Pathes.NativePathToUri(drive.PasswordPath)) > 0)
            {
                // The write changed the drive, so its entry in the manager is refreshed before the
                // success message.
                usbManager.UpdateDrive(drive.DriveLetter);
                MainWindow.Instance.ShowMessage(
                    Lang._("PrivacyProtector.CreatePasswordDisc.Success.Text", "The security key was created."),
                    Lang._("PrivacyProtector.CreatePasswordDisc.Success.Caption", "Security key"),
                    MessageBoxButton.OK, MessageBoxImage.Asterisk, 0);
            }
            else
            {
                // Any engine answer of 0 or less ends here.
                MainWindow.Instance.ShowMessage(
                    Lang._("PrivacyProtector.CreatePasswordDisc.Error.Text", "The key file could not be written to the drive."),
                    Lang._("PrivacyProtector.CreatePasswordDisc.Error.Caption", "Security key"),
                    MessageBoxButton.OK, MessageBoxImage.Hand, 0);
            }
        }
    }
}

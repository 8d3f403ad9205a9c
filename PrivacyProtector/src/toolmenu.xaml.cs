/*
 * A side tool menu holding a fixed set of entries that the main window drives as a group. On load
 * it hides each feature entry whose flag in PPApp.Features is zero, while Settings and Service
 * stay visible. It can enable or disable all entries at once and adjusts the Service entry's
 * notification badge by name. ReleaseAndLockControls passes a command to every entry, so only the
 * entry for that command can stay active.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace PrivacyProtector
{
    /// <summary>
    /// Interaction logic for toolMenu.xaml
    /// </summary>
    public partial class toolMenu : UserControl
    {
        public toolMenu()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(toolMenu_Loaded);
        }

        void toolMenu_Loaded(object sender, RoutedEventArgs e)
        {
            // In the designer the native feature query is skipped and every entry keeps its markup
            // visibility.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                // Features is read once per Loaded; each flag is an integer where any nonzero
                // value means the feature is shown.
                Interop.classes.PPApp.FeaturesStruct features = Interop.classes.PPApp.Instance.Features;

                toolmenu_Encrypt.Visibility = features.bEnableEncrypt != 0 ? Visibility.Visible : Visibility.Collapsed;
                toolmenu_EncryptToDisc.Visibility = features.bEnableEncryptAndBurn != 0 ? Visibility.Visible : Visibility.Collapsed;
                toolmenu_EncryptToMail.Visibility = features.bEnableEncryptAndMail != 0 ? Visibility.Visible : Visibility.Collapsed;
                toolMenu_Decrypt.Visibility = features.bEnableDecrypt != 0 ? Visibility.Visible : Visibility.Collapsed;
                toolMenu_DeleteFile.Visibility = features.bEnableSecureDelete != 0 ? Visibility.Visible : Visibility.Collapsed;
                toolMenu_CreatePWDisc.Visibility = features.bEnableSecurityKey != 0 ? Visibility.Visible : Visibility.Collapsed;
                toolMenu_CleanSystem.Visibility = features.bEnableCleanSystem != 0 ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public void IncNotification(string sName)
        {
            // Only the exact name "toolMenu_Service" has an effect; other names are ignored, and a
            // null name throws because Equals is called on it.
            if (sName.Equals("toolMenu_Service"))
            {
                toolMenu_Service.NotificationCount = toolMenu_Service.NotificationCount + 1;
            }
        }

        /// <summary>
        /// Each call undoes one IncNotification for the Service entry; other names are ignored here
        /// too.
        /// </summary>
        public void DecNotification(string sName)
        {
            if (sName.Equals("toolMenu_Service"))
            {
                toolMenu_Service.NotificationCount = toolMenu_Service.NotificationCount - 1;
            }
        }

        /// <summary>
        /// Acts on all nine entries, including Settings, Service and any entry hidden by a zero
        /// feature flag; EnableControls reverses it for the same set.
        /// </summary>
        public void DisableControls()
        {
            toolmenu_Encrypt.IsEnabled = false;
            toolmenu_EncryptToDisc.IsEnabled = false;
            toolmenu_EncryptToMail.IsEnabled = false;
            toolMenu_Decrypt.IsEnabled = false;
            toolMenu_DeleteFile.IsEnabled = false;
            toolMenu_CreatePWDisc.IsEnabled = false;
            toolMenu_CleanSystem.IsEnabled = false;
            toolMenu_Settings.IsEnabled = false;
            toolMenu_Service.IsEnabled = false;
        }

        public void EnableControls()
        {
            toolmenu_Encrypt.IsEnabled = true;
            toolmenu_EncryptToDisc.IsEnabled = true;
            toolmenu_EncryptToMail.IsEnabled = true;
            toolMenu_Decrypt.IsEnabled = true;
            toolMenu_DeleteFile.IsEnabled = true;
            toolMenu_CreatePWDisc.IsEnabled = true;
            toolMenu_CleanSystem.IsEnabled = true;
            toolMenu_Settings.IsEnabled = true;
            toolMenu_Service.IsEnabled = true;
        }

        /// <summary>
        /// Each entry compares the command with its own; the matching entry keeps its active state
        /// and every other active entry is released.
        /// </summary>
        public void ReleaseAndLockControls(PrivacyProtector.classes.MainCommands command)
        {
            toolmenu_Encrypt.CheckRelease(command);
            toolmenu_EncryptToDisc.CheckRelease(command);
            toolmenu_EncryptToMail.CheckRelease(command);
            toolMenu_Decrypt.CheckRelease(command);
            toolMenu_DeleteFile.CheckRelease(command);
            toolMenu_CreatePWDisc.CheckRelease(command);
            toolMenu_CleanSystem.CheckRelease(command);
            toolMenu_Settings.CheckRelease(command);
            toolMenu_Service.CheckRelease(command);
        }
    }
}

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

using PrivacyProtector.classes;
using PrivacyProtector.classes.utils;
using PrivacyProtector.Interop.classes;
using PrivacyProtector.wizard.classes;

using Common.Logging.Classes;
using Common.Logging.Interfaces;

namespace PrivacyProtector
{
    /// <summary>
    /// Interaction logic for StartPage.xaml
    /// </summary>
    public partial class StartPage : UserControl
    {
        private ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        public StartPage()
        {
            // this is required to initialize all the UI control components
            InitializeComponent();

            // add eventhandler for license changes
            IxveNoHelper.OnIxveNoLicenseChange += new IxveNoHelper.OnIxveNoLicenseChangeEventHandler(IxveNoHelper_OnIxveNoLicenseChange);
        }

        /// <summary>
        /// Removal works with a freshly created delegate because delegates with the same target and
        /// method compare equal.
        /// </summary>
        ~StartPage()
        {
            // remove eventhandler for license changes
            IxveNoHelper.OnIxveNoLicenseChange -= new IxveNoHelper.OnIxveNoLicenseChangeEventHandler(IxveNoHelper_OnIxveNoLicenseChange);
        }
        //
        // event: license has changed
        //
        private void IxveNoHelper_OnIxveNoLicenseChange()
        {
            // Re-evaluates the trial lock, so a license change takes effect on the page without
            // reloading it.
            updateTrialHandling();
        }

        // 
        // button pressed: invokes main window's helo function
        //
        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            // Goes through the MainWindow singleton, which must already exist when the button is
            // clicked.
            MainWindow.Instance.ShowHelp(Globals.HelpIDWelcome);
        }

        //
        // button pressed: invokes 'scan this system'-command in main window
        //
        private void ScanSystemButton_Click(object sender, RoutedEventArgs e)
        {
            // The page does not start the scan itself; the main window handles the command,
            // including its own trial checks.
            MainWindow.Instance.HandleMainCommand(MainCommands.menu_cleansystem);
        }

        // 
        // handler clean statistics item
        //
        private void HandleCleanStatisticsItem(wizard.controls.StatisticsItem item)
        {
            // A disabled feature blanks its item instead of hiding it, so the six rows keep their
            // places in the layout.
            item.StatisticsDescription = "";
            item.CountValue = "";
        }

        //
        // handle the update of an statistics item
        //
        private void HandleUpdateStatisticsItem(wizard.controls.StatisticsItem item, wizard.classes.StatisticsManager.StatisticType type, bool bUseDataSize)
        {
            // get statistics manager instance
            StatisticsManager statisticsManager = MainWindow.Instance.GetStatisticsManager();

            // get value and description from the statistics manager
            Int64 dataSize = statisticsManager.GetDataSizeValue(type);
            // Both values are read even though only the one picked by bUseDataSize is shown.
            Int64 count = statisticsManager.GetFileCountValue(type);
            // The description is set before the branch, so it shows even when the value is "0".
            item.StatisticsDescription = statisticsManager.GetStatisticTypeDescription(type);

            // either display the datasize or the filecount
            if ( bUseDataSize )
            {
                // A negative data size is shown as "0" instead of being formatted. The file-count
                // branch has no such check and prints the count as it is.
                if (dataSize >= 0)
                {
                    // convert data size into displayable format and show the result
                    string value = "", unit = "";
                    // The number and its unit come back separately and are joined with no space
                    // between them.
                    common.bytesToDisplayData(dataSize, ref value, ref unit);
                    item.CountValue = value + unit;
                }
                else
                    item.CountValue = "0";
            }
            else
                item.CountValue = count.ToString();

        }

        // 
        // event: statistics page is being displayed
        //
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // storage the feature-structure in a local variable
            PPApp.FeaturesStruct features = PPApp.Instance.Features;
            
            // Each statistic type maps to its own fixed control, so the enum order does not
            // matter. Types not listed here are ignored and leave no control changed.
            foreach( wizard.classes.StatisticsManager.StatisticType type in Enum.GetValues(typeof(wizard.classes.StatisticsManager.StatisticType)))
            {
                //
                // iterate through all statistic types and assign those to different controls
                //

                // statistics type:
                if ( type.Equals(wizard.classes.StatisticsManager.StatisticType.st_encrypt_files) )
                {
                    // handle encypt dlp box
                    if (features.bEnableEncrypt == 0)
                        HandleCleanStatisticsItem(encryptStatistic);
                    else
                        HandleUpdateStatisticsItem(encryptStatistic, type, true);                    
 
                }

                // statistics type:
                if (type.Equals(wizard.classes.StatisticsManager.StatisticType.st_mail_files))
                {
                    // handle encypt&mail dlp box
                    if (features.bEnableEncryptAndMail == 0)
                        HandleCleanStatisticsItem(mailStatistic);
                    else
                        HandleUpdateStatisticsItem(mailStatistic, type, true);
                }

                // statistics type:
                if (type.Equals(wizard.classes.StatisticsManager.StatisticType.st_decrypt_files))
                {
                    // handle decrypt dlp box
                    if (features.bEnableDecrypt == 0)
                        HandleCleanStatisticsItem(decryptStatistic);
                    else
                        HandleUpdateStatisticsItem(decryptStatistic, type, false);

                }

                // statistics type:
                if (type.Equals(wizard.classes.StatisticsManager.StatisticType.st_burn_files))
                {
                    // handle encrypt&burn dlp box
                    if (features.bEnableEncryptAndBurn == 0)
                        HandleCleanStatisticsItem(burnStatistic);
                    else
                        HandleUpdateStatisticsItem(burnStatistic, type, false);
                }

                // statistics type:
                if (type.Equals(wizard.classes.StatisticsManager.StatisticType.st_delete_files))
                {
                    // handle secure delete dlp box
                    if (features.bEnableSecureDelete == 0)
                        HandleCleanStatisticsItem(deleteStatistic);
                    else
                        HandleUpdateStatisticsItem(deleteStatistic, type, true);

                }

                // statistics type:
                if (type.Equals(wizard.classes.StatisticsManager.StatisticType.st_scan_system))
                {
                    // handle clean system dlp box
                    if (features.bEnableCleanSystem == 0)
                        HandleCleanStatisticsItem(scanStatistic);
                    else
                        HandleUpdateStatisticsItem(scanStatistic, type, false);
                }
            }

            // show security key DLP only if security key functionality is available            
            securityKeyControl.Visibility = ((PPApp.Instance.Features.bEnableSecurityKey == 0) ? Visibility.Collapsed : Visibility.Visible);

            // handle 'try and buy': disable some buttons/controls after trial has finished
            updateTrialHandling();
        }

        //
        // handle 'try and buy'
        //
        private void updateTrialHandling()
        {
            // modify buttons in case trial has finished
            if (MainWindow.Instance.IsControlDisabledAfterTrial(MainCommands.menu_cleansystem))
            {
                // set visibility
                LockRectangle.Visibility = System.Windows.Visibility.Visible;
                // The image starts Collapsed in the XAML, so it must be shown together with its
                // Viewbox. The Viewbox follows the scan button in the same grid cell, so when
                // visible it is drawn over the button and takes the mouse-down that opens the
                // buy-now link.
                LockImage.Visibility = System.Windows.Visibility.Visible;
                // set effect
                ScanNowButton.Effect = new System.Windows.Media.Effects.BlurEffect();
            }
            else
            {
                // set visibility
                LockRectangle.Visibility = System.Windows.Visibility.Collapsed;
                LockImage.Visibility = System.Windows.Visibility.Collapsed;
                // set effect
                ScanNowButton.Effect = null;
            }
        }

        //
        // handle susbcription (lock) icon clicked
        //
        private void LockRectangleDown(object sender, MouseButtonEventArgs e)
        {
            // handle the linking to the web portal for buy now
            wizard.classes.IxveNoHelper.ExecuteIxveNoMenuIdBuyNow("x-pos=buynow_side_bar_lock_trial_finished");
        }
    }
}

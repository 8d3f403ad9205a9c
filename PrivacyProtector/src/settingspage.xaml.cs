/*
 * A settings page that lists per-channel on/off switches, the available languages, a weekly-scan
 * switch and product information, and acts as its own binding source. On Loaded it rebuilds the
 * channel switches and the language list, subscribes to language changes, reads the weekly task
 * state and shows a lock overlay in trial mode. Picking a language in SelectedLanguage writes
 * AshLangManager.CurrentLanguage. The change handler then passes the new language ID to both
 * native components and rebuilds the channel switches. Unloaded removes the handler and the next
 * Loaded adds it again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows.Threading;

namespace PrivacyProtector
{
    /// <summary>
    /// Interaction logic for SettingsPage.xaml
    /// </summary>
    public partial class SettingsPage : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Shared by all instances; the channel menu code writes caught exceptions here instead of
        /// letting them escape.
        /// </summary>
        private static readonly Common.Logging.Interfaces.ILog Log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();

        public SettingsPage()
        {
            this.InitializeComponent();
            this.Loaded += new RoutedEventHandler(SettingsPage_Loaded);
            this.Unloaded += new RoutedEventHandler(SettingsPage_Unloaded);
            // The page is its own DataContext, so its bindings resolve against LanguageItems,
            // SelectedLanguage, WeeklyScanEnabled and the other properties below, and
            // PropertyChanged is raised on this page.
            DataContext = this;
        }

        /// <summary>
        /// Removes the language handler once more when the page is collected; removing a handler
        /// that is not attached has no effect.
        /// </summary>
        ~SettingsPage()
        {
            Ash_Lang2.AshLangManager.LanguageChanged -= new EventHandler(AshLangManager_LanguageChanged);
        }

        /// <summary>
        /// The handler is attached only after OnInitLanguage, so a language change raised by the
        /// SelectedLanguage write during initialization does not reach this page's own handler.
        /// </summary>
        void SettingsPage_Loaded(object sender, RoutedEventArgs e)
        {
            OnInitSettingsMenu();
            OnInitLanguage();
            Ash_Lang2.AshLangManager.LanguageChanged += new EventHandler(AshLangManager_LanguageChanged);

            // weekly scan
            WeeklyScanEnabled = Interop.classes.PPApp.Instance.IsTaskRegistered;
            // Uses the same trial check as DeleteButton_Click, which sends trial users to the
            // buy-now page.
            LockItemGrid.Visibility = wizard.classes.IxveNoHelper.IsTrial() ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// The language handler is detached when the page leaves; Loaded attaches it again.
        /// </summary>
        void SettingsPage_Unloaded(object sender, RoutedEventArgs e)
        {
            Ash_Lang2.AshLangManager.LanguageChanged -= new EventHandler(AshLangManager_LanguageChanged);
        }
    
        /// <summary>
        /// Pushes the new full language ID to both native components before rebuilding, so the
        /// channel names and descriptions are read again after the switch.
        /// </summary>
        void AshLangManager_LanguageChanged(object sender, EventArgs e)
        {
            Ash_Inet.Ash_Inet2.ainet_SetProductLang(Ash_Lang2.AshLangManager.CurrentLanguage.FullID);
            Interop.classes.PPApp.Instance.ChangeLanguage(Ash_Lang2.AshLangManager.CurrentLanguage.FullID);
            OnInitSettingsMenu();
        }

        private void OnInitLanguage()
        {
            // Clearing before refilling keeps repeated Loaded events from adding duplicate
            // entries; the observable collection reports each change to its bindings.
            m_aLanguageItems.Clear();
            classes.SettingsPageLanguageItem selectedLang = null;
            // If no language file's ID equals the current language, selectedLang stays null and
            // the setter leaves CurrentLanguage unchanged; if several match, the last one is
            // selected.
            for (int i = 0; i < Ash_Lang2.AshLangManager.GetLanguageCount("PrivacyProtectorCS"); ++i)
            {
                var language = Ash_Lang2.AshLangManager.GetLanguageFile("PrivacyProtectorCS", i);
                var languageItem = new classes.SettingsPageLanguageItem(language);
                m_aLanguageItems.Add(languageItem);
                if (language.LanguageID.Equals(Ash_Lang2.AshLangManager.CurrentLanguage))
                {
                    selectedLang = languageItem;
                }
            }
            SelectedLanguage = selectedLang;
        }

        private void OnInitSettingsMenu()
        {
            // Cleared first because this runs on every Loaded and every language change.
            SettingsMenuPanel.Children.Clear();
            // One try covers the whole loop, so a failure on any channel stops the loop, logs the
            // exception and keeps the controls already added.
            try
            {
                for (int i = 0; i < Ash_Inet.IxveNoManager.ChannelsGetCount(); ++i)
                {
                    string sId = Ash_Inet.IxveNoManager.ChannelsGetID(i);
                    // Channels whose settings are not allowed get no control at all.
                    if (Ash_Inet.IxveNoManager.ChannelsSettingsAllowed(sId))
                    {
                        IntPtr pName = Ash_Inet.Ash_Inet2.ainet_ChannelsGetName(sId);
                        // The native call returns a pointer to a UTF-16 string; a zero pointer
                        // gives a null name.
                        String sName = System.Runtime.InteropServices.Marshal.PtrToStringUni(pName);
                        string sDescription = Ash_Inet.IxveNoManager.ChannelsGetDescription(sId);
                        bool bEnabled = Ash_Inet.IxveNoManager.ChannelsGetEnabled(sId);
                        SettingsControl c = new SettingsControl(sId, sName, sDescription, bEnabled);
                        // Each control reports its channel ID and new check state back through
                        // Settings_OnClick.
                        c.UpdateClicked += Settings_OnClick;
                        SettingsMenuPanel.Children.Add(c);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        /// <summary>
        /// Passes the toggle straight to the native channel state; a failure is only logged.
        /// </summary>
        void Settings_OnClick(string sId, bool bChecked)
        {
            try
            {
                Ash_Inet.IxveNoManager.ChannelsEnable(sId, bChecked);
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        /// <summary>
        /// Reads the registration state on every get and stores no field; true registers the weekly
        /// task and false removes it. No PropertyChanged is raised for it.
        /// </summary>
        public bool WeeklyScanEnabled
        {
            get
            {
                return Interop.classes.PPApp.Instance.IsTaskRegistered;
            }
            set
            {
                if (value == true)
                {
                    Interop.classes.PPApp.Instance.RegisterWeeklyTask();
                }
                else
                {
                    Interop.classes.PPApp.Instance.RemoveWeeklyTask();
                }
            }
        }

        public string ProductText
        {
            get
            {
                // For example, a name "<name>" and a long version "<version>" give "<name>
                // (<version>)".
                return Codeman.ApplicationName + " (" + Codeman.VersionLong + ")";
            }
        }

        public string ProductCopyright
        {
            get
            {
                return Codeman.ApplicationCopyright;
            }
        }

        private void UsabilityButton_Click(object sender, RoutedEventArgs e)
        {
            Ash_Inet.Ash_Inet2.AinetMenuID iMenuID = Ash_Inet.Ash_Inet2.AinetMenuID.menu_used_improvement;
            // The native side needs a window handle; EnsureHandle returns the interop window's
            // handle, creating it if it does not exist yet.
            Ash_Inet.Ash_Inet2.ainet_ProcessMenuItem(MainWindow.Instance.IxveNoInteropWindow.EnsureHandle(), (int)iMenuID);
        }

        void onHyperlinkNavigate(object sender, RoutedEventArgs e)
        {
            // Opens the link's target through the shell; marking the event handled stops it from
            // routing further.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(linkPelmerel.NavigateUri.ToString()));
            e.Handled = true;
        }

        private readonly ObservableCollection<classes.SettingsPageLanguageItem> m_aLanguageItems = new ObservableCollection<classes.SettingsPageLanguageItem>();

        public ObservableCollection<classes.SettingsPageLanguageItem> LanguageItems
        {
            get
            {
                return m_aLanguageItems;
            }
        }

        private classes.SettingsPageLanguageItem m_selectedLanguage;

        /// <summary>
        /// Setting null clears the selection but keeps the current language. Any other value is
        /// written to AshLangManager.CurrentLanguage after the notification, and this can raise
        /// LanguageChanged, which this page handles while loaded.
        /// </summary>
        public classes.SettingsPageLanguageItem SelectedLanguage
        {
            get
            {
                return m_selectedLanguage;
            }
            set
            {
                m_selectedLanguage = value;
                OnPropertyChanged("SelectedLanguage");
                if (value != null)
                {
                    Ash_Lang2.AshLangManager.CurrentLanguage = value.Language.LanguageID;
                }
            }
        }
        
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copying to a local means an unsubscribe between the null check and the call cannot
            // cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// In trial mode this opens the buy-now page tagged with the sidebar position. Otherwise it
        /// resets the statistics and returns to the start page.
        /// </summary>
        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            if (wizard.classes.IxveNoHelper.IsTrial())
            {
                wizard.classes.IxveNoHelper.ExecuteIxveNoMenuIdBuyNow("x-pos=buynow_side_bar_lock_trial_finished");
            }
            else
            {
                MainWindow.Instance.GetStatisticsManager().ResetStatistic();
                MainWindow.Instance.HandleMainCommand(classes.MainCommands.menu_startpage);
            }
        }
    }
}

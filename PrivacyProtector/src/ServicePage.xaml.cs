/*
 * Builds the service side panel of a WPF page from menu data supplied by the native Ash_Inet
 * library, and routes clicks on its buttons back to that library. Each time the control is loaded,
 * OnInitServiceMenu clears the panel and adds fixed service entries and in-app message entries.
 * OnInitMyPelmerelMenu then appends whitelisted user menu items. Both click handlers run the
 * chosen item through IxveNoHelper and shut the application down when the native result asks for
 * it. They also lower the "toolMenu_Service" badge on the main window's tool menu.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using PrivacyProtector.classes;
using PrivacyProtector.controls;
using Ash_Inet;
using static Ash_Inet.Ash_Inet2;
using PrivacyProtector.wizard.classes;
using Common.Logging.Classes;

namespace PrivacyProtector
{
    /// <summary>
    /// Interaktionslogik für ServicePage.xaml
    /// </summary>
    public partial class ServicePage : UserControl
    {
        public ServicePage()
        {
            InitializeComponent();

            // Loaded can fire again each time the control re-enters the visual tree, so the panel
            // is rebuilt on every load rather than once in the constructor.
            this.Loaded += ServicePage_Loaded;
        }

        void ServicePage_Loaded(object sender, RoutedEventArgs e)
        {
            // Order matters: only OnInitServiceMenu clears the panel, so calling it second would
            // wipe out the user menu items added by OnInitMyPelmerelMenu.
            OnInitServiceMenu();
            OnInitMyPelmerelMenu();
        }

        /// <summary>
        /// The native call returns an allocated UTF-16 string. It is copied into a managed string
        /// first and then released with ainet_FreeWideString, so the pointer must not be used after
        /// that call.
        /// </summary>
        private string GetMenuItemsText(AinetMenuType type, int i)
        {
            var ptr = ainet_GetMenuItemsText(type, i);
            var result = Marshal.PtrToStringUni(ptr);
            ainet_FreeWideString(ptr);

            return result;
        }

        private void OnInitMyPelmerelMenu()
        {
            // Whitelist of user menu IDs to show. Buttons appear in the order the native menu
            // lists them, not in the order of this array.
            var menuIDs = new AinetMenuID[]
                              {
                                  AinetMenuID.AMID_USER_EMAIL_CONFIRM,
                                  AinetMenuID.AMID_USER_SUBSCRIBE_NEWSLETTER,
                                  AinetMenuID.AMID_USER_WEBSITE,
                                  AinetMenuID.AMID_USER_SHOP,
                                  AinetMenuID.AMID_USER_SUPPORT,
                              };

            // The item count is queried from the native side again on every pass of the loop.
            for (int i = 0; i < ainet_GetMenuItemsCount(AinetMenuType.AMT_MYPELMEREL); i++)
            {
                var text = GetMenuItemsText(AinetMenuType.AMT_MYPELMEREL, i);

                var id = ainet_GetMenuItemsID(AinetMenuType.AMT_MYPELMEREL, i);
                // Items whose ID is AMID_NONE or not in the whitelist are skipped, but their index
                // is still consumed.
                if (id != AinetMenuID.AMID_NONE && menuIDs.Contains(id))
                {
                    var tmp = new ServiceMenuButton(id, text, "", this.GetIconForMenuID(id), this.ServiceMenuButton_OnClick);

                    // The spacer is added before the button, so a separator appears only between
                    // entries and never above the first one.
                    addLineSpacer();
                    this.ServiceMenuPanel.Children.Add(tmp);
                    tmp.SetNewsCountCollapsed();
                }
            }

        }

        /// <summary>
        /// Same copy-then-free pattern as GetMenuItemsText, but the item is looked up by its ID
        /// instead of by menu type and index.
        /// </summary>
        private string GetMenuItemsTextByMenuID(AinetMenuID id)
        {
            var ptr = ainet_GetMenuItemsTextByMenuID((int)id);
            var result = Marshal.PtrToStringUni(ptr);
            ainet_FreeWideString(ptr);

            return result;
        }

        private void OnInitServiceMenu()
        {
            // Clearing first keeps repeated Loaded events from stacking duplicate buttons.
            this.ServiceMenuPanel.Children.Clear();

            // The buy entry is added first with no spacer, since the panel was just cleared.
            // Exactly one of the two buy buttons is shown, and only when IsVNR is false.
            if (!IxveNoHelper.IsVNR())
            {
                if (IxveNoHelper.GetVersionFeatures() != IxveNoHelper.VersionFeatures.FULL)
                {
                    var id = AinetMenuID.AMID_PPLIGHT_OFFER_FULL;
                    var text = this.GetMenuItemsTextByMenuID(id);
                    // Unlike the product page button below, this offer button never calls
                    // SetNewsCountCollapsed, so its news count stays visible.
                    var tmp = new ServiceMenuButton(id, text, "", this.GetIconForMenuID(id), this.ServiceMenuButton_OnClick);
                    this.ServiceMenuPanel.Children.Add(tmp);
                }
                else
                {
                    var id = AinetMenuID.AMID_PP_PRODUCTPAGE;
                    var text = this.GetMenuItemsTextByMenuID(id);
                    var tmp = new ServiceMenuButton(id, text, "", this.GetIconForMenuID(id), this.ServiceMenuButton_OnClick);
                    tmp.SetNewsCountCollapsed();
                    this.ServiceMenuPanel.Children.Add(tmp);
                }
            }

            // Marketplace, more downloads and product issues are added on every rebuild, whatever
            // the version or channel state.
            AinetMenuID id2 = AinetMenuID.AMID_MARKETPLACE;
            var text2 = this.GetMenuItemsTextByMenuID(id2);
            var tmp2 = new ServiceMenuButton(id2, text2, "", this.GetIconForMenuID(id2), this.ServiceMenuButton_OnClick);
            addLineSpacer();
            this.ServiceMenuPanel.Children.Add(tmp2);
            tmp2.SetNewsCountCollapsed();

            AinetMenuID id3 = AinetMenuID.AMID_MOREDOWNLOADS;
            var text3 = this.GetMenuItemsTextByMenuID(id3);
            var tmp3 = new ServiceMenuButton(id3, text3, "", this.GetIconForMenuID(id3), this.ServiceMenuButton_OnClick);
            addLineSpacer();
            this.ServiceMenuPanel.Children.Add(tmp3);
            tmp3.SetNewsCountCollapsed();

            AinetMenuID id5 = AinetMenuID.AMID_PRODUCT_ISSUES;
            var text5 = this.GetMenuItemsTextByMenuID(id5);
            var tmp5 = new ServiceMenuButton(id5, text5, "", this.GetIconForMenuID(id5), this.ServiceMenuButton_OnClick);
            addLineSpacer();
            this.ServiceMenuPanel.Children.Add(tmp5);
            tmp5.SetNewsCountCollapsed();

            // Set only by an update-type message. It decides whether the plain check-for-update
            // entry is added after the loop.
            var hasMsgs = false;
            // in App Nachrichten 
            try
            {
                // In-app messages are read only if at least one of the three channels is enabled.
                // If none is, the check-for-update entry is not added either.
                if (true == Ash_Inet.IxveNoManager.ChannelsGetEnabled("-updates-")
                    || Ash_Inet.IxveNoManager.ChannelsGetEnabled("-upgrades-")
                    || Ash_Inet.IxveNoManager.ChannelsGetEnabled("-cross-")
                    )
                {
                    var cnt = Ash_Inet.IxveNoManager.GetInAppMessageCount();
                    for (var i = 0; i < cnt; i++)
                    {
                        var type = Ash_Inet.IxveNoManager.GetInAppMessageType(i);
                        if (type == InAppMessageType.AIM_TYPE_UPDATE)
                        {
                            // Set before the text check. An update message with an empty text or
                            // title shows no button, yet it still hides the AMID_UPDATE fallback.
                            // For example, cnt = 1 with one update whose title is "" leaves no
                            // update entry at all.
                            hasMsgs = true;
                            var message = Ash_Inet.IxveNoManager.GetInAppMessageText(i);
                            var title = Ash_Inet.IxveNoManager.GetInAppMessageName(i);
                            if (message.Length > 0 && title.Length > 0)
                            {
                                // The loop index i is stored on the button as its message index.
                                // The click handler later passes it back to the native side.
                                var tmp = new ServiceMenuButton((int)type, i, message, title, this.GetIconForInAppMessage(type), this.ServiceInAppMessageButton_OnClick);
                                addLineSpacer();
                                this.ServiceMenuPanel.Children.Add(tmp);
                                // The badge stays visible only while the main window still lists
                                // this message type as unread. ServiceInAppMessageButton_OnClick
                                // removes the type once it is clicked.
                                if (false == MainWindow.Instance.NotificationList.Contains(type))
                                {
                                    tmp.SetNewsCountCollapsed();
                                }
                            }
                        }
                        else
                            if (type == InAppMessageType.AIM_TYPE_UPGRADE)
                            {
                                var message = Ash_Inet.IxveNoManager.GetInAppMessageText(i);
                                var title = Ash_Inet.IxveNoManager.GetInAppMessageName(i);
                                if (message.Length > 0 && title.Length > 0)
                                {
                                    // Upgrade messages do not set hasMsgs, so they never suppress
                                    // the check-for-update entry.
                                    var tmp = new ServiceMenuButton((int)type, i, message, title, this.GetIconForInAppMessage(type), this.ServiceInAppMessageButton_OnClick);
                                    addLineSpacer();
                                    this.ServiceMenuPanel.Children.Add(tmp);
                                    if (false == MainWindow.Instance.NotificationList.Contains(type))
                                    {
                                        tmp.SetNewsCountCollapsed();
                                    }
                                }
                            }
                            else
                                if (type == InAppMessageType.AIM_TYPE_CROSS_OFFER)
                                {
                                    var message = Ash_Inet.IxveNoManager.GetInAppMessageText(i);
                                    var title = Ash_Inet.IxveNoManager.GetInAppMessageName(i);
                                    if (message.Length > 0 && title.Length > 0)
                                    {
                                        var tmp = new ServiceMenuButton((int)type, i, message, title, this.GetIconForInAppMessage(type), this.ServiceInAppMessageButton_OnClick);
                                        // Same separator rule as addLineSpacer, written inline.
                                        if (this.ServiceMenuPanel.Children.Count > 0)
                                        {
                                            this.ServiceMenuPanel.Children.Add(new SimpleLineSpacer());
                                        }
                                        this.ServiceMenuPanel.Children.Add(tmp);
                                        if (false == MainWindow.Instance.NotificationList.Contains(type))
                                        {
                                            tmp.SetNewsCountCollapsed();
                                        }
                                    }
                                }
                    }

                    if (!hasMsgs)
                    {
                        var id6 = AinetMenuID.AMID_UPDATE;
                        var text6 = this.GetMenuItemsTextByMenuID(id6);
                        var tmp6 = new ServiceMenuButton(id6, text6, "", this.GetIconForMenuID(id6), this.ServiceMenuButton_OnClick);
                        addLineSpacer();
                        this.ServiceMenuPanel.Children.Add(tmp6);
                        tmp6.SetNewsCountCollapsed();
                    }
                }
            }
            catch (Exception exp)
            {
                // A failure here is logged and swallowed. Buttons added before the exception stay
                // in the panel.
                Log.Exception(exp);
            }

        }

        void addLineSpacer()
        {
            // With an empty panel no spacer is added, so the list never starts with a separator.
            if (this.ServiceMenuPanel.Children.Count > 0)
            {
                this.ServiceMenuPanel.Children.Add(new SimpleLineSpacer());
            }
        }

        /// <summary>
        /// Maps a menu ID to the key of an icon in the application resources. The conditions are
        /// checked in sequence, and IDs without a mapping get a null icon.
        /// </summary>
        private ImageSource GetIconForMenuID(AinetMenuID id)
        {
            string iconKey = null;

            if (id == AinetMenuID.AMID_MARKETPLACE) iconKey = "ServiceMenuIcon.Marketplace";
            if (id == AinetMenuID.AMID_PPLIGHT_OFFER_FULL || id == AinetMenuID.AMID_PP_PRODUCTPAGE) iconKey = "ServiceMenuIcon.BuyNow";
            if (id == AinetMenuID.AMID_MOREDOWNLOADS) iconKey = "ServiceMenuIcon.MoreDownloads";
            if (id == AinetMenuID.AMID_UPDATE) iconKey = "ServiceMenuIcon.CheckUpdate";
            if (id == AinetMenuID.AMID_USER_EMAIL_CONFIRM) iconKey = "ServiceMenuIcon.InetMyPelmerel";
            if (id == AinetMenuID.AMID_USER_SUBSCRIBE_NEWSLETTER) iconKey = "ServiceMenuIcon.Newsletter";
            if (id == AinetMenuID.AMID_USER_WEBSITE) iconKey = "ServiceMenuIcon.PelmerelHomepage";
            if (id == AinetMenuID.AMID_USER_SHOP) iconKey = "ServiceMenuIcon.PelmerelProducts";
            if (id == AinetMenuID.AMID_USER_SUPPORT || id == AinetMenuID.AMID_PRODUCT_ISSUES) iconKey = "ServiceMenuIcon.PelmerelSupport";

            if (!String.IsNullOrEmpty(iconKey))
            {
                // The resource is cast straight to ImageSource, so the key must name an image
                // resource.
                return (ImageSource)App.Current.Resources[iconKey];
            }

            return null;
        }

        /// <summary>
        /// Same lookup as GetIconForMenuID, keyed by in-app message type. Types other than the
        /// three listed get null.
        /// </summary>
        private ImageSource GetIconForInAppMessage(InAppMessageType type)
        {
            string iconKey = null;

            if (type == InAppMessageType.AIM_TYPE_UPDATE) iconKey = "ServiceMenuIcon.Update";
            if (type == InAppMessageType.AIM_TYPE_UPGRADE) iconKey = "ServiceMenuIcon.Upgrade";
            if (type == InAppMessageType.AIM_TYPE_CROSS_OFFER) iconKey = "ServiceMenuIcon.Crossoffer";

            if (!String.IsNullOrEmpty(iconKey))
            {
                return (ImageSource)App.Current.Resources[iconKey];
            }

            return null;
        }

        private void ServiceMenuButton_OnClick(object sender, RoutedEventArgs e)
        {
            // sender can be any element. If it is not a ServiceMenuButton, nothing is executed,
            // but the badge may still be lowered below.
            var src = (sender as FrameworkElement);
            if (src is ServiceMenuButton)
            {
                var btn = (ServiceMenuButton)src;
                AinetMenuID id = btn.AinetMenuId;

                // More downloads and problem report are handled here and return early. They skip
                // ExecuteIxveNoMenuID, so they can never shut the app down, and they also skip
                // the badge decrement below.
                if (AinetMenuID.AMID_MOREDOWNLOADS == id)
                {

                    IxveNoManager.OpenWebTargetInBrowser2("moredownloads", "x-pos=service_menu");
                    return;
                }

                if (AinetMenuID.AMID_PRODUCT_ISSUES == id)
                {
                    MainWindow.Instance.HandleMainCommand(MainCommands.menu_sendProblemReport);
                    return;
                }



                var result = IxveNoHelper.ExecuteIxveNoMenuID(id);
                // Both shutdown-type results end the application. Any other result leaves it
                // running.
                if (result == AinetResult.AR_SHUTDOWN_APP || result == AinetResult.AR_EXITAPP)
                {
                    App.Current.Shutdown();
                }
            }

            // The badge on the tool menu is counted only in the full version. In other versions
            // clicks leave the counter and the button's news count unchanged.
            if (IxveNoHelper.GetVersionFeatures() == IxveNoHelper.VersionFeatures.FULL)
            {
                MainWindow.Instance.ToolMenu.DecNotification("toolMenu_Service");
                if (src is ServiceMenuButton)
                {
                    var btn = (ServiceMenuButton)src;
                    btn.SetNewsCountCollapsed();
                }
            }
        }

        /// <summary>
        /// Shared logger for this class. OnInitServiceMenu uses it to record exceptions raised
        /// while reading in-app messages.
        /// </summary>
        private static readonly Common.Logging.Interfaces.ILog Log = LogfileManager.Instance.GetCurrentClassLogger();

        private void ServiceInAppMessageButton_OnClick(object sender, RoutedEventArgs e)
        {
            var src = (sender as FrameworkElement);
            if (src is ServiceMenuButton)
            {
                var btn = (ServiceMenuButton)src;
                // The badge is lowered and the type is removed from the notification list before
                // the message runs. This holds even if the result shuts the app down. After the
                // removal, later rebuilds collapse the badge on every button of this message type.
                btn.SetNewsCountCollapsed();
                MainWindow.Instance.ToolMenu.DecNotification("toolMenu_Service");
                MainWindow.Instance.NotificationList.Remove((InAppMessageType)btn.InAppMessageType);

                // Runs the message by the index saved when the menu was built. It relies on the
                // native message order being unchanged since that build.
                var result = IxveNoHelper.ExecuteIxveNoInAppMessageIndex(btn.IndexOfMessage);
                if (result == AinetResult.AR_SHUTDOWN_APP || result == AinetResult.AR_EXITAPP)
                {
                    App.Current.Shutdown();
                }
            }
        }
    }
}

/*
 * Builds WPF menus for the network library and the main commands, and carries out what their items
 * do. Network menu items are read from native calls, and their IDs are stored in Tag for the click
 * handler. Main command items carry their MainCommands value in Tag and send it to the main
 * window. Crash-report and buy-now items are handled here before the library processes the item.
 */
using System;
using Common.Logging;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using System.Windows.Controls;
using Ash_Inet;
using System.Windows.Media.Imaging;
using System.Windows;
using VideoConverter.Classes;
using System.Windows.Media;
using System.Runtime.InteropServices;

namespace VideoConverter.Classes
{
    public class IxveNoHelper
    {
        #region Methods (4)

        // Public Methods (2) 

        public static void CreateIxveNoMenu(ContextMenu menu, Ash_Inet2.AinetMenuType type)
        {
            // The item count is queried again on each pass; separator IDs add a WPF Separator and
            // are skipped.
            for (int i = 0; i < Ash_Inet2.ainet_GetMenuItemsCount(type); i++)
            {
                Ash_Inet2.AinetMenuID menumID = (Ash_Inet2.AinetMenuID)Ash_Inet2.ainet_GetMenuItemsID(type, i);
                if (menumID == Ash_Inet2.AinetMenuID.AMID_SEPARATOR)
                {
                    menu.Items.Add(new Separator());
                    continue;
                }

                IntPtr strPtr = Ash_Inet2.ainet_GetMenuItemsText(type, i);
                // Each native wide string is copied into a managed string and then freed through
                // the library.
                string stringtext = Marshal.PtrToStringUni(strPtr);
                Ash_Inet2.ainet_FreeWideString(strPtr);

                strPtr = Ash_Inet2.ainet_GetMenuItemsImagePNG(type, i);
                string imagepng = Marshal.PtrToStringUni(strPtr);
                Ash_Inet2.ainet_FreeWideString(strPtr);

                MenuItem currentItem = new MenuItem();
                currentItem.Click += addIxveNoMenuItem_OnClick;
                currentItem.Tag = menumID;
                currentItem.Header = stringtext;
                try
                {
                    // The item text is treated as an absolute URI for the icon; if loading fails
                    // the error is logged and the item is added without an icon.
                    BitmapImage iconBitmap = new BitmapImage();
                    iconBitmap.BeginInit();
                    iconBitmap.UriSource = new Uri(imagepng, UriKind.Absolute);
                    iconBitmap.EndInit();

                    Image icon = new Image();
                    icon.Source = iconBitmap;
                    currentItem.Icon = icon;
                }
                catch (Exception e)
                {
                   log.Exception(e);
                }

                menu.Items.Add(currentItem);
            }
        }


        /// <summary>
        /// Creates a new child item and appends it to parent, without a click handler; the icon
        /// path is built from the command name, for example "/Resources/menu_Open.png" for Open.
        /// </summary>
        public static MenuItem AddSubItem(MenuItem parent, MainCommands command)
        {
            MenuItem rc = new MenuItem();
            rc.Header = GlobalDefines.GetMenuTranslationObject(command, rc, HeaderedItemsControl.HeaderProperty);
            rc.Tag = command;
            string iconuri = @"/Resources/" + @"menu_" + command + ".png";
            rc.Icon = new Image() { Source = Utils.GetImageSourceFromResourceFile(iconuri, true) };
            ((Image)rc.Icon).SetValue(RenderOptions.BitmapScalingModeProperty,
                          BitmapScalingMode.HighQuality);

            parent.Items.Add(rc);

            return rc;
        }

        /// <summary>
        /// Configures an existing item in place and wires its click to the main window's command
        /// handling.
        /// </summary>
        public static MenuItem AddMenuItem(MenuItem currentItem, MainCommands command)
        {
            MenuItem rc = currentItem;
            rc.Header = GlobalDefines.GetMenuTranslationObject(command, rc, HeaderedItemsControl.HeaderProperty);
            rc.Tag = command;
            rc.Click += MenuControl_Click;
            string iconuri = @"/Resources/" + @"menu_" + command + ".png";
            rc.Icon = new Image() { Source = Utils.GetImageSourceFromResourceFile(iconuri, true) };
            ((Image)rc.Icon).SetValue(RenderOptions.BitmapScalingModeProperty,
                          BitmapScalingMode.HighQuality);

            return rc;
        }


        // Private Methods (1) 

        private static void MenuControl_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;
            if (mi == null) return;

            MainCommands command = (MainCommands)mi.Tag;

            AppInfo.Instance.MainWindow.HandleMainCommand(command);
        }

        public static Ash_Inet2.AinetResult ExecuteIxveNoMenuID(Ash_Inet2.AinetMenuID menuID)
        {
            log.Info("AinetMenuID: " + menuID);

            // The crash-report item resets the attached files and adds the current logs before
            // falling through to the library; buy-now is sent to its own routine.
            if (menuID == Ash_Inet2.AinetMenuID.AMID_USE_CRASHREPORTER)
            {
                ((App)Application.Current).AddIxveNoCrashReports(true);
            }
            else if (menuID == Ash_Inet2.AinetMenuID.AMID_BUYNOW)
            {
                return ExecuteIxveNoMenuIdBuyNow("x-pos=ai_menu");
            }
            

            Ash_Inet2.AinetResult result = Ash_Inet2.ainet_ProcessMenuItem(
                                                           AppInfo.Instance.MainWindow.IxveNoInteropWindow.EnsureHandle(),
                                                           (Int32)menuID);
            return result;
        }

        public static Ash_Inet2.AinetResult ExecuteIxveNoMenuIdBuyNow(string sPosParam)
        {
            // Opens the buy-now page in the browser, then lets the library process its buy-order
            // item.
            IxveNoManager.OpenWebTargetInBrowser2("buynow", sPosParam);

            Ash_Inet2.AinetResult result = Ash_Inet2.ainet_ProcessMenuItem(
                                                           AppInfo.Instance.MainWindow.IxveNoInteropWindow.EnsureHandle(),
                                                           (Int32)Ash_Inet2.AinetMenuID.AMID_BUYORDER);
            return result;
        }

        private static void addIxveNoMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;
            Ash_Inet2.AinetMenuID menuID = (Ash_Inet2.AinetMenuID)mi.Tag;

            Ash_Inet2.AinetResult result = ExecuteIxveNoMenuID(menuID);

            // A restart result from the library shuts down the application.
            if (result == Ash_Inet2.AinetResult.AIR_RESTART)
            {
                Application.Current.Shutdown();
            }
        }

        #endregion Methods


        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();
    }
}

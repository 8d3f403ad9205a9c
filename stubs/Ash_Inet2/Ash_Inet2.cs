// Stand-in for Ash_Inet2, the online-service and registration library (sign-in/licence service); see README.md.
// It always answers "not registered" / "not full version", has no menus of its own, opens nothing
// and uses no network. Problem and crash reports copy the named files into a folder on this machine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace Ash_Inet
{
    public static class Ash_Inet2
    {
        public enum AinetMenuID
        {
            AMID_NONE = 0,
            AMID_SEPARATOR = 1,
            AMID_BUYNOW = 2,
            AMID_BUYORDER = 3,
            AMID_USER_EMAIL_CONFIRM = 4,
            AMID_USER_SUBSCRIBE_NEWSLETTER = 5,
            AMID_USER_WEBSITE = 6,
            AMID_USER_SHOP = 7,
            AMID_USER_SUPPORT = 8,
            AMID_PP_PRODUCTPAGE = 9,
            AMID_MARKETPLACE = 10,
            AMID_MOREDOWNLOADS = 11,
            AMID_PRODUCT_ISSUES = 12,
            AMID_UPDATE = 13,
            menu_used_improvement = 14,
            AMID_USE_CRASHREPORTER = 17,
            AMID_PPLIGHT_OFFER_FULL = 20,
        }

        public enum AinetMenuType { AMT_MYPELMEREL, AinetSettingsMenu, AinetHelpMenu, AinetOtherMenu }

        public enum InAppMessageType { AIM_TYPE_UPDATE, AIM_TYPE_UPGRADE, AIM_TYPE_CROSS_OFFER }

        public enum AinetResult
        {
            NO_REGISTRATION_UPDATE,
            ERROR_INTERNET_CONNECTION_FAKED,
            AR_SHUTDOWN_APP,
            AR_EXITAPP,
            AIR_RESTART,
            AiResultQuitapplication,
        }

        private static readonly List<string> s_reportFiles = new List<string>();

        /// <summary>Where problem reports are collected: %LOCALAPPDATA%\Ash_Inet2\ProblemReports.</summary>
        private static readonly string ReportsFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Ash_Inet2", "ProblemReports");

        /// <summary>The stand-in has no texts of its own, so there is nothing to switch.</summary>
        public static void ainet_SetProductLang(string lang) { }

        /// <summary>Never a full version: 0 means trial.</summary>
        public static int ainet_RegistrationManagerIsFullVersion() { return 0; }

        /// <summary>No trial days are granted: the trial has ended.</summary>
        public static int ainet_RegistrationManagerGetTrialDaysLeft() { return 0; }

        /// <summary>No registration window and no online check: the registration stays as it is.</summary>
        public static AinetResult ainet_StartAllChecks(IntPtr hwnd) { return AinetResult.NO_REGISTRATION_UPDATE; }

        // The service menus are empty: the stand-in has no items to offer.
        public static int ainet_GetMenuItemsCount(AinetMenuType type) { return 0; }
        public static AinetMenuID ainet_GetMenuItemsID(AinetMenuType type, int index) { return AinetMenuID.AMID_NONE; }
        public static IntPtr ainet_GetMenuItemsText(AinetMenuType type, int index) { return IntPtr.Zero; }
        public static IntPtr ainet_GetMenuItemsImagePNG(AinetMenuType type, int index) { return IntPtr.Zero; }

        /// <summary>The text of a menu item is the name of its id. Free it with ainet_FreeWideString.</summary>
        public static IntPtr ainet_GetMenuItemsTextByMenuID(int id) { return Marshal.StringToHGlobalUni(((AinetMenuID)id).ToString()); }

        /// <summary>The name of a channel is its id. Free it with ainet_FreeWideString.</summary>
        public static IntPtr ainet_ChannelsGetName(string id) { return Marshal.StringToHGlobalUni(id); }

        public static void ainet_FreeWideString(IntPtr text) { Marshal.FreeHGlobal(text); }

        /// <summary>The crash-reporter item sends the problem report; other items open nothing.</summary>
        public static AinetResult ainet_ProcessMenuItem(IntPtr hwnd, int id)
        {
            if (id == (int)AinetMenuID.AMID_USE_CRASHREPORTER)
                ainet_ProblemReportSend(hwnd);
            return AinetResult.NO_REGISTRATION_UPDATE;
        }

        public static void ainet_ProblemReportClearFiles() { s_reportFiles.Clear(); }

        public static void ainet_ProblemReportAddFile(string file) { s_reportFiles.Add(file); }

        /// <summary>Copies the added files that exist into a new folder under ProblemReports.</summary>
        public static void ainet_ProblemReportSend(IntPtr hwnd)
        {
            string folder = Directory.CreateDirectory(Path.Combine(ReportsFolder, DateTime.Now.ToString("yyyyMMdd-HHmmss-fff"))).FullName;
            foreach (string file in s_reportFiles)
            {
                if (!File.Exists(file)) continue;
                string name = Path.GetFileName(file);
                string target = Path.Combine(folder, name);
                for (int n = 2; File.Exists(target); n++)
                    target = Path.Combine(folder, n + "_" + name);
                File.Copy(file, target);
            }
        }

        /// <summary>A crash report is collected like a problem report.</summary>
        public static void ainet_CrashReportSend(IntPtr hwnd) { ainet_ProblemReportSend(hwnd); }
    }
}

/*
 * Holds constants shared across the application: OAuth values for Dailymotion and YouTube, help
 * topic identifiers, and key names for remembered user values. It also has one method that builds
 * the translation object for a main menu command and binds it to a target property.
 */
using System;
using System.Windows;
using Ash_Lang2.Interop;
using MovieStudio.Interop.Profile;

namespace VideoConverter.Classes
{
    class GlobalDefines
    {
        #region DAILYMOTION AUTH APP AND VERSION

        /// <summary>
        /// Dailymotion OAuth values: callback URI, client id and secret, and the requested scope,
        /// where '+' joins the read and write scopes.
        /// </summary>
        public static readonly String DAILYMOTION_CALLBACK_URI = "http://oauth.example/success.php";
        public static readonly String DAILYMOTION_CLIENT_ID = "YOUR_DAILYMOTION_CLIENT_ID";
        public static readonly String DAILYMOTION_CLIENT_SECRET = "YOUR_DAILYMOTION_CLIENT_SECRET";
        public static readonly String DAILYMOTION_OAUTH_SCOPE = "read+write";

        #endregion


        #region YOUTUBE AUTH APP

        /// <summary>
        /// YouTube OAuth values; the scope requests only the upload permission of the YouTube API.
        /// </summary>
        public static readonly String YOUTUBE_OAUTH_SCOPE = "https://www.googleapis.com/auth/youtube.upload";
        public static readonly String YOUTUBE_CALLBACK_URI = "http://oauth.example/success.php";
        public static readonly String YOUTUBE_CLIENT_ID = "YOUR_YOUTUBE_CLIENT_ID";
        public static readonly String YOUTUBE_CLIENT_SECRET = "YOUR_YOUTUBE_CLIENT_SECRET";

        #endregion



        public static readonly uint ainetprefix = 0x00010000;
        
        /// <summary>
        /// Key name under which the current language id is kept.
        /// </summary>
        public static readonly String REG_CURRENT_LANGUAGE = "langID";

        /// <summary>
        /// Help topic identifiers: one for the contents and one for each page.
        /// </summary>
        public static readonly String HelpIDContents = "msb_help_contents";
        public static readonly String HelpIDMainPage = "msb_help_main_page";
        public static readonly String HelpIDContentPage = "msb_help_content_page";
        public static readonly String HelpIDDriveSelectionPage = "msb_help_drive_selection_page";
        public static readonly String HelpIDFormatPage = "msb_help_format_page";
        public static readonly String HelpIDProgressPage = "msb_help_progress_page";
        public static readonly String HelpIDResultPage = "msb_help_result_page";
        public static readonly String HelpIDTargetFolderPage = "msb_help_target_folder_page";
        public static readonly String HelpIDMenuThemePage = "msb_help_menu_theme_page";

        /// <summary>
        /// Key names for remembered values: the last used folders, the last menu theme (its text
        /// id, original text and whether no theme was chosen), and the player volume.
        /// </summary>
        public static readonly String REG_LAST_ADD_FOLDER = "lastAddFolder";
        public static readonly String REG_LAST_TARGET_FOLDER = "lastTargetFolder";
        public static readonly String REG_LASTMENUTHEMEN_TEXTID = "lastMenuThemeTextID";
        public static readonly String REG_LASTMENUTHEMEN_TEXTORIGINAL = "lastMenuThemeTextOriginal";
        public static readonly String REG_LASTMENUTHEMEN_NONETHEME = "lastMenuThemeNoneTheme";
        public static readonly String REG_LAST_PLAYER_VOLUME = "lastPlayerVolume";
        
        /// <summary>
        /// Key name for the stored set of favourite profiles.
        /// </summary>
        public static readonly string RegFavoriteProfiles = "favoriteProfiles";

        /// <summary>
        /// Each of the four mapped commands passes a dotted key, an English text, the target and
        /// the property to Lang._to and returns the result. Any other command gets a
        /// TranslationObject with the key 'no key' and its enum name behind four asterisks, e.g. a
        /// command named print would show '**** print'.
        /// </summary>
        public static TranslationObject GetMenuTranslationObject(MainCommands command, DependencyObject target, DependencyProperty property)
        {
            switch (command)
            {
                case MainCommands.settings:
                    return Lang._to("VideoConverter.MainWindow.MenuSettings.Settings", "General options...", target, property);
                case MainCommands.exitprogram:
                    return Lang._to("VideoConverter.MainWindow.MenuFile.ExitProgram", "Exit", target, property);
                case MainCommands.language:
                    return Lang._to("VideoConverter.MainWindow.MenuSettings.Language", "Language...", target, property);                
                case MainCommands.helpabout:
                    return Lang._to("VideoConverter.MainWindow.MenuHelp.About", "About...", target, property);                
                default:
                    return new TranslationObject("no key", "**** " + command.ToString(), target, property);
            }
        }
    }
}

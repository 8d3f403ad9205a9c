/*
 * Holds only constants: the value names used for settings, window placement, each wizard's stored
 * values and usage statistics; help topic ids; the key file name; a list size; and two enums.
 */
namespace PrivacyProtector.classes
{
    /// <summary>
    /// Names of the values kept through PPApp's Load/Store calls, help topics and constants.
    /// </summary>
    public static class Globals
    {
        public const string REG_CURRENT_LANGUAGE = "langID";
        public const string REG_FIRSTSTART = "FirstStart";
        /// <summary>
        /// Four values describe one window rectangle; WindowMaximized is stored next to them.
        /// </summary>
        public const string REG_WINDOW_RECT_X = "WindowRectX";
        public const string REG_WINDOW_RECT_Y = "WindowRectY";
        public const string REG_WINDOW_RECT_WIDTH = "WindowRectWidth";
        public const string REG_WINDOW_RECT_HEIGHT = "WindowRectHeight";
        public const string REG_WINDOW_MAXIMIZED = "WindowMaximized";

        // Prefixes of the values each wizard keeps (StatusPageData and its subclasses).
        public const string REG_ENCRYPT_BASEKEY = "Encrypt";
        /// <summary>
        /// Each base key names a wizard and is followed by the name of the value that wizard keeps.
        /// </summary>
        public const string REG_ENCRYPTTODISC_BASEKEY = "EncryptToDisc";
        public const string REG_ENCRYPTMAIL_BASEKEY = "EncryptMail";
        public const string REG_DECRYPT_BASEKEY = "Decrypt";
        public const string REG_DELETEFILE_BASEKEY = "DeleteFile";
        public const string REG_DECRYPT_DESTURI = "DecryptDestUri";
        public const string REG_DRIVES_EXTENDEDSEARCH = "DrivesExtendedSearch";
        public const string REG_FILELIST_SORTMETHOD = "FileListSortMethod";

        /// <summary>
        /// Each operation has a pair: a file count and a size.
        /// </summary>
        public const string REG_STATISTIC_ENCRYPTFILESCOUNT = "StatisticEncryptFilesCount";
        public const string REG_STATISTIC_ENCRYPTFILESSIZE = "StatisticEncryptFilesSize";
        public const string REG_STATISTIC_DELETEFILESCOUNT = "StatisticDeleteFilesCount";
        public const string REG_STATISTIC_DELETEFILESSIZE = "StatisticDeleteFilesSize";
        public const string REG_STATISTIC_MAILFILESCOUNT = "StatisticMailFilesCount";
        public const string REG_STATISTIC_MAILFILESSIZE = "StatisticMailFilesSize";
        public const string REG_STATISTIC_BURNFILESCOUNT = "StatisticBurnFilesCount";
        public const string REG_STATISTIC_BURNFILESSIZE = "StatisticBurnFilesSize";
        public const string REG_STATISTIC_DECRYPTFILESCOUNT = "StatisticDecryptFilesCount";
        public const string REG_STATISTIC_DECRYPTFILESSIZE = "StatisticDecryptFilesSize";
        /// <summary>
        /// Scanning and cleaning each have a single value instead of a count/size pair.
        /// </summary>
        public const string REG_STATISTIC_SCANSYSTEM = "StatisticScanSystem";
        public const string REG_STATISTIC_CLEANSYSTEM = "StatisticCleanSystem";

        // Help topics (PPApp.ShowHelp); a wizard's topic is its prefix and the page's topic.
        public const string HelpIDWelcome = "welcome";
        /// <summary>
        /// Used as the page part of a topic, e.g. HelpIDPrefixEncryptWizard + HelpIDDestinationPage
        /// gives "encrypt_destination".
        /// </summary>
        public const string HelpIDDestinationPage = "destination";
        public const string HelpIDDriveSelectionPage = "driveselection";
        /// <summary>
        /// Each prefix ends with an underscore, so the page topic can be appended directly.
        /// </summary>
        public const string HelpIDPrefixEncryptWizard = "encrypt_";
        public const string HelpIDPrefixEncryptBurnWizard = "encryptburn_";
        public const string HelpIDPrefixEncryptMailWizard = "encryptmail_";
        public const string HelpIDPrefixDecryptWizard = "decrypt_";
        public const string HelpIDPrefixDeleteWizard = "delete_";
        public const string HelpIDCleanSystem = "cleansystem";

        /// <summary>
        /// Name of the key file in the root of a security key drive.
        /// </summary>
        public const string PasswordFilename = "privacyprotector.key";

        /// <summary>
        /// A limit on the number of items in a list view.
        /// </summary>
        public const int MaximumItemsInListview = 1000;

        /// <summary>
        /// The two ways a list can be shown.
        /// </summary>
        public enum VIEWSTATE
        {
            Details,
            Tile
        }

        /// <summary>
        /// The two ways sorting can compare names.
        /// </summary>
        public enum nCompareModes
        {
            COMPARE_ALPHANUMERIC,
            COMPARE_NUMERIC
        }
    }
}

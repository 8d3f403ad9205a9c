/*
 * Keeps running per-activity totals of file counts and, for file operations, data sizes, stored
 * through PPApp.Instance.LoadInt64 and StoreInt64 under key names taken from Globals. The class
 * has no fields, so every instance reads and writes the same stored totals. UpdateStatistic adds
 * to the stored values, ResetStatistic sets positive values back to zero, and HasStatistics and
 * the getters read them for display. GetStatisticTypeDescription supplies the label for each type.
 */
using System;
using PrivacyProtector.classes;
using Ash_Lang2.Interop;
using PrivacyProtector.Interop.classes;
using System.Windows.Controls;
using System.Windows;
using PrivacyProtector;

namespace PrivacyProtector.wizard.classes
{
    public class StatisticsManager
    {
        /// <summary>
        /// Values are stored under the key names chosen in GetFileCountKey and GetDataSizeKey, not
        /// under these numbers, so the order here does not affect stored data.
        /// </summary>
        public enum StatisticType
        {
            st_decrypt_files,
            st_encrypt_files,
            st_delete_files,
            st_mail_files,
            st_burn_files,
            st_scan_system,
            st_clean_system
        }

        /// <summary>
        /// Loads with default -1 and writes only where the stored value is positive, so keys that
        /// are absent or already zero are left untouched.
        /// </summary>
        public void ResetStatistic()
        {
            foreach (StatisticType type in Enum.GetValues(typeof(StatisticType)))
            {
                string fileCountKey = GetFileCountKey(type);
                if (PPApp.Instance.LoadInt64(fileCountKey, -1) > 0)
                {
                    PPApp.Instance.StoreInt64(fileCountKey, 0);
                }

                string dataSizeKey = GetDataSizeKey(type);
                if (PPApp.Instance.LoadInt64(dataSizeKey, -1) > 0)
                {
                    PPApp.Instance.StoreInt64(dataSizeKey, 0);
                }
            }
        }

        /// <summary>
        /// Looks only at file counts, not data sizes, and returns true at the first positive count.
        /// </summary>
        public bool HasStatistics()
        {
            foreach (StatisticType type in Enum.GetValues(typeof(StatisticType)))
            {
                string fileCountKey = GetFileCountKey(type);
                if (PPApp.Instance.LoadInt64(fileCountKey, 0) > 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A type that was never recorded reads as 0.
        /// </summary>
        public long GetFileCountValue(StatisticType type)
        {
            string key = GetFileCountKey(type);
            return PPApp.Instance.LoadInt64(key, 0);
        }

        /// <summary>
        /// Maps the five file menu commands to their statistic types; any other command, including
        /// scan or clean, returns -1, which is distinct from 0 for a type that was never recorded.
        /// </summary>
        public long GetDataSizeValue(MainCommands command)
        {
            switch (command)
            {
                case MainCommands.menu_decrypt:
                    return GetDataSizeValue(StatisticType.st_decrypt_files);

                case MainCommands.menu_encrypt:
                    return GetDataSizeValue(StatisticType.st_encrypt_files);

                case MainCommands.menu_deletefile:
                    return GetDataSizeValue(StatisticType.st_delete_files);

                case MainCommands.menu_encryptmail:
                    return GetDataSizeValue(StatisticType.st_mail_files);

                case MainCommands.menu_encrypttodisc:
                    return GetDataSizeValue(StatisticType.st_burn_files);
            }

            return -1;
        }

        public long GetDataSizeValue(StatisticType type)
        {
            string key = GetDataSizeKey(type);
            return PPApp.Instance.LoadInt64(key, 0);
        }

        /// <summary>
        /// Each label is looked up by a language key paired with an English default text; null is
        /// returned only for a value outside the enum.
        /// </summary>
        public string GetStatisticTypeDescription(StatisticType type)
        {
            switch (type)
            {
                case StatisticType.st_encrypt_files:
                    return Lang._("PrivacyProtector.Statistics.EncryptFiles.Count", "Encrypted files");

                case StatisticType.st_delete_files:
                    return Lang._("PrivacyProtector.Statistics.DeleteFiles.Count", "Deleted files");

                case StatisticType.st_mail_files:
                    return Lang._("PrivacyProtector.Statistics.MailedFiles.Count", "Files sent via mail");

                case StatisticType.st_burn_files:
                    return Lang._("PrivacyProtector.Statistics.BurnedFiles.Count", "Burned files to disc");

                case StatisticType.st_scan_system:
                    return Lang._("PrivacyProtector.Statistics.FoundPrivacyViolations.Count", "Detected violations of privacy");

                case StatisticType.st_clean_system:
                    return Lang._("PrivacyProtector.Statistics.CleanedPrivacyViolations.Count", "Removed privacy violations");

                case StatisticType.st_decrypt_files:
                    return Lang._("PrivacyProtector.Statistics.DecryptedFiles.Count", "Decrypted files");

            }

            return null;
        }

        //######################################################################

        private string GetFileCountKey(StatisticType type)
        {
            // Every enum value has a case here, so the empty key is returned only for a value
            // outside the enum.
            string key = "";
            switch (type)
            {
                case StatisticType.st_encrypt_files:
                    key = Globals.REG_STATISTIC_ENCRYPTFILESCOUNT;
                    break;

                case StatisticType.st_delete_files:
                    key = Globals.REG_STATISTIC_DELETEFILESCOUNT;
                    break;

                case StatisticType.st_mail_files:
                    key = Globals.REG_STATISTIC_MAILFILESCOUNT;
                    break;

                case StatisticType.st_burn_files:
                    key = Globals.REG_STATISTIC_BURNFILESCOUNT;
                    break;

                case StatisticType.st_scan_system:
                    key = Globals.REG_STATISTIC_SCANSYSTEM;
                    break;

                case StatisticType.st_clean_system:
                    key = Globals.REG_STATISTIC_CLEANSYSTEM;
                    break;

                case StatisticType.st_decrypt_files:
                    key = Globals.REG_STATISTIC_DECRYPTFILESCOUNT;
                    break;

            }

            return key;
        }

        //######################################################################

        private string GetDataSizeKey(StatisticType type)
        {
            // Scan and clean have no case, so they get an empty key and UpdateStatistic stores no
            // data size for them.
            string key = "";
            switch (type)
            {
                case StatisticType.st_encrypt_files:
                    key = Globals.REG_STATISTIC_ENCRYPTFILESSIZE;
                    break;

                case StatisticType.st_delete_files:
                    key = Globals.REG_STATISTIC_DELETEFILESSIZE;
                    break;

                case StatisticType.st_mail_files:
                    key = Globals.REG_STATISTIC_MAILFILESSIZE;
                    break;

                case StatisticType.st_burn_files:
                    key = Globals.REG_STATISTIC_BURNFILESSIZE;
                    break;

                case StatisticType.st_decrypt_files:
                    key = Globals.REG_STATISTIC_DECRYPTFILESSIZE;
                    break;
            }

            return key;
        }

        //######################################################################

        public void UpdateStatistic(StatisticType type, int nFileCount, long nDataSize)
        {
            string fileCountKey = GetFileCountKey(type);
            string dataSizeKey = GetDataSizeKey(type);

            // An empty key means the type has no such total, so that half of the update is
            // skipped.
            if (fileCountKey.Length > 0)
            {
                long nCurrFileCount = PPApp.Instance.LoadInt64(fileCountKey, 0);
                nCurrFileCount += nFileCount;
                PPApp.Instance.StoreInt64(fileCountKey, nCurrFileCount);
            }

            // Skipped for scan and clean, whose data-size key is empty, so any size passed for
            // them is not stored.
            if (dataSizeKey.Length > 0)
            {
                long nCurrDataSize = PPApp.Instance.LoadInt64(dataSizeKey, 0);
                nCurrDataSize += nDataSize;
                PPApp.Instance.StoreInt64(dataSizeKey, nCurrDataSize);
            }
        }
    }
}

using System;
using System.Globalization;

namespace PrivacyProtector.classes.utils
{
    /// <summary>
    /// Formatting and resource helpers shared by the pages and controls.
    /// </summary>
    public static class common
    {
        private static readonly string[] s_Units = { "Bytes", "KB", "MB", "GB", "TB" };

        /// <summary>
        /// Splits a byte count into a number and its unit, in steps of 1024: 1536 gives "1.5" and
        /// "KB". Negative counts keep their sign.
        /// </summary>
        public static void bytesToDisplayData(long bytes, ref string value, ref string unit)
        {
            double dValue = Math.Abs((double)bytes);
            int nUnit = 0;
            while (dValue >= 1024 && nUnit < s_Units.Length - 1)
            {
                dValue /= 1024;
                ++nUnit;
            }
            value = (bytes < 0 ? "-" : "") + dValue.ToString(nUnit == 0 ? "0" : "0.##", CultureInfo.CurrentCulture);
            unit = s_Units[nUnit];
        }

        /// <summary>
        /// Capacity of a disc as shown in the drive list, e.g. "4.38 GB".
        /// </summary>
        public static string signedBytesDiscTypeToString(long bytes, Adav2.Interop.Types.MediumType discType)
        {
            string value = "", unit = "";
            bytesToDisplayData(bytes, ref value, ref unit);
            return value + " " + unit;
        }

        /// <summary>
        /// Relative URI of an image in the program's Resources folder.
        /// </summary>
        public static string getResourceUriDpiDependent(string fileName)
        {
            return "/PrivacyProtector;component/Resources/" + fileName;
        }

        /// <summary>
        /// Common's folder-tree rule: ordinal comparison, a null uri or scheme gives false.
        /// </summary>
        public static bool uriHasScheme(Peru.Uri uri, string scheme)
        {
            return Common.FilesystemTreeview.utils.uriHasScheme(uri, scheme);
        }
    }
}

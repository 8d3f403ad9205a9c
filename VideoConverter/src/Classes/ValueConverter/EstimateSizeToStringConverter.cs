/*
 * A binding converter that shows an estimated file size in whole bytes, KB or MB, stepping by
 * 1024, and shows the "estimating..." text while no positive size is known.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Ash_Lang2.Interop;

namespace VideoConverter.Classes.ValueConverter
{
    internal class EstimateSizeToStringConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                // Null and non-positive sizes use the estimating text key of the seconds-to-time
                // converter, so both converters show the same wording.
                return Lang._("VideoConverter.Valueconveter.SecondsToDisplayTimeConverter.estimating",
                               "estimating...");
            }
            // The unboxing cast requires a boxed long; a boxed int throws here.
            var lValue = (long) value;
            if (lValue > 0)
            {
                // Integer division truncates: 1023 stays in bytes, 1536 shows as 1 KB, and
                // 5,000,000 gives 4882 KB and therefore 4 MB. MB is the largest unit, so bigger
                // sizes keep counting in MB.
                if (lValue/1024 == 0)
                {
                    return
                    Lang._("VideoConverter.Valueconveter.EstimateSizeToStringConverter.SizeBytes",
                            "%SIZE% Bytes").Replace("%SIZE%", lValue.ToString());
                }
                long lValueKb = lValue/1024;
                if (lValueKb/1024 == 0)
                {
                    return
                    Lang._("VideoConverter.Valueconveter.EstimateSizeToStringConverter.SizeKB",
                            "%SIZE% KB").Replace("%SIZE%", lValueKb.ToString());
                }
                long lValueMb = lValueKb/1024;
                return Lang._("VideoConverter.Valueconveter.EstimateSizeToStringConverter.SizeMB",
                               "%SIZE% MB").Replace("%SIZE%", lValueMb.ToString());
            }
            return Lang._("VideoConverter.Valueconveter.SecondsToDisplayTimeConverter.estimating",
                           "estimating...");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}

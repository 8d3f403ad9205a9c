using System;
using System.Windows.Data;

namespace VideoConverter.Classes.ValueConverter
{
    /// <summary>
    /// This converter takes the quality progress of the format profile and returns if a warning message should be shown
    /// </summary>
    public class QualityProgressToOpacityConverter : IValueConverter
    {
        /// <summary>
        /// Returns 0 for null, 0.5 for a quality of exactly zero, and 1.0 for everything else.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if(value == null)
            {
                return 0.0;
            }

            // The value must be a boxed double; an int or float makes this unboxing throw.
            double quality = (double)value;

            if(quality == 0.0)
            {
                return 0.5;
            }

            return 1.0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

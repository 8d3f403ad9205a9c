/*
 * A binding converter that maps an encoder phase to a localized status label such as "Encoding" or
 * "Waiting ..."; a phase without a branch shows as an empty string.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Ash_Lang2.Interop;
using static VideoConverter.Enumerations.EncoderPhases;

namespace VideoConverter.Classes.ValueConverter
{
    public class EncoderPhaseToDisplayConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The unboxing cast needs a boxed EncoderPhase; null or a value of another type throws
            // here instead of getting a fallback text.
            var phase = (EncoderPhase) value;
            // Each branch is an independent equality test, so the order of the branches does not
            // change the result.
            if (phase == EncoderPhase.Encoding)
            {
                return Lang._("VideoConverter.Valueconveter.EncoderPhaseToDisplayConverter.Encoding",
                               "Encoding");
            }
            if (phase == EncoderPhase.Burning)
            {
                return Lang._("VideoConverter.Valueconveter.EncoderPhaseToDisplayConverter.Burning",
                               "Burning");
            }
            if (phase == EncoderPhase.Erase)
            {
                return Lang._("VideoConverter.Valueconveter.EncoderPhaseToDisplayConverter.Erase",
                               "Erasing");
            }
            if (phase == EncoderPhase.Waiting)
            {
                return Lang._("VideoConverter.Valueconveter.EncoderPhaseToDisplayConverter.Waiting",
                               "Waiting ...");
            }
            if (phase == EncoderPhase.Uploading)
            {
                return Lang._("VideoConverter.Valueconveter.EncoderPhaseToDisplayConverter.Uploading",
                               "Uploading ...");
            }
            return "";
        }

        /// <summary>
        /// Only the forward direction is supported; writing back throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}

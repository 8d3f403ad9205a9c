/*
 * Turns a duration in seconds into coarse, localized display text for one-way bindings. A missing
 * value, a non-double value or a value under 0.01 all show the estimating text. Other values fall
 * into these buckets: under a minute, under three minutes, whole minutes under an hour, and hours
 * plus minutes. The %MINUTES% and %HOURS% placeholders are replaced after the text lookup.
 */
using System;
using System.Linq;
using System.Windows.Data;
using Ash_Lang2.Interop;

namespace VideoConverter.Classes.ValueConverter
{
	class SecondsToDisplayTimeConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value == null)
			{
                return Lang._("VideoConverter.Valueconveter.SecondsToDisplayTimeConverter.estimating", "estimating..."); 
			}

			Type valueInstanceType = value.GetType();
			// The type check is exact, so a boxed int or float also shows the estimating text
			// instead of being converted.
			if (valueInstanceType != typeof(double))
			{
                return Lang._("VideoConverter.Valueconveter.SecondsToDisplayTimeConverter.estimating", "estimating...");
			}

			double seconds = (double)value;
			if (seconds < 0.01)
			{
                return Lang._("VideoConverter.Valueconveter.SecondsToDisplayTimeConverter.estimating", "estimating...");
			}

			// less than a minute
			if (seconds < 60)
			{
                return Lang._("VideoConverter.Valueconveter.SecondsToDisplayTimeConverter.lessThanAMinute", "less than a minute");
			}

			// from 1 ~ 3 minutes
			if (seconds < 180)
			{
                return Lang._("VideoConverter.Valueconveter.SecondsToDisplayTimeConverter.fewMinute", "a few minutes"); 
			}

			// less than an hour
			if (seconds < 60 * 60)
			{
				// Truncates toward zero. Example: 3599 s gives 59 minutes.
				int minutes = (int)(seconds / 60);
                return Lang._("VideoConverter.Valueconveter.SecondsToDisplayTimeConverter.minutes", "%MINUTES% minutes").Replace("%MINUTES%", minutes.ToString());
			}

			// Example: 7260 s gives hour = 2 and minute = (7260 - 7200) / 60 = 1.
			int hour = (int)((seconds / 60) / 60);
			int minute = (int)((seconds - hour * 60 * 60) / 60);
            string timeString = string.Empty;

            // Here seconds is at least 3600, so hour is at least 1. A minute value of 0 or 1
            // selects the "and a minute" template.
            if (hour >= 1 && minute <= 1)
            {
                timeString = Lang._("VideoConverter.Valueconveter.SecondsToDisplayTimeConverter.hoursminute", "%HOURS% hours and a minute");
            }
            else
            {
                timeString = Lang._("VideoConverter.Valueconveter.SecondsToDisplayTimeConverter.hoursminutes", "%HOURS% hours and %MINUTES% minutes");
            }

            return timeString.Replace("%HOURS%", hour.ToString()).Replace("%MINUTES%", minute.ToString());
		}

		/// <summary>
		/// Conversion goes one way only; a two-way binding that writes back reaches this throw.
		/// </summary>
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}

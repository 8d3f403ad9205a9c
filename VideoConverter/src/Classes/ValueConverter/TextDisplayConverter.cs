/*
 * Inserts a non-empty string into a template passed as the converter parameter. Null or empty
 * input gives null. Without a string parameter the template is "%VALUE%", so the text passes
 * through unchanged. Example: parameter "(%VALUE%)" with "abc" gives "(abc)".
 */
using System;
using System.Windows.Data;

namespace VideoConverter.Classes.ValueConverter
{
	[ValueConversion(typeof(string), typeof(string))]
	public class TextDisplayConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			string text = value as string;
			if (text == null || text.Length <= 0)
			{
				return null;
			}

			string template = parameter as string;
			if (template == null || template.Length < 0)
			{
				template = "%VALUE%";
			}

			// Every occurrence of %VALUE% is replaced. A template without the placeholder is
			// returned as it is.
			text = template.Replace("%VALUE%", text);

			return text;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}

/*
 * One-way multi-value converter that multiplies a ratio by a width. Both values are parsed from
 * their string form, and if either does not parse the result is 0.
 */
#region using directives
using System;
using System.Windows.Data;
using System.Windows;
#endregion

namespace Galrilix.DataService.Converters {
	public class RelativeWidthConverter : IMultiValueConverter {
		public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
			double ratio;
			if(!double.TryParse(values[0].ToString(), out ratio))
				return 0;
			
			double width;
			if (!double.TryParse(values[1].ToString(), out width))
				return 0;

			// Example: values 0.25 and 400 give 100.
			return ratio * width;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture) {
			throw new NotSupportedException();
		}
	}
}

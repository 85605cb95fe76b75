#region using directives
using System;
using System.Windows.Data;
using System.Windows;
#endregion

namespace Galrilix.DataService.Converters {
	public class RelativeWidthConverter : IMultiValueConverter {
		/// <summary>
		/// Returns the product of the first two values, so 0.25 and 400 give 100. If either value
		/// fails to parse in the current culture, the result is 0.
		/// </summary>
		public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
			double val0;
			if(!double.TryParse(values[0].ToString(), out val0))
				return 0;
			
			double val1;
			if (!double.TryParse(values[1].ToString(), out val1))
				return 0;

			return val0 * val1;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture) {
			throw new NotSupportedException();
		}
	}
}

/*
 * One-way converter that shows a bool as the localized yes or no word from the resources. The
 * value must be a bool, and converting back throws NotSupportedException.
 */
#region using directives
using System;
using System.Windows.Data;
using Galrilix.DataService.Properties;
#endregion

namespace Galrilix.DataService.Converters {
	public class BoolTextConverter : IValueConverter {
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
			return (bool)value ? Properties.Resources.YesWord : Properties.Resources.NoWord;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
			throw new NotSupportedException();
		}
	}

}

/*
 * One-way converter that maps an EntitySetProcState to the resource path of its status image. It
 * returns the path as a string, not a loaded image. Processing, Done, Partial and Fault each have
 * their own picture, and any other state gets the gray dot. The value must be an
 * EntitySetProcState.
 */
#region using directives
using System;
using System.Windows.Data;
using GarreLix.RDB.Data.MembershipPlus;
#endregion

namespace Galrilix.DataService.Converters {
	public class StatusImagaeConverter : IValueConverter {
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
			string srcimg;
			var state = (EntitySetProcState)value;

			switch (state) {
				case EntitySetProcState.Processing:
					srcimg = "/ServiceDataSync;component/Images/green-dot.jpg"; break;
				case EntitySetProcState.Done:
					srcimg = "/ServiceDataSync;component/Images/checked.jpg"; break;
				case EntitySetProcState.Partial:
					srcimg = "/ServiceDataSync;component/Images/incomplete.jpg"; break;
				case EntitySetProcState.Fault:
					srcimg = "/ServiceDataSync;component/Images/cross.jpg"; break;
				default:
					srcimg = "/ServiceDataSync;component/Images/gray-dot.jpg"; break;
			}

			return srcimg;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
			throw new NotSupportedException();
		}
	}
}

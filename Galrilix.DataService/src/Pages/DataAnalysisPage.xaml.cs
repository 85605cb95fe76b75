/*
 * Code-behind for the analysis page. When the page loads, it binds LayoutRoot to the shared
 * SyncContext.Current.
 */
#region using directives
using System.Windows;
using System.Windows.Controls;
using Galrilix.DataService.ViewModels;
#endregion

namespace Galrilix.DataService.Pages {
	public partial class DataAnalysisPage : Page {
		public DataAnalysisPage() {
			// Required to initialize variables
			InitializeComponent();
		}

		#region EventTable
		private void OnLoaded(object sender, RoutedEventArgs e) {
			LayoutRoot.DataContext = SyncContext.Current;
		}

		private void OnUnloaded(object sender, System.Windows.RoutedEventArgs e) {
		}
		#endregion

	}
}

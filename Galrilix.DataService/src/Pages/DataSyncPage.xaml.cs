/*
 * Runs a data sync from a page button against the shared SyncContext: setup on the UI thread, the
 * source walker on a worker task, then shutdown on the UI thread with an error box if the task
 * faulted.
 */
#region using directives
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Galrilix.DataService.ViewModels;
using Microsoft.Win32;
#endregion

namespace Galrilix.DataService.Pages {
	public partial class DataSyncPage : Page {
		public DataSyncPage() {
			// Required to initialize variables
			InitializeComponent();
		}

		#region EventTable
		private void OnLoaded(object sender, RoutedEventArgs e) {
			LayoutRoot.DataContext = SyncContext.Current;
		}

		private void OnUnloaded(object sender, System.Windows.RoutedEventArgs e) {
		}

		private bool IsProcessing = false;
		private void OnSyncData(object sender, RoutedEventArgs e) {
			// A click while a sync is running is ignored; the flag is cleared only in the
			// continuation below.
			if (IsProcessing)
				return;

			IsProcessing = true;
			Cursor = Cursors.Wait;
			// Setup finishes on the UI thread before the worker starts.
			SyncContext.Current.SetupSyncProc();
			Task.Factory.StartNew(() => SyncContext.Current.SourceWalker.StartProcess())
				.ContinueWith((task) => Dispatcher.Invoke(() => {
					SyncContext.Current.ShutdownSyncProc();
					Cursor = Cursors.Arrow;
					IsProcessing = false;
					if (task.IsFaulted)
						MessageBox.Show(task.Exception.GetBaseException().Message, "Sync failed", MessageBoxButton.OK, MessageBoxImage.Error);
				})
			);
		}
		#endregion
	}
}

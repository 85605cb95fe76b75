/*
 * Code-behind for the indexing page. It binds to SyncContext.Current and builds Lucene indices on
 * a background task.
 */
#region using directives
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Galrilix.DataService.ViewModels;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Util;
#endregion

namespace Galrilix.DataService.Pages {
	public partial class DataIndexingPage : Page {
		public DataIndexingPage() {
			// Required to initialize variables
			InitializeComponent();
		}

		#region EventTable
		private void OnLoaded(object sender, RoutedEventArgs e) {
			LayoutRoot.DataContext = SyncContext.Current;
		}

		/// <summary>
		/// Read and written only on the UI thread. It stops a second click from starting another
		/// run until the continuation clears it.
		/// </summary>
		private bool IsProcessing = false;
		private void OnBuildDataIndices(object sender, RoutedEventArgs e) {
			if (IsProcessing)
				return;
			IsProcessing = true;
			Cursor = Cursors.Wait;
			// Prepared before the task starts, so the background work finds the indexer ready.
			SyncContext.Current.SetupIndexingProc();
			Task.Factory.StartNew(() => {
				SyncContext.Current.SourceIndexer.StartProcess(
					SyncContext.Current.IndexSource.IndexOutpuDir,
					new StandardAnalyzer(Lucene.Net.Util.LuceneVersion.LUCENE_30),
					SyncContext.Current.IndexSource.BuildNewIndices);
			}).ContinueWith((task) => Dispatcher.Invoke(() => {
				SyncContext.Current.ShutdownIndexProc();
				Cursor = Cursors.Arrow;
				IsProcessing = false;
				if (task.IsFaulted)
					MessageBox.Show(task.Exception.GetBaseException().Message, "Indexing failed", MessageBoxButton.OK, MessageBoxImage.Error);
			})
			);
		}
		#endregion
	}
}

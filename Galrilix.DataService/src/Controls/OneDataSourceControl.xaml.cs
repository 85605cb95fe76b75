/*
 * Code-behind that lets the user pick the index output folder with a Windows Forms folder dialog.
 * The dialog opens at the current IndexOutpuDir, and on OK the choice is stored back with exactly
 * one trailing backslash. It expects DataContext to be a SyncContext.
 */
#region using directives
using System;
using System.Windows.Controls;
using System.Windows.Markup;
using GarreLix;
using Galrilix.DataService.ViewModels;
using System.Windows.Forms;
#endregion

namespace Galrilix.DataService.Controls {
	public partial class OneDataSourceControl : System.Windows.Controls.UserControl {
		public OneDataSourceControl() {
			// Required to initialize variables
			InitializeComponent();
		}

		private void OnSelectFolder(object sender, System.Windows.RoutedEventArgs e) {
			SyncContext syncCtx = DataContext as SyncContext;

			FolderBrowserDialog dialog = new FolderBrowserDialog();
			dialog.ShowNewFolderButton = true;
			dialog.SelectedPath = syncCtx.IndexSource.IndexOutpuDir;

			DialogResult result = dialog.ShowDialog();
			if (result == System.Windows.Forms.DialogResult.OK) {
				// Example: D:\idx\ and D:\idx both become D:\idx\.
				syncCtx.IndexSource.IndexOutpuDir = dialog.SelectedPath.TrimEnd('\\') + "\\";
			}
		}
	}
}

/*
 * Code-behind for the data sources control. Double-clicking the SyncOnes list sets SelectedIndex
 * to -1, which leaves no item selected.
 */
#region using directives
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Input;
using GarreLix;
using Galrilix.DataService.ViewModels;
#endregion

namespace Galrilix.DataService.Controls {
	public partial class DataSourcesControl : UserControl {
		public DataSourcesControl() {
			// Required to initialize variables
			InitializeComponent();
		}

		private void SyncOnes_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
			// Clears the current selection
			this.SyncOnes.SelectedIndex = -1;
		}
	}
}

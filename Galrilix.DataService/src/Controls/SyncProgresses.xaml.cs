/*
 * Code-behind for the sync progress list control; it does nothing beyond loading its XAML content.
 */
#region using directives
using System.Windows.Controls;
using System.Windows.Markup;
using GarreLix;
using Galrilix.DataService.ViewModels;
#endregion

namespace Galrilix.DataService.Controls {
	public partial class SyncProgresses : UserControl {
		public SyncProgresses() {
			// Required to initialize variables
			InitializeComponent();
		}
	}
}

/*
 * Code-behind for the per-set progress control, which only loads its XAML content.
 */
#region using directives

using System.Windows.Controls;
using System.Windows.Markup;
#endregion

namespace Galrilix.DataService.Controls {
	public partial class SetProgress : UserControl {
		public SetProgress() {
			// Required to initialize variables
			InitializeComponent();
		}
	}
}

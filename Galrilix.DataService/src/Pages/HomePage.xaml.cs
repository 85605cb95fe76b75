/*
 * Code-behind for the home page, which only loads its XAML content.
 */
#region using directives
using System.Windows.Controls;
using System.Windows.Markup;
#endregion

namespace Galrilix.DataService.Pages {
	public partial class HomePage : Page {
		public HomePage() {
			// Required to initialize variables
			InitializeComponent();
		}
	}
}

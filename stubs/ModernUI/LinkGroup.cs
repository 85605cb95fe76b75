// Stands in for the FirstFloor ModernUI library, which isn't served: a named group of links.
using System.Collections.ObjectModel;

namespace FirstFloor.ModernUI.Windows.Controls
{
    public class LinkGroup
    {
        public string DisplayName { get; set; }
        public ObservableCollection<Link> Links { get; } = new ObservableCollection<Link>();
    }
}

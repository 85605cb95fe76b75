// Stands in for the FirstFloor ModernUI library, which isn't served: a window that lists its
// link groups as a menu of buttons and opens the chosen link's page in a frame.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

[assembly: System.Windows.Markup.XmlnsDefinition("http://firstfloorsoftware.com/ModernUI", "FirstFloor.ModernUI.Windows.Controls")]

namespace FirstFloor.ModernUI.Windows.Controls
{
    public class ModernWindow : Window
    {
        readonly StackPanel menu = new StackPanel { Orientation = Orientation.Horizontal };
        readonly Frame frame = new Frame { NavigationUIVisibility = NavigationUIVisibility.Hidden };

        public ModernWindow()
        {
            var root = new DockPanel();
            DockPanel.SetDock(menu, Dock.Top);
            root.Children.Add(menu);
            root.Children.Add(frame);
            Content = root;
            Loaded += (s, e) => ShowLinks();
        }

        public ObservableCollection<LinkGroup> MenuLinkGroups { get; } = new ObservableCollection<LinkGroup>();

        /// <summary>
        /// The menu is built only once, when the window loads, so groups or links added afterwards
        /// do not show here, whereas the library's menu follows changes to its collections.
        /// </summary>
        void ShowLinks()
        {
            menu.Children.Clear();
            foreach (var group in MenuLinkGroups)
            {
                menu.Children.Add(new TextBlock { Text = group.DisplayName, Margin = new Thickness(8, 4, 4, 4), FontWeight = FontWeights.Bold });
                foreach (var link in group.Links)
                {
                    var button = new Button { Content = link.DisplayName, Margin = new Thickness(2) };
                    button.Click += (s, e) => frame.Source = link.Source;
                    menu.Children.Add(button);
                    if (frame.Source == null) frame.Source = link.Source;
                }
            }
        }
    }
}

// Stands in for the FirstFloor ModernUI library, which isn't served: a named link to a page.
using System;

namespace FirstFloor.ModernUI.Windows.Controls
{
    public class Link
    {
        public string DisplayName { get; set; }
        public Uri Source { get; set; }
    }
}

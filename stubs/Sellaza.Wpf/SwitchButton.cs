// Stand-in for the maker's Sellaza.Wpf control library, compiled only: the on/off switch of the
// main menu is a plain toggle button.
using System.Windows.Controls.Primitives;

namespace Sellaza.Wpf.SwitchButton
{
    public class SwitchButton : ToggleButton
    {
    }
}

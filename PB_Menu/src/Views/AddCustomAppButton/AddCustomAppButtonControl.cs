using System.Windows;
using System.Windows.Controls;

namespace PB_Menu.Views.AddCustomAppButton
{
    /// <summary>
    /// The button that adds a custom application; it runs Command.
    /// </summary>
    public class AddCustomAppButtonControl : Button
    {
        public AddCustomAppButtonControl()
        {
            Content = "+ Add custom application";
            HorizontalContentAlignment = HorizontalAlignment.Left;
            Padding = new Thickness(8, 4, 8, 4);
        }
    }
}

/*
 * Gives the menu button four dependency properties, for header text, icon image, command and
 * command parameter, so the control's XAML and its users can bind them; the CLR properties only
 * read and write the registered values.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace PB_Menu.Views.MenuItemButton
{
    /// <summary>
    /// A menu button with an icon and a header that runs Command.
    /// </summary>
    public partial class MenuItemButtonControl
    {
        /// <summary>
        /// Registered without metadata, so each property defaults to null and has no change
        /// callback.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register(nameof(Header), typeof(string), typeof(MenuItemButtonControl));
        public static readonly DependencyProperty IconImageProperty =
            DependencyProperty.Register(nameof(IconImage), typeof(ImageSource), typeof(MenuItemButtonControl));
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register(nameof(Command), typeof(ICommand), typeof(MenuItemButtonControl));
        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.Register(nameof(CommandParameter), typeof(object), typeof(MenuItemButtonControl));

        public MenuItemButtonControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The wrappers must stay plain GetValue and SetValue calls, because WPF bindings and XAML
        /// set the dependency property directly and never run wrapper code.
        /// </summary>
        public string Header { get => (string)GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public ImageSource IconImage { get => (ImageSource)GetValue(IconImageProperty); set => SetValue(IconImageProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
    }
}

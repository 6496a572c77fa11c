using System.Windows;
using System.Windows.Input;

namespace PB_Menu.Views.AddCustomAppButton
{
    /// <summary>
    /// The button that adds a custom application; it runs Command.
    /// </summary>
    public partial class AddCustomAppButtonControl
    {
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register(nameof(Command), typeof(ICommand), typeof(AddCustomAppButtonControl));
        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.Register(nameof(CommandParameter), typeof(object), typeof(AddCustomAppButtonControl));

        public AddCustomAppButtonControl()
        {
            InitializeComponent();
        }

        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
    }
}

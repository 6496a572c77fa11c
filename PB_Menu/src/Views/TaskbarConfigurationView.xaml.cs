/*
 * While active, fills the choice box from the view model's Choices one way and binds its selected
 * item two ways to IsEnabled, so picking a choice writes back to the view model.
 */
using System.Reactive.Disposables;
using PB_Menu.ViewModels;
using ReactiveUI;

namespace PB_Menu.Views
{
    /// <summary>
    /// The On/Off choice of the taskbar upon start.
    /// </summary>
    public partial class TaskbarConfigurationView : ReactiveUserControl<TaskbarConfigurationViewModel>
    {
        public TaskbarConfigurationView()
        {
            InitializeComponent();
            this.WhenActivated(d =>
            {
                this.OneWayBind(ViewModel, vm => vm.Choices, v => v.ChoiceBox.ItemsSource).DisposeWith(d);
                this.Bind(ViewModel, vm => vm.IsEnabled, v => v.ChoiceBox.SelectedItem).DisposeWith(d);
            });
        }
    }
}

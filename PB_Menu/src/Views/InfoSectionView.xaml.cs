/*
 * While the view is active, binds the view model's adapter and drive line lists one way to the two
 * list controls and disposes those bindings when it deactivates.
 */
using System.Reactive.Disposables;
using PB_Menu.ViewModels;
using ReactiveUI;

namespace PB_Menu.Views
{
    /// <summary>
    /// Lists the info section's adapters and drives.
    /// </summary>
    public partial class InfoSectionView : ReactiveUserControl<InfoSectionViewModel>
    {
        public InfoSectionView()
        {
            InitializeComponent();
            this.WhenActivated(d =>
            {
                this.OneWayBind(ViewModel, vm => vm.Adapters, v => v.AdapterList.ItemsSource).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.Drives, v => v.DriveList.ItemsSource).DisposeWith(d);
            });
        }
    }
}

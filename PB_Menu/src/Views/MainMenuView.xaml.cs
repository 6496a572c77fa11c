/*
 * Wires the main menu's WPF controls to a MainMenuViewModel through ReactiveUI bindings that exist
 * only while the control is active. On activation the constructor's block links a taskbar toggle
 * and the nested info section in both directions. It also attaches one view-model command to each
 * menu button and pushes each of five custom-app slots' visibility, caption and icon from the view
 * model into its button. Every binding is registered with the activation's disposable, so
 * deactivation detaches them all and a later activation builds a fresh set. The view holds no
 * state of its own beyond what the ViewModel property supplies.
 */
using System.Reactive.Disposables;
using System.Windows;
using ReactiveUI;
using PB_Menu.ViewModels;
using System.Reactive.Linq;

namespace PB_Menu.Views
{
    /// <summary>
    /// Logic behind main menu.
    /// </summary>
    public partial class MainMenuView : ReactiveUserControl<MainMenuViewModel>
    {
        /// <summary>
        /// Called on construction.
        /// </summary>
        public MainMenuView()
        {
            // InitializeComponent creates the named XAML elements, such as TaskbarButton,
            // InfoSection and the menu buttons, that the activation block binds to, so it has to
            // run before the view can be activated.
            InitializeComponent();

            // The lambda runs each time the control is activated and collects every binding into
            // d; on deactivation ReactiveUI disposes d, which stops this view from following the
            // view model until it is activated again.
            this.WhenActivated(
                d =>
                {
                    // Two-way binding: clicking the toggle writes IsChecked back to
                    // IsTaskbarEnabled, and a change made in the view model moves the button's
                    // checked state.
                    this.Bind(
                        this.ViewModel,
                        vm => vm.IsTaskbarEnabled,
                        v => v.TaskbarButton.IsChecked)
                        .DisposeWith(d);

                    // Hands the nested view model to the InfoSection child control in both
                    // directions, so the child's own bindings run against the object held here,
                    // and replacing it on either side updates the other.
                    this.Bind(this.ViewModel,
                            vm => vm.InfoSectionViewModel,
                            view => view.InfoSection.ViewModel)
                        .DisposeWith(d);

                    // BindCommand assigns the view-model command to the button, so a click invokes
                    // it and the button's enabled state follows the command's CanExecute; the same
                    // pattern repeats below with exactly one command per button.
                    this.BindCommand(this.ViewModel,
                        v => v.PandorasBoxCommand,
                        v => v.PandorasBoxButton)
                        .DisposeWith(d);

                    this.BindCommand(this.ViewModel,
                        v => v.WidgetDesignerCommand,
                        v => v.WidgetDesignerButton)
                        .DisposeWith(d);

                    this.BindCommand(this.ViewModel,
                        v => v.ServerManagementCommand,
                        v => v.ServerManagementButton)
                        .DisposeWith(d);

                    this.BindCommand(this.ViewModel,
                        v => v.FileBrowserCommand,
                        v => v.FileExplorerButton)
                        .DisposeWith(d);

                    this.BindCommand(this.ViewModel,
                        v => v.TaskManagerCommand,
                        v => v.TaskManagerButton)
                        .DisposeWith(d);

                    this.BindCommand(this.ViewModel,
                        v => v.SettingsCommand,
                        v => v.SettingsButton)
                        .DisposeWith(d);

                    this.BindCommand(this.ViewModel,
                        v => v.HelpCommand,
                        v => v.HelpButton)
                        .DisposeWith(d);

                    // Custom apps occupy five fixed slots, and each slot has its own command here
                    // plus a visibility, label and icon binding further down, so a new slot needs
                    // a named button and an entry in every group.
                    this.BindCommand(this.ViewModel,
                        v => v.CustomApp1Command,
                        v => v.CustomApp1Button)
                        .DisposeWith(d);

                    this.BindCommand(this.ViewModel,
                    v => v.CustomApp2Command,
                    v => v.CustomApp2Button)
                    .DisposeWith(d);

                    this.BindCommand(this.ViewModel,
                    v => v.CustomApp3Command,
                    v => v.CustomApp3Button)
                    .DisposeWith(d);

                    this.BindCommand(this.ViewModel,
                    v => v.CustomApp4Command,
                    v => v.CustomApp4Button)
                    .DisposeWith(d);

                    this.BindCommand(this.ViewModel,
                    v => v.CustomApp5Command,
                    v => v.CustomApp5Button)
                    .DisposeWith(d);

                    // This command is bound like the others, but whether its button is shown is
                    // decided separately by AddCustomAppButtonVisible.
                    this.BindCommand(this.ViewModel,
                        v => v.AddCustomAppCommand,
                        v => v.AddCustomAppButton)
                        .DisposeWith(d);

                    // Visibility

                    this.OneWayBind(
                        this.ViewModel, 
                        vm => vm.CustomApp1Visible,
                        v => v.CustomApp1Button.Visibility, 
                        v => v == false ? Visibility.Collapsed : Visibility.Visible)
                        .DisposeWith(d);
                    // Each visibility binding converts its flag with the lambda: false yields
                    // Collapsed, which takes no layout space, unlike Hidden, and any other value
                    // yields Visible; for example, CustomApp2Visible set to false collapses
                    // CustomApp2Button.
                    this.OneWayBind(
                        this.ViewModel, 
                        vm => vm.CustomApp2Visible,
                        v => v.CustomApp2Button.Visibility,
                        v => v == false ? Visibility.Collapsed : Visibility.Visible)
                        .DisposeWith(d);
                    this.OneWayBind(
                        this.ViewModel, 
                        vm => vm.CustomApp3Visible,
                        v => v.CustomApp3Button.Visibility,
                        v => v == false ? Visibility.Collapsed : Visibility.Visible)
                        .DisposeWith(d);
                    this.OneWayBind(
                        this.ViewModel, 
                        vm => vm.CustomApp4Visible,
                        v => v.CustomApp4Button.Visibility,
                        v => v == false ? Visibility.Collapsed : Visibility.Visible)
                        .DisposeWith(d);
                    this.OneWayBind(
                        this.ViewModel, 
                        vm => vm.CustomApp5Visible,
                        v => v.CustomApp5Button.Visibility,
                        v => v == false ? Visibility.Collapsed : Visibility.Visible)
                        .DisposeWith(d);
                    // The add button is shown or collapsed by the same rule, driven by its own
                    // flag rather than by any slot's flag.
                    this.OneWayBind(
                        this.ViewModel,
                        vm => vm.AddCustomAppButtonVisible,
                        v => v.AddCustomAppButton.Visibility,
                        v => v == false ? Visibility.Collapsed : Visibility.Visible)
                        .DisposeWith(d);

                    // Label

                    this.OneWayBind(
                        this.ViewModel,
                        vm => vm.CustomApp1.AppName,
                        v => v.CustomApp1Button.Header, 
                        v => v ?? "CustomApp1")
                        .DisposeWith(d);
                    // Labels flow one way from each slot's AppName into the button Header, and a
                    // null name falls back to the slot placeholder; for example, a null
                    // CustomApp2.AppName shows "CustomApp2".
                    this.OneWayBind(
                        this.ViewModel,
                        vm => vm.CustomApp2.AppName,
                        v => v.CustomApp2Button.Header,
                        v => v ?? "CustomApp2")
                        .DisposeWith(d);
                    this.OneWayBind(
                        this.ViewModel,
                        vm => vm.CustomApp3.AppName,
                        v => v.CustomApp3Button.Header,
                        v => v ?? "CustomApp3")
                        .DisposeWith(d);
                    this.OneWayBind(
                        this.ViewModel,
                        vm => vm.CustomApp4.AppName,
                        v => v.CustomApp4Button.Header,
                        v => v ?? "CustomApp4")
                        .DisposeWith(d);
                    this.OneWayBind(
                        this.ViewModel,
                        vm => vm.CustomApp5.AppName,
                        v => v.CustomApp5Button.Header,
                        v => v ?? "CustomApp5")
                        .DisposeWith(d);

                    // Icons

                    this.OneWayBind(
                        this.ViewModel, 
                        vm => vm.CustomApp1.Icon,
                        v => v.CustomApp1Button.IconImage)
                        .DisposeWith(d);
                    // Icons are passed straight into IconImage with no converter lambda and no
                    // fallback, unlike the labels, so the button shows whatever the slot's Icon
                    // currently holds.
                    this.OneWayBind(
                        this.ViewModel, 
                        vm => vm.CustomApp2.Icon,
                        v => v.CustomApp2Button.IconImage)
                        .DisposeWith(d);
                    this.OneWayBind(
                        this.ViewModel, 
                        vm => vm.CustomApp3.Icon,
                        v => v.CustomApp3Button.IconImage)
                        .DisposeWith(d);
                    this.OneWayBind(
                        this.ViewModel, 
                        vm => vm.CustomApp4.Icon,
                        v => v.CustomApp4Button.IconImage)
                        .DisposeWith(d);
                    this.OneWayBind(
                        this.ViewModel,
                        vm => vm.CustomApp5.Icon,
                        v => v.CustomApp5Button.IconImage)
                        .DisposeWith(d);
                });
        }
    }
}

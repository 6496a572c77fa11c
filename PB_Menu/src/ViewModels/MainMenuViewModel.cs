/*
 * View model for a launcher menu. It builds commands that start the configured applications, open
 * the help file, file browser and server tool, and run callbacks for the settings and task manager
 * views. It also keeps five custom-application slots in step with the config provider's CustomApps
 * change stream. Each slot's AppPath feeds reactive visibility flags for the slot buttons and for
 * the add button. Adding a custom app only writes the chosen file to the config; the slot view
 * models are changed solely by the CustomApps subscription. Toggling IsTaskbarEnabled shows or
 * hides the taskbar together with a test-pattern overlay, and Dispose ends the subscriptions the
 * constructor opened.
 */
using DynamicData.Binding;
using Microsoft.WindowsAPICodePack.Dialogs;
using PB_Menu.Util;
using ReactiveUI;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using static PB_Menu.Defaults;

namespace PB_Menu.ViewModels
{
    public class MainMenuViewModel : ReactiveObject, IDisposable
    {
        /// <summary>
        /// Supplies the configured application paths, the last test pattern ID and the CustomApps
        /// stream, and receives newly added custom apps.
        /// </summary>
        readonly PbMenuConfigProvider _menuConfig;
        readonly TaskbarUtil _taskbar;
        /// <summary>
        /// Backing helpers filled by ToProperty at the end of the constructor. Each reads false
        /// until its WhenAnyValue chain first emits a value.
        /// </summary>
        private readonly ObservableAsPropertyHelper<bool> _customApp1Visible;
        private readonly ObservableAsPropertyHelper<bool> _customApp2Visible;
        private readonly ObservableAsPropertyHelper<bool> _customApp3Visible;
        private readonly ObservableAsPropertyHelper<bool> _customApp4Visible;
        private readonly ObservableAsPropertyHelper<bool> _customApp5Visible;
        private readonly ObservableAsPropertyHelper<bool> _addCustomAppButtonVisible;

        public bool CustomApp1Visible => _customApp1Visible.Value;
        public bool CustomApp2Visible => _customApp2Visible.Value;
        public bool CustomApp3Visible => _customApp3Visible.Value;
        public bool CustomApp4Visible => _customApp4Visible.Value;
        public bool CustomApp5Visible => _customApp5Visible.Value;
        public bool AddCustomAppButtonVisible => _addCustomAppButtonVisible.Value;

        /// <summary>
        /// Slot 1 stays null until the CustomApps stream first reports an item whose Index matches
        /// slot 1. The other four slots follow the same pattern with their own index.
        /// </summary>
        CustomAppControlUnitViewModel? _customApp1;
        public CustomAppControlUnitViewModel? CustomApp1
        {
            get => _customApp1;
            set => this.RaiseAndSetIfChanged(ref _customApp1, value);
        }

        CustomAppControlUnitViewModel? _customApp2;
        public CustomAppControlUnitViewModel? CustomApp2
        {
            get => _customApp2;
            set => this.RaiseAndSetIfChanged(ref _customApp2, value);
        }

        CustomAppControlUnitViewModel? _customApp3;
        public CustomAppControlUnitViewModel? CustomApp3
        {
            get => _customApp3;
            set => this.RaiseAndSetIfChanged(ref _customApp3, value);
        }

        CustomAppControlUnitViewModel? _customApp4;
        public CustomAppControlUnitViewModel? CustomApp4
        {
            get => _customApp4;
            set => this.RaiseAndSetIfChanged(ref _customApp4, value);
        }

        CustomAppControlUnitViewModel? _customApp5;
        public CustomAppControlUnitViewModel? CustomApp5
        {
            get => _customApp5;
            set => this.RaiseAndSetIfChanged(ref _customApp5, value);
        }

        private readonly TestPatternService _testPatternService;
        /// <summary>
        /// Called with (1, 1) each time the taskbar is hidden through OnOffTaskBar.
        /// </summary>
        private readonly Action<int,int> _setWindowPosition;

        /// <summary>
        /// Setting this property drives OnOffTaskBar through the subscription made in the
        /// constructor.
        /// </summary>
        bool _isTaskbarEnabled;
        public bool IsTaskbarEnabled
        {
            get => _isTaskbarEnabled;
            set => this.RaiseAndSetIfChanged(ref _isTaskbarEnabled , value );
        }

        InfoSectionViewModel? _infoSectionViewModel;
        public InfoSectionViewModel? InfoSectionViewModel
        {
            get => _infoSectionViewModel;
            set => this.RaiseAndSetIfChanged(ref _infoSectionViewModel , value );
        }

        /// <summary>
        /// Runs BrowseCustomApp, which saves a file chosen in a dialog into the first empty custom
        /// slot.
        /// </summary>
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> AddCustomAppCommand { get; }
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> PandorasBoxCommand { get; }

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> WidgetDesignerCommand { get; }

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> ServerManagementCommand { get; }

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> FileBrowserCommand { get; }

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> TaskManagerCommand { get; }

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> SettingsCommand { get; }

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> HelpCommand { get; }

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> CustomApp1Command { get; }
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> CustomApp2Command { get; }
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> CustomApp3Command { get; }
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> CustomApp4Command { get; }
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> CustomApp5Command { get; }

        /// <summary>
        /// Holds the taskbar subscription and the CustomApps subscription. The ToProperty helpers
        /// are not added to it.
        /// </summary>
        private readonly CompositeDisposable _disposable = new CompositeDisposable();

        public MainMenuViewModel(PbMenuConfigProvider menuConfig, SystemStatusProvider statusProvider, RunApplicationService runApplicationService,
            TaskbarUtil taskbar, bool isTaskbarEnabled , TestPatternService testPatternService , Action<int,int> setWindowPosition , Action showSettingsCallback, Action showTaskManagerCallback)
        {
            _menuConfig = menuConfig;
            _taskbar = taskbar;
            _testPatternService = testPatternService;
            _setWindowPosition = setWindowPosition;

            // The status is refreshed before InfoSectionViewModel is built from the same provider.
            statusProvider.UpdateSystemStatus();

            InfoSectionViewModel =  new InfoSectionViewModel(statusProvider, menuConfig);
            // The value is assigned before subscribing. WhenAnyValue emits the current value on
            // subscribe, so OnOffTaskBar runs once right away with the value passed in. It then
            // does nothing if the taskbar already matches that value.
            IsTaskbarEnabled = isTaskbarEnabled;
            this.WhenAnyValue(p => p.IsTaskbarEnabled)
                .Do(OnOffTaskBar)
                .Subscribe()
                .DisposeWith(_disposable);

            // Both an empty result and the exact string "Success" count as success. Any other text
            // is shown to the user as-is.
            PandorasBoxCommand = ReactiveCommand.Create(() =>
            {
                if (string.IsNullOrEmpty(_menuConfig.PbSystemPath))
                {
                    MessageBox.Show("No Pandoras Box version is selected. Please select a version.");
                    return;
                }

                var result = runApplicationService.RunPandorasBox();
                if (!string.IsNullOrEmpty(result) && !result.Equals("Success"))
                {
                    MessageBox.Show(result);
                    return;
                }
            });

            WidgetDesignerCommand = ReactiveCommand.Create(() =>
            {
                if (string.IsNullOrEmpty(_menuConfig.WdPath))
                {
                    MessageBox.Show("No Widget Designer version is selected. Please select a version.");
                    return;
                }
                // Unlike the command above, only an exact "Success" suppresses the message box
                // here.
                var result = runApplicationService.RunWidgetDesigner();
                if (!result.Equals("Success"))
                {
                    MessageBox.Show(result);
                    return;
                }
            });
            ServerManagementCommand = ReactiveCommand.Create(() =>
            {
                // The application's base directory is passed as the location for the server
                // management tool.
                runApplicationService.RunServerManagementTool(AppDomain.CurrentDomain.BaseDirectory);
            });
            FileBrowserCommand = ReactiveCommand.Create(() =>
            {
                // Opens the file browser at the content drive path the status provider reports at
                // execution time.
                runApplicationService.OpenFileBrowser(statusProvider.GetContentDrivePath());
            });
            HelpCommand = ReactiveCommand.Create(() =>
            {
                runApplicationService.ShowHelpFile(_menuConfig.PbSystemPath ,_menuConfig.WdPath);
            });

            // The callbacks supplied by the caller are wrapped directly, so this view model keeps
            // no state for the task manager or settings views.
            TaskManagerCommand = ReactiveCommand.Create(showTaskManagerCallback);

            SettingsCommand = ReactiveCommand.Create(showSettingsCallback);

            AddCustomAppCommand = ReactiveCommand.Create(BrowseCustomApp);

            // The slot's AppPath is read when the command executes, not when it is created. Later
            // updates to the slot therefore take effect without rebuilding the command.
            CustomApp1Command = ReactiveCommand.Create(() =>
            {
                runApplicationService.RunCustomApplication(CustomApp1.AppPath);
            });
            CustomApp2Command = ReactiveCommand.Create(() =>
            {
                runApplicationService.RunCustomApplication(CustomApp2.AppPath);
            });
            CustomApp3Command = ReactiveCommand.Create(() =>
            {
                runApplicationService.RunCustomApplication(CustomApp3.AppPath);
            });
            CustomApp4Command = ReactiveCommand.Create(() =>
            {
                runApplicationService.RunCustomApplication(CustomApp4.AppPath);
            });
            CustomApp5Command = ReactiveCommand.Create(() =>
            {
                runApplicationService.RunCustomApplication(CustomApp5.AppPath);
            });

            // Connect first delivers the items already present and then later change sets. Every
            // change is routed by its item's Index to one of the five slots. The change reason is
            // not examined, so every kind of change is applied the same way. An Index that matches
            // none of the five enum values is ignored because the switch has no default branch.
            menuConfig.CustomApps.Connect()
                .Subscribe((changes) =>
                    {
                        foreach (var change in changes)
                        {
                            switch(change.Current.Index)
                            {
                                case (int)CustomApp.App1:
                                    // The first change for a slot creates its view model from the
                                    // item. Later changes copy the name, path, auto-start flag,
                                    // delay and icon onto the same instance. Keeping one instance
                                    // lets existing bindings and the AppPath observables below
                                    // keep tracking it.
                                    if(null == CustomApp1)
                                        CustomApp1 = new CustomAppControlUnitViewModel((int)CustomApp.App1, change.Current , null , null);
                                    else
                                    {
                                        CustomApp1.AppName = change.Current.Name;
                                        CustomApp1.AppPath = change.Current.Path;
                                        CustomApp1.AutoStart = change.Current.AutoStart;
                                        CustomApp1.Delay = change.Current.Delay;
                                        CustomApp1.IconPath= change.Current.IconPath;
                                    }
                                        
                                    break;                                      
                                case (int)CustomApp.App2: 
                                    if (null == CustomApp2)
                                        CustomApp2 = new CustomAppControlUnitViewModel((int)CustomApp.App2, change.Current, null, null);
                                    else
                                    {
                                        CustomApp2.AppName = change.Current.Name;
                                        CustomApp2.AppPath = change.Current.Path;
                                        CustomApp2.AutoStart = change.Current.AutoStart;
                                        CustomApp2.Delay = change.Current.Delay;
                                        CustomApp2.IconPath= change.Current.IconPath;
                                    }
                                    break;                                
                                case (int)CustomApp.App3:
                                    if (null == CustomApp3)
                                        CustomApp3 = new CustomAppControlUnitViewModel((int)CustomApp.App3, change.Current, null, null);
                                    else
                                    {
                                        CustomApp3.AppName = change.Current.Name;
                                        CustomApp3.AppPath = change.Current.Path;
                                        CustomApp3.AutoStart = change.Current.AutoStart;
                                        CustomApp3.Delay = change.Current.Delay;
                                        CustomApp3.IconPath= change.Current.IconPath;
                                    }
                                    break;                                
                                case (int)CustomApp.App4:
                                    if (null == CustomApp4)
                                        CustomApp4 = new CustomAppControlUnitViewModel((int)CustomApp.App4, change.Current, null, null);
                                    else
                                    {
                                        CustomApp4.AppName = change.Current.Name;
                                        CustomApp4.AppPath = change.Current.Path;
                                        CustomApp4.AutoStart = change.Current.AutoStart;
                                        CustomApp4.Delay = change.Current.Delay;
                                        CustomApp4.IconPath= change.Current.IconPath;
                                    }
                                    break;                                
                                case (int)CustomApp.App5:
                                    if (null == CustomApp5)
                                        CustomApp5 = new CustomAppControlUnitViewModel((int)CustomApp.App5, change.Current, null, null);
                                    else
                                    {
                                        CustomApp5.AppName = change.Current.Name;
                                        CustomApp5.AppPath = change.Current.Path;
                                        CustomApp5.AutoStart = change.Current.AutoStart;
                                        CustomApp5.Delay = change.Current.Delay;
                                        CustomApp5.IconPath= change.Current.IconPath;
                                    }
                                    break;                                
                            }
                        }                           
                })
                .DisposeWith(_disposable);

            // The add button is visible while at least one slot path is empty. For example, paths
            // set in slots 1 to 4 with slot 5 empty give true. Paths set in all five slots give
            // false, which matches BrowseCustomApp finding no free slot.
            _addCustomAppButtonVisible = this.WhenAnyValue(
                                                p => p.CustomApp1.AppPath,
                                                p => p.CustomApp2.AppPath,
                                                p => p.CustomApp3.AppPath,
                                                p => p.CustomApp4.AppPath,
                                                p => p.CustomApp5.AppPath)
                                            .Select((t) =>
                                            {
                                                return string.IsNullOrEmpty(t.Item1) || string.IsNullOrEmpty(t.Item2) || string.IsNullOrEmpty(t.Item3) ||
                                                       string.IsNullOrEmpty(t.Item4) || string.IsNullOrEmpty(t.Item5);
                                            })
                                            .ToProperty(this, p => p.AddCustomAppButtonVisible, initialValue: false);

            // A slot button is visible only while its path is non-empty. For example, "" gives
            // false and a file path gives true. The other four slots use the same rule.
            _customApp1Visible = this.WhenAnyValue(p => p.CustomApp1.AppPath)
                .Select((t) =>
                {
                    return !string.IsNullOrEmpty(t);
                })
                .ToProperty(this, p => p.CustomApp1Visible, initialValue: false);


            _customApp2Visible = this.WhenAnyValue(p => p.CustomApp2.AppPath)
                .Select((t) =>
                {
                    return !string.IsNullOrEmpty(t);
                })
                .ToProperty(this, p => p.CustomApp2Visible, initialValue: false);

            _customApp3Visible = this.WhenAnyValue(p => p.CustomApp3.AppPath)
                .Select((t) =>
                {
                    return !string.IsNullOrEmpty(t);
                })
                .ToProperty(this, p => p.CustomApp3Visible, initialValue: false);


            _customApp4Visible = this.WhenAnyValue(p => p.CustomApp4.AppPath)
                .Select((t) =>
                {
                    return !string.IsNullOrEmpty(t);
                })
                .ToProperty(this, p => p.CustomApp4Visible, initialValue: false);

            _customApp5Visible = this.WhenAnyValue(p => p.CustomApp5.AppPath)
                .Select((t) =>
                {
                    return !string.IsNullOrEmpty(t);
                })
                .ToProperty(this, p => p.CustomApp5Visible, initialValue: false);
        }

        /// <summary>
        /// Returns early when the taskbar already matches the requested state, so repeated values
        /// cause no side effects. Enabling shows the taskbar and hides the test-pattern overlay.
        /// Disabling hides the taskbar, shows the overlay for the last test pattern ID stored in
        /// the config, and moves the window to (1, 1).
        /// </summary>
        private void OnOffTaskBar(bool isTaskbarEnable)
        {
            if(_taskbar.IsTaskBarVisible == isTaskbarEnable)
                return;
            if(isTaskbarEnable)
            {
                _taskbar.ShowTaskBar();
                _testPatternService.HideTestPatternOverlay();
            }
            else
            {
                _taskbar.HideTaskBar();
                _testPatternService.ShowTestPatternOverlay(_menuConfig.LastTestPatternID);
                _setWindowPosition(1, 1);
            }
        }

        private void BrowseCustomApp()
        {
            // Single-file selection, so at most one custom app is added per call.
            var fileDialog = new CommonOpenFileDialog()
            {
                Multiselect = false,
            };
            var result = fileDialog.ShowDialog();

            // Cancelling the dialog, or getting no file name back, leaves the config unchanged.
            if (result != CommonFileDialogResult.Ok)
                return;

            var filePath = fileDialog.FileNames.FirstOrDefault();
            if (String.IsNullOrEmpty(filePath))
                return;

            var fileInfo = new FileInfo(filePath);
            // The slots are scanned in order 1 to 5 and the first one with an empty path is
            // chosen. For example, if slots 1 and 2 have paths and slot 3 is empty, the index
            // becomes App3. If all five are filled the index stays -1 and nothing is saved.
            int customAppIndex = -1;
            if (string.IsNullOrEmpty(CustomApp1.AppPath))
                customAppIndex = (int)CustomApp.App1;
            else if (string.IsNullOrEmpty(CustomApp2.AppPath))
                customAppIndex = (int)CustomApp.App2;
            else if (string.IsNullOrEmpty(CustomApp3.AppPath))
                customAppIndex = (int)CustomApp.App3;
            else if (string.IsNullOrEmpty(CustomApp4.AppPath))
                customAppIndex = (int)CustomApp.App4;
            else if (string.IsNullOrEmpty(CustomApp5.AppPath))
                customAppIndex = (int)CustomApp.App5;

            if (customAppIndex < 0)
                return;

            // The display name is the file name without its extension. For example, a chosen file
            // viewer.exe is named "viewer", and its full path is stored as Path.
            var customAppInfo = new CustomAppInfo(customAppIndex)
            {
                Name = Path.GetFileNameWithoutExtension(fileInfo.FullName),
                Path = fileInfo.FullName
            };

            // Only the config is written here. The matching slot view model and its visibility
            // flags change solely through the CustomApps subscription in the constructor.
            _menuConfig.SaveCustomAppSettings(customAppInfo);
        }

        /// <summary>
        /// Ends the taskbar and CustomApps subscriptions held in _disposable. After this, changes
        /// to IsTaskbarEnabled or to the config no longer reach this view model.
        /// </summary>
        public void Dispose()
        {
            _disposable.Dispose();
        }
    }
}

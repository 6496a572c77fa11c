using System;
using System.Diagnostics;
using PB_Menu.Util;
using PB_Menu.ViewModels;

namespace PB_Menu
{
    /// <summary>
    /// Hosts the main menu over the services of the start.
    /// </summary>
    public partial class MainWindow
    {
        private readonly MainMenuViewModel _viewModel;

        public MainWindow(PbMenuStartup startup)
        {
            InitializeComponent();
            _viewModel = new MainMenuViewModel(startup.Config, startup.StatusProvider, startup.RunApplicationService,
                new TaskbarUtil(), startup.Config.EnableTaskbarUponStart, startup.TestPatternService,
                (x, y) =>
                {
                    Left = x;
                    Top = y;
                    // Above the test-pattern overlay unless that one is topmost.
                    Activate();
                },
                () => new SettingsWindow(startup.Config) { Owner = this }.ShowDialog(),
                () => Process.Start("taskmgr.exe"));
            MainMenu.ViewModel = _viewModel;
            Closed += (s, e) => _viewModel.Dispose();
        }
    }
}

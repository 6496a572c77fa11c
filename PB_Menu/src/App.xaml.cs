/*
 * WPF entry point that maps views to view models through Splat, builds the shared PbMenuStartup on
 * a folder under common application data, starts its services before showing the main window and
 * disposes it on exit.
 */
using System;
using System.IO;
using System.Windows;
using ReactiveUI;
using Splat;

namespace PB_Menu
{
    /// <summary>
    /// Starts the menu's services, then shows the main window; stops them on exit.
    /// </summary>
    public partial class App : Application
    {
        private PbMenuStartup _startup;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            Locator.CurrentMutable.RegisterViewsForViewModels(typeof(App).Assembly);
            _startup = new PbMenuStartup(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Zenrolio", "PB_Menu"));
            _startup.Start();
            MainWindow = new MainWindow(_startup);
            MainWindow.Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            _startup?.Dispose();
            base.OnExit(e);
        }
    }
}

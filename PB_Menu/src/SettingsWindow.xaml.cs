using PB_Menu.Util.ConfigProviders;
using PB_Menu.ViewModels;

namespace PB_Menu
{
    /// <summary>
    /// The settings window: the taskbar on/off item.
    /// </summary>
    public partial class SettingsWindow
    {
        public SettingsWindow(ITaskbarConfigProvider config)
        {
            InitializeComponent();
            var item = new TaskbarConfigurationViewModel(config);
            TaskbarItem.ViewModel = item;
            Closed += (s, e) => item.Dispose();
        }
    }
}

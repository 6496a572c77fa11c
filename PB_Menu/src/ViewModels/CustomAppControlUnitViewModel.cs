using System;
using System.IO;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using PB_Menu.Util;
using ReactiveUI;

namespace PB_Menu.ViewModels
{
    /// <summary>
    /// One custom-app slot of the main menu. Icon is the image at IconPath, else the icon of the
    /// program at AppPath, else none.
    /// </summary>
    public class CustomAppControlUnitViewModel : ReactiveObject
    {
        private readonly ObservableAsPropertyHelper<ImageSource> _icon;
        private string _appName;
        private string _appPath;
        private string _iconPath;
        private bool _autoStart;
        private int _delay;

        /// <summary>
        /// The last two arguments are not used by the main menu, its only caller passes null.
        /// </summary>
        public CustomAppControlUnitViewModel(int index, CustomAppInfo info, object settings, object owner)
        {
            Index = index;
            AppName = info.Name;
            AppPath = info.Path;
            IconPath = info.IconPath;
            AutoStart = info.AutoStart;
            Delay = info.Delay;
            _icon = this.WhenAnyValue(p => p.IconPath, p => p.AppPath)
                .Select(t => LoadIcon(t.Item1, t.Item2))
                .ToProperty(this, p => p.Icon);
        }

        public int Index { get; }

        public string AppName { get => _appName; set => this.RaiseAndSetIfChanged(ref _appName, value); }
        public string AppPath { get => _appPath; set => this.RaiseAndSetIfChanged(ref _appPath, value); }
        public string IconPath { get => _iconPath; set => this.RaiseAndSetIfChanged(ref _iconPath, value); }
        public bool AutoStart { get => _autoStart; set => this.RaiseAndSetIfChanged(ref _autoStart, value); }
        public int Delay { get => _delay; set => this.RaiseAndSetIfChanged(ref _delay, value); }

        public ImageSource Icon => _icon.Value;

        private static ImageSource LoadIcon(string iconPath, string appPath)
        {
            try
            {
                if (File.Exists(iconPath))
                {
                    return new BitmapImage(new Uri(Path.GetFullPath(iconPath)));
                }
                if (File.Exists(appPath))
                {
                    using (var icon = System.Drawing.Icon.ExtractAssociatedIcon(appPath))
                    {
                        return Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                    }
                }
            }
            catch (Exception)
            {
                // A file that is no image leaves the slot without icon.
            }
            return null;
        }
    }
}

/*
 * Shows the start-with-taskbar setting as an On/Off choice, seeded from the config provider, with
 * each change written back through a subscription that lasts until Dispose.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using PB_Menu.Util.ConfigProviders;
using ReactiveUI;

namespace PB_Menu.ViewModels
{
    public class TaskbarConfigurationViewModel : ReactiveObject, IConfigurationItemViewModel, IDisposable
    {
        public OnOffChoice IsEnabled { get => _isEnabled; set => this.RaiseAndSetIfChanged(ref _isEnabled, value); }

        public Array Choices { get; }

        private readonly CompositeDisposable _disposable = new CompositeDisposable();
        private OnOffChoice _isEnabled = OnOffChoice.Off;

        public TaskbarConfigurationViewModel(ITaskbarConfigProvider config)
        {
            Choices = Enum.GetValues(typeof(OnOffChoice));
            // Set before subscribing, so WhenAnyValue's first emission writes this same value
            // straight back to config.
            this.IsEnabled = config.EnableTaskbarUponStart ? OnOffChoice.On : OnOffChoice.Off;
            this.WhenAnyValue(p => p.IsEnabled).Do(v =>
            {
                config.EnableTaskbarUponStart = v == OnOffChoice.On;
            }).Subscribe().DisposeWith(_disposable);
        }

        /// <summary>
        /// After this, changes to IsEnabled no longer reach config.
        /// </summary>
        public void Dispose()
        {
            _disposable.Dispose();
        }
    }
}

/*
 * Turns the adapters and drives chosen in the settings into display lines by looking each one up
 * in the live status caches. Any change to the two configured lists or the two status lists runs
 * Refresh, which rebuilds both line lists in full and assigns them, so bound views receive
 * property-changed notifications; the subscription lasts until Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using PB_Menu.Util;
using PB_Menu.Util.ConfigProviders;
using ReactiveUI;

namespace PB_Menu.ViewModels
{
    /// <summary>
    /// The info section: one line for each network adapter and drive chosen in the settings, with
    /// its live status.
    /// </summary>
    public class InfoSectionViewModel : ReactiveObject, IDisposable
    {
        /// <summary>
        /// Sizes are divided by 2^30 though labelled GB: a total of 1,000,204,886,016 bytes shows
        /// as 931.5.
        /// </summary>
        private const double GiB = 1024.0 * 1024 * 1024;
        private readonly CompositeDisposable _disposable = new CompositeDisposable();
        private readonly SystemStatusProvider _statusProvider;
        private readonly IInfoSectionServiceProvider _config;
        private IReadOnlyList<string> _adapters = new string[0];
        private IReadOnlyList<string> _drives = new string[0];

        public InfoSectionViewModel(SystemStatusProvider statusProvider, IInfoSectionServiceProvider config)
        {
            _statusProvider = statusProvider;
            _config = config;
            // StartWith runs one Refresh at construction, so the lists are filled before any of
            // the four sources changes; each source only signals that something changed, never
            // what changed, and every signal rebuilds everything.
            Observable.Merge(
                    config.InfoSectionAdapters.Connect().Select(_ => Unit.Default),
                    config.InfoSectionDrives.Connect().Select(_ => Unit.Default),
                    statusProvider.NetworkAdapters.Connect().Select(_ => Unit.Default),
                    statusProvider.Drives.Connect().Select(_ => Unit.Default))
                .StartWith(Unit.Default)
                .Subscribe(_ => Refresh())
                .DisposeWith(_disposable);
        }

        /// <summary>
        /// E.g. "Ethernet: 192.168.1.10 (connected)".
        /// </summary>
        public IReadOnlyList<string> Adapters
        {
            get => _adapters;
            private set => this.RaiseAndSetIfChanged(ref _adapters, value);
        }

        /// <summary>
        /// E.g. "D:\: 120.5 GB free of 931.5 GB".
        /// </summary>
        public IReadOnlyList<string> Drives
        {
            get => _drives;
            private set => this.RaiseAndSetIfChanged(ref _drives, value);
        }

        private void Refresh()
        {
            // Entries are shown in Index order and those with an empty name are dropped; the name
            // is the lookup key, a missing adapter gives "not found" and a null address gives "no
            // address".
            Adapters = _config.InfoSectionAdapters.Items.OrderBy(s => s.Index).Where(s => !string.IsNullOrEmpty(s.AdapterName))
                .Select(s =>
                {
                    var adapter = _statusProvider.NetworkAdapters.Lookup(s.AdapterName);
                    if (!adapter.HasValue) return $"{s.AdapterName}: not found";
                    return $"{s.AdapterName}: {adapter.Value.IpAddress?.ToString() ?? "no address"} ({(adapter.Value.IsConnected ? "connected" : "disconnected")})";
                }).ToList();
            Drives = _config.InfoSectionDrives.Items.OrderBy(s => s.Index).Where(s => !string.IsNullOrEmpty(s.DisplayName))
                .Select(s =>
                {
                    var drive = _statusProvider.Drives.Lookup(s.DisplayName);
                    if (!drive.HasValue) return $"{s.DisplayName}: not found";
                    // Readiness is checked before the sizes are read, so a drive that is present
                    // but not ready reports only that. With 1,610,612,736 bytes free, the format
                    // "0.0" shows 1.5.
                    if (!drive.Value.IsReady) return $"{s.DisplayName}: not ready";
                    return $"{s.DisplayName}: {drive.Value.FreeSpace / GiB:0.0} GB free of {drive.Value.TotalSize / GiB:0.0} GB";
                }).ToList();
        }

        public void Dispose()
        {
            _disposable.Dispose();
        }
    }
}

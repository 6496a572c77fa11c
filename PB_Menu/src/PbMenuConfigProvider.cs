/*
 * Exposes the application's stored settings as properties that read Settings.Default directly on
 * each get. Every setter assigns under one shared lock, saves the whole store and raises
 * PropertyChanged. Three DynamicData source caches keyed by Index hold five custom application
 * slots, three network adapter names and four drive names; the constructor seeds them from the
 * store and hands out read-only live views. The Save methods first write the settings and then
 * copy the new values into the existing cached objects and call Refresh, so subscribers are told
 * about the in-place edits. SaveCustomAppSettings keeps filled custom app slots packed toward the
 * front by shifting later slots down when a slot's path is cleared.
 */
using Sellaza.Core.Models;
using DynamicData;
using PB_Menu.Properties;
using PB_Menu.Util;
using PB_Menu.Util.ConfigProviders;
using System;
using System.ComponentModel;
using static PB_Menu.Defaults;

namespace PB_Menu
{
    /// <summary>
    /// The only implementation shown of IPbMenuConfigProvider. Values are never cached in fields,
    /// so every getter reflects the store at the moment of the call.
    /// </summary>
    public class PbMenuConfigProvider : IPbMenuConfigProvider
    {
        /// <summary>
        /// Shared by every setter, so that assigning a value and saving the store form one step per
        /// call. Getters read without taking it.
        /// </summary>
        private object _lockObject = new object();

        /// <summary>
        /// Keyed by CustomAppInfo.Index, which runs from 0 to 4 here. AddOrUpdate with an Index
        /// that is already present replaces the existing item.
        /// </summary>
        private readonly SourceCache<CustomAppInfo, int> _customApps = new SourceCache<CustomAppInfo, int>(c => c.Index);
        /// <summary>
        /// Network adapter entries, seeded with keys 0 to 2.
        /// </summary>
        private readonly SourceCache<NetworkInfo, int> _infoSectionAdapters = new SourceCache<NetworkInfo, int>(x => x.Index);
        /// <summary>
        /// Disk drive entries, seeded with keys 0 to 3.
        /// </summary>
        private readonly SourceCache<DriveSizeInfo, int> _infoSectionDiskDrives = new SourceCache<DriveSizeInfo, int>(x => x.Index);

        public PbMenuConfigProvider()
        {
            // The views are taken before seeding. They are live views of the source caches, so the
            // items the Read calls add next appear in them.
            CustomApps = _customApps.AsObservableCache();
            InfoSectionAdapters = _infoSectionAdapters.AsObservableCache();
            InfoSectionDrives = _infoSectionDiskDrives.AsObservableCache();

            // Seeding reads the store as it stands at construction time. Later store changes reach
            // the caches only through this class's Save methods.
            ReadCustomAppSettings();
            ReadInfoSectionAdapters();
            ReadInfoSectionDiskDrives();
        }

        public void RestoreDefaultSettings()
        {
            // Only the settings store is reset. This method raises no PropertyChanged and leaves
            // the items in the three caches as they are, so subscribers keep the old values until
            // a Save method refreshes an entry.
            Settings.Default.Reset();
        }

        /// <summary>
        /// This shows the setter pattern used throughout the class: assign and save under
        /// _lockObject, then raise PropertyChanged with the name supplied by CallerMemberName.
        /// </summary>
        public string PbMenuVersion
        {
            get => Settings.Default.PbMenuVersion;
            set
            {
                lock (_lockObject)
                {
                    Settings.Default.PbMenuVersion = value;
                    Settings.Default.Save();
                }

                OnPropertyChanged();
            }
        }

        public string RootLocation
        {
            get => Settings.Default.RootLocation;
            set
            {
                lock (_lockObject)
                {
                    Settings.Default.RootLocation = value;
                    Settings.Default.Save();
                }

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// This one property satisfies both IPbMenuConfigProvider and IWindowsEulaConfigProvider,
        /// which each declare it.
        /// </summary>
        public bool WindowsEulaAccepted
        {
            get => Settings.Default.WindowsEulaAccepted;
            set
            {
                lock (_lockObject)
                {
                    Settings.Default.WindowsEulaAccepted = value;
                    Settings.Default.Save();
                }
                OnPropertyChanged();
            }
        }

        #region CustomApp

        /// <summary>
        /// The constructor assigns it a live view of _customApps. Items change only through the
        /// private update helpers below.
        /// </summary>
        public IObservableCache<CustomAppInfo, int> CustomApps { get; set; }

        /// <summary>
        /// Builds one CustomAppInfo per slot from the stored fields, so the constructor's
        /// placeholder name and delay of 3 give way to whatever the store holds, null or empty
        /// included. On the first run UpdateCustomApp adds each object; on a repeat run it would
        /// copy the values into the items already cached.
        /// </summary>
        private void ReadCustomAppSettings()
        {
            var appInfo1 = new CustomAppInfo((int)CustomApp.App1)
            {
                Name = CustomApp1Name,
                Path = CustomApp1Path,
                IconPath = CustomApp1IconPath,
                AutoStart = CustomApp1AutoStartEnabled,
                Delay = CustomApp1AutoStartDelay
            };

            var appInfo2 = new CustomAppInfo((int)CustomApp.App2)
            {
                Name = CustomApp2Name,
                Path = CustomApp2Path,
                IconPath = CustomApp2IconPath,
                AutoStart = CustomApp2AutoStartEnabled,
                Delay = CustomApp2AutoStartDelay
            };

            var appInfo3 = new CustomAppInfo((int)CustomApp.App3)
            {
                Name = CustomApp3Name,
                Path = CustomApp3Path,
                IconPath = CustomApp3IconPath,
                AutoStart = CustomApp3AutoStartEnabled,
                Delay = CustomApp3AutoStartDelay
            };

            var appInfo4 = new CustomAppInfo((int)CustomApp.App4)
            {
                Name = CustomApp4Name,
                Path = CustomApp4Path,
                IconPath = CustomApp4IconPath,
                AutoStart = CustomApp4AutoStartEnabled,
                Delay = CustomApp4AutoStartDelay
            };

            var appInfo5 = new CustomAppInfo((int)CustomApp.App5)
            {
                Name = CustomApp5Name,
                Path = CustomApp5Path,
                IconPath = CustomApp5IconPath,
                AutoStart = CustomApp5AutoStartEnabled,
                Delay = CustomApp5AutoStartDelay
            };

            // Each call runs its own Edit, so subscribers receive five separate change sets in
            // slot order.
            UpdateCustomApp(appInfo1);
            UpdateCustomApp(appInfo2);
            UpdateCustomApp(appInfo3);
            UpdateCustomApp(appInfo4);
            UpdateCustomApp(appInfo5);
        }

        /// <summary>
        /// Copies slot App2's five stored fields into App1 and leaves App2 unchanged, then
        /// refreshes both cache entries from the store. In SaveCustomAppSettings the next step,
        /// MoveCustomApp3To2, overwrites App2.
        /// </summary>
        private void MoveCustomApp2To1()
        {
            CustomApp1Name = CustomApp2Name;
            CustomApp1Path = CustomApp2Path;
            CustomApp1IconPath = CustomApp2IconPath;
            CustomApp1AutoStartEnabled = CustomApp2AutoStartEnabled;
            CustomApp1AutoStartDelay = CustomApp2AutoStartDelay;

            UpdateCustomAppByIndex((int)CustomApp.App1);
            UpdateCustomAppByIndex((int)CustomApp.App2);
        }

        /// <summary>
        /// Copies App3 into App2, leaving App3 as it was until MoveCustomApp4To3 overwrites it.
        /// </summary>
        private void MoveCustomApp3To2()
        {
            CustomApp2Name = CustomApp3Name;
            CustomApp2Path = CustomApp3Path;
            CustomApp2IconPath = CustomApp3IconPath;
            CustomApp2AutoStartEnabled = CustomApp3AutoStartEnabled;
            CustomApp2AutoStartDelay = CustomApp3AutoStartDelay;

            UpdateCustomAppByIndex((int)CustomApp.App2);
            UpdateCustomAppByIndex((int)CustomApp.App3);
        }

        /// <summary>
        /// Copies App4 into App3, leaving App4 as it was until MoveCustomApp5To4 overwrites it.
        /// </summary>
        private void MoveCustomApp4To3()
        {
            CustomApp3Name = CustomApp4Name;
            CustomApp3Path = CustomApp4Path;
            CustomApp3IconPath = CustomApp4IconPath;
            CustomApp3AutoStartEnabled = CustomApp4AutoStartEnabled;
            CustomApp3AutoStartDelay = CustomApp4AutoStartDelay;

            UpdateCustomAppByIndex((int)CustomApp.App3);
            UpdateCustomAppByIndex((int)CustomApp.App4);
        }

        /// <summary>
        /// This is the last move in a shift chain. App5 keeps its old values until UpdateCustomApp5
        /// overwrites it.
        /// </summary>
        private void MoveCustomApp5To4()
        {
            CustomApp4Name = CustomApp5Name;
            CustomApp4Path = CustomApp5Path;
            CustomApp4IconPath = CustomApp5IconPath;
            CustomApp4AutoStartEnabled = CustomApp5AutoStartEnabled;
            CustomApp4AutoStartDelay = CustomApp5AutoStartDelay;

            UpdateCustomAppByIndex((int)CustomApp.App4);
            UpdateCustomAppByIndex((int)CustomApp.App5);
        }

        /// <summary>
        /// Writes the given app's fields into slot App5 whatever app.Index says, then copies the
        /// stored values into cache key 4. SaveCustomAppSettings uses it both to save App5 directly
        /// and to place a cleared app at the end after a shift.
        /// </summary>
        private void UpdateCustomApp5(CustomAppInfo app)
        {
            // We overwrite/update last app anyways.
            CustomApp5Name = app.Name;
            CustomApp5Path = app.Path;
            CustomApp5IconPath = app.IconPath;
            CustomApp5AutoStartEnabled = app.AutoStart;
            CustomApp5AutoStartDelay = app.Delay;

            UpdateCustomAppByIndex((int)CustomApp.App5);
        }

        /// <summary>
        /// Works like UpdateCustomApp5 for slot App4: it writes the fields there whatever app.Index
        /// says and syncs cache key 3.
        /// </summary>
        private void UpdateCustomApp4(CustomAppInfo app)
        {
            CustomApp4Name = app.Name;
            CustomApp4Path = app.Path;
            CustomApp4IconPath = app.IconPath;
            CustomApp4AutoStartEnabled = app.AutoStart;
            CustomApp4AutoStartDelay = app.Delay;

            UpdateCustomAppByIndex((int)CustomApp.App4);
        }

        // Custom App - Settings
        public void SaveCustomAppName(int index, string name)
        {
            // The index is the cache key, from 0 to 4. Any other value matches no case, so nothing
            // is written, and UpdateCustomAppByIndex then finds no cached item to copy into.
            switch (index)
            {
                case (int)CustomApp.App1:
                    CustomApp1Name = name;
                    break;

                case (int)CustomApp.App2:
                    CustomApp2Name = name;
                    break;

                case (int)CustomApp.App3:
                    CustomApp3Name = name;
                    break;

                case (int)CustomApp.App4:
                    CustomApp4Name = name;
                    break;

                case (int)CustomApp.App5:
                    CustomApp5Name = name;
                    break;
            }

            // Re-reads all five fields of the slot from the store, not just the name, so the
            // cached object matches what is saved.
            UpdateCustomAppByIndex(index);
        }

        /// <summary>
        /// Follows the same index rules as SaveCustomAppName. The icon path is stored exactly as
        /// given, with no check on the file.
        /// </summary>
        public void SaveCustomAppIconPath(int index, string path)
        {
            switch (index)
            {
                case (int)CustomApp.App1:
                    CustomApp1IconPath = path;
                    break;

                case (int)CustomApp.App2:
                    CustomApp2IconPath = path;
                    break;

                case (int)CustomApp.App3:
                    CustomApp3IconPath = path;
                    break;

                case (int)CustomApp.App4:
                    CustomApp4IconPath = path;
                    break;

                case (int)CustomApp.App5:
                    CustomApp5IconPath = path;
                    break;
            }

            UpdateCustomAppByIndex(index);
        }

        /// <summary>
        /// Follows the same index rules as SaveCustomAppName and refreshes the whole slot
        /// afterwards.
        /// </summary>
        public void SaveCustomAppAutoStart(int index, bool isEnabled)
        {
            switch (index)
            {
                case (int)CustomApp.App1:
                    CustomApp1AutoStartEnabled = isEnabled;
                    break;

                case (int)CustomApp.App2:
                    CustomApp2AutoStartEnabled = isEnabled;
                    break;

                case (int)CustomApp.App3:
                    CustomApp3AutoStartEnabled = isEnabled;
                    break;

                case (int)CustomApp.App4:
                    CustomApp4AutoStartEnabled = isEnabled;
                    break;

                case (int)CustomApp.App5:
                    CustomApp5AutoStartEnabled = isEnabled;
                    break;
            }

            UpdateCustomAppByIndex(index);
        }

        /// <summary>
        /// The delay is stored as given; zero or negative values are not rejected here.
        /// </summary>
        public void SaveCustomAppDelay(int index, int delay)
        {
            switch (index)
            {
                case (int)CustomApp.App1:
                    CustomApp1AutoStartDelay = delay;
                    break;

                case (int)CustomApp.App2:
                    CustomApp2AutoStartDelay = delay;
                    break;

                case (int)CustomApp.App3:
                    CustomApp3AutoStartDelay = delay;
                    break;

                case (int)CustomApp.App4:
                    CustomApp4AutoStartDelay = delay;
                    break;

                case (int)CustomApp.App5:
                    CustomApp5AutoStartDelay = delay;
                    break;
            }

            UpdateCustomAppByIndex(index);
        }

        /// <summary>
        /// Saves one slot while keeping filled slots packed toward the front. Every field
        /// assignment saves the whole store and raises PropertyChanged on its own, so clearing App1
        /// with a full shift performs 25 saves: four moves of five fields each, plus five writes
        /// into App5.
        /// </summary>
        public void SaveCustomAppSettings(CustomAppInfo app)
        {
            try
            {
                // Only the path decides validity; name and icon are not checked. A null or empty
                // path means the slot is being cleared. A null app throws here, and the catch
                // below logs and rethrows it.
                var isValid = !string.IsNullOrEmpty(app.Path);

                // App1 to App4 follow the same three-way rule: a non-empty path overwrites the
                // slot; an empty path with an empty next slot clears the slot in place; otherwise
                // later slots shift down. Example: slots hold A, B, C, empty, empty, and App2 is
                // cleared; CustomApp3Path is C's, so C moves into App2, the empty App4 and App5
                // move up, and the cleared app lands in App5, giving A, C, empty, empty, cleared.
                // Any index outside 0 to 4 matches no case and writes nothing.
                switch (app.Index)
                {
                    // It's App 1.
                    case (int)CustomApp.App1:
                        // With a non-empty path, the slot is simply overwritten and nothing moves.
                        if (isValid)
                        {
                            CustomApp1Name = app.Name;
                            CustomApp1Path = app.Path;
                            CustomApp1IconPath = app.IconPath;
                            CustomApp1AutoStartEnabled = app.AutoStart;
                            CustomApp1AutoStartDelay = app.Delay;

                            UpdateCustomAppByIndex((int)CustomApp.App1);
                        }
                        else if (string.IsNullOrEmpty(CustomApp2Path))
                        {
                            // The path is empty but App2's path is empty as well, so App1 is
                            // overwritten in place without a shift. Only the immediately following
                            // slot is checked, not later ones.
                            CustomApp1Name = app.Name;
                            CustomApp1Path = app.Path;
                            CustomApp1IconPath = app.IconPath;
                            CustomApp1AutoStartEnabled = app.AutoStart;
                            CustomApp1AutoStartDelay = app.Delay;

                            UpdateCustomAppByIndex((int)CustomApp.App1);
                        }
                        else
                        {
                            // Remove app 1 from list and move app 2 to app 1's spot.
                            MoveCustomApp2To1();
                            // The moves must run from the lowest slot upward, so each slot is read
                            // before the next move overwrites it. Run in reverse, 5To4 would go
                            // first and the following moves would copy App5's values into every
                            // slot.
                            MoveCustomApp3To2();
                            MoveCustomApp4To3();
                            MoveCustomApp5To4();
                            // The passed app, whose path is empty, is written into App5. Its name,
                            // icon, auto-start flag and delay end up in the last slot, not in
                            // App1.
                            UpdateCustomApp5(app);
                        }

                        break;

                    // It's App 2.
                    case (int)CustomApp.App2:
                        // Follows the same three-way rule as App1, with CustomApp3Path deciding
                        // whether to shift. App1 is never touched.
                        if (isValid)
                        {
                            CustomApp2Name = app.Name;
                            CustomApp2Path = app.Path;
                            CustomApp2IconPath = app.IconPath;
                            CustomApp2AutoStartEnabled = app.AutoStart;
                            CustomApp2AutoStartDelay = app.Delay;

                            UpdateCustomAppByIndex((int)CustomApp.App2);
                        }
                        else if (string.IsNullOrEmpty(CustomApp3Path))
                        {
                            CustomApp2Name = app.Name;
                            CustomApp2Path = app.Path;
                            CustomApp2IconPath = app.IconPath;
                            CustomApp2AutoStartEnabled = app.AutoStart;
                            CustomApp2AutoStartDelay = app.Delay;

                            UpdateCustomAppByIndex((int)CustomApp.App2);
                        }
                        else
                        {
                            // Move app 3 to app 2's spot.
                            MoveCustomApp3To2();
                            // The shift starts at App2, so only App2 to App5 change.
                            MoveCustomApp4To3();
                            MoveCustomApp5To4();
                            UpdateCustomApp5(app);
                        }

                        break;

                    // It's App 3.
                    case (int)CustomApp.App3:
                        // Follows the same rule, with CustomApp4Path deciding. A shift needs two
                        // moves before the cleared app lands in App5.
                        if (isValid)
                        {
                            CustomApp3Name = app.Name;
                            CustomApp3Path = app.Path;
                            CustomApp3IconPath = app.IconPath;
                            CustomApp3AutoStartEnabled = app.AutoStart;
                            CustomApp3AutoStartDelay = app.Delay;

                            UpdateCustomAppByIndex((int)CustomApp.App3);
                        }
                        else if (string.IsNullOrEmpty(CustomApp4Path))
                        {
                            CustomApp3Name = app.Name;
                            CustomApp3Path = app.Path;
                            CustomApp3IconPath = app.IconPath;
                            CustomApp3AutoStartEnabled = app.AutoStart;
                            CustomApp3AutoStartDelay = app.Delay;

                            UpdateCustomAppByIndex((int)CustomApp.App3);
                        }
                        else
                        {
                            // Move app 4 to app 3's spot.
                            MoveCustomApp4To3();
                            MoveCustomApp5To4();
                            UpdateCustomApp5(app);
                        }

                        break;

                    // It's App 4.
                    case (int)CustomApp.App4:
                        // CustomApp5Path decides here. A shift needs only one move before the
                        // cleared app lands in App5.
                        if (isValid)
                        {
                            CustomApp4Name = app.Name;
                            CustomApp4Path = app.Path;
                            CustomApp4IconPath = app.IconPath;
                            CustomApp4AutoStartEnabled = app.AutoStart;
                            CustomApp4AutoStartDelay = app.Delay;

                            UpdateCustomAppByIndex((int)CustomApp.App4);
                        }
                        else if (string.IsNullOrEmpty(CustomApp5Path))
                        {
                            CustomApp4Name = app.Name;
                            CustomApp4Path = app.Path;
                            CustomApp4IconPath = app.IconPath;
                            CustomApp4AutoStartEnabled = app.AutoStart;
                            CustomApp4AutoStartDelay = app.Delay;

                            UpdateCustomAppByIndex((int)CustomApp.App4);
                        }
                        else
                        {
                            // Move app 5 to app 4's spot.
                            MoveCustomApp5To4();
                            UpdateCustomApp5(app);
                        }

                        break;

                    // It's App 5.
                    case (int)CustomApp.App5:
                        // The last slot has nothing after it to shift down, so App5 is always
                        // overwritten in place, whether or not the path is empty.
                        UpdateCustomApp5(app);
                        break;
                }
            }
            catch (Exception e)
            {
                // The exception is written to the console and rethrown with its original stack.
                // Assignments completed before the failure stay saved, because each one persists
                // on its own.
                Console.WriteLine(e);
                throw;
            }
        }

        /// <summary>
        /// Copies the five stored fields of one slot into its cached object inside a single Edit
        /// batch. Each Save method calls it after writing the store, so the cache shows the
        /// persisted values rather than the arguments.
        /// </summary>
        private void UpdateCustomAppByIndex(int index)
        {
            _customApps.Edit(updater =>
            {
                // Lookup returns an optional value. A key outside 0 to 4, or one not yet added,
                // has no value, and nothing is copied.
                var app = updater.Lookup(index);
                if (app.HasValue)
                {
                    switch (index)
                    {
                        case (int)CustomApp.App1:
                            // The cached object is changed in place rather than replaced, so any
                            // reference a subscriber holds still points to the current data.
                            app.Value.Name = CustomApp1Name;
                            app.Value.Path = CustomApp1Path;
                            app.Value.IconPath = CustomApp1IconPath;
                            app.Value.AutoStart = CustomApp1AutoStartEnabled;
                            app.Value.Delay = CustomApp1AutoStartDelay;
                            break;

                        case (int)CustomApp.App2:
                            app.Value.Name = CustomApp2Name;
                            app.Value.Path = CustomApp2Path;
                            app.Value.IconPath = CustomApp2IconPath;
                            app.Value.AutoStart = CustomApp2AutoStartEnabled;
                            app.Value.Delay = CustomApp2AutoStartDelay;
                            break;

                        case (int)CustomApp.App3:
                            app.Value.Name = CustomApp3Name;
                            app.Value.Path = CustomApp3Path;
                            app.Value.IconPath = CustomApp3IconPath;
                            app.Value.AutoStart = CustomApp3AutoStartEnabled;
                            app.Value.Delay = CustomApp3AutoStartDelay;
                            break;

                        case (int)CustomApp.App4:
                            app.Value.Name = CustomApp4Name;
                            app.Value.Path = CustomApp4Path;
                            app.Value.IconPath = CustomApp4IconPath;
                            app.Value.AutoStart = CustomApp4AutoStartEnabled;
                            app.Value.Delay = CustomApp4AutoStartDelay;
                            break;

                        case (int)CustomApp.App5:
                            app.Value.Name = CustomApp5Name;
                            app.Value.Path = CustomApp5Path;
                            app.Value.IconPath = CustomApp5IconPath;
                            app.Value.AutoStart = CustomApp5AutoStartEnabled;
                            app.Value.Delay = CustomApp5AutoStartDelay;
                            break;
                    }
                }

                // CustomAppInfo raises no change events of its own, so Refresh is the only signal
                // to subscribers that the in-place edits happened. It is called even when Lookup
                // found nothing.
                updater.Refresh(index);
            });
        }

        /// <summary>
        /// Adds the passed object itself when its key is new. Otherwise it copies the object's
        /// fields into the cached instance and does not keep the passed one.
        /// </summary>
        private void UpdateCustomApp(CustomAppInfo app)
        {
            _customApps.Edit(updater =>
            {
                // Find CustomAppInfo which was assigned by index
                var lookup = updater.Lookup(app.Index);

                if (!lookup.HasValue)
                {
                    updater.AddOrUpdate(app);
                    return;
                }

                // The application exists in cache. Modify it.
                lookup.Value.Name = app.Name;
                lookup.Value.Path = app.Path;
                lookup.Value.IconPath = app.IconPath;
                lookup.Value.AutoStart = app.AutoStart;
                lookup.Value.Delay = app.Delay;
                updater.Refresh(app.Index);
            });
        }

        /// <summary>
        /// Slot properties have public getters and private setters, so outside code changes slots
        /// only through the Save methods, which also keep _customApps in step with the store.
        /// </summary>
        public string CustomApp1Name
        {
            get => Settings.Default.CustomApp1Name;
            private set
            {
                lock (_lockObject)
                {
                    Settings.Default.CustomApp1Name = value;
                    Settings.Default.Save();
                }
                OnPropertyChanged();
            }
        }

        public string CustomApp1Path
        {
            get => Settings.Default.CustomApp1Path;
            private set
            {
                lock (_lockObject)
                {
                    Settings.Default.CustomApp1Path = value;
                    Settings.Default.Save();
                }
                // Raised after the lock is released, so handlers run without holding _lockObject.
                OnPropertyChanged();
            }
        }

        public string CustomApp1IconPath
        {
            get => Settings.Default.CustomApp1IconPath;
            private set
            {
                lock (_lockObject)
                {
                    Settings.Default.CustomApp1IconPath = value;
                    Settings.Default.Save();
                }
                OnPropertyChanged();
            }
        }

        public bool CustomApp1AutoStartEnabled
        {
            get => Settings.Default.CustomApp1AutoStartEnabled;
            private set
            {
                lock (_lockObject)
                {
                    Settings.Default.CustomApp1AutoStartEnabled = value;
                    Settings.Default.Save();
                }
                OnPropertyChanged();
            }
        }

        public int CustomApp1AutoStartDelay
        {
            get => Settings.Default.CustomApp1AutoStartDelay;
            private set
            {
                lock (_lockObject)
                {
                    Settings.Default.CustomApp1AutoStartDelay = value;
                    Settings.Default.Save();
                }
                OnPropertyChanged();
            }
        }

        public string CustomApp2Name
        {
            get => Settings.Default.CustomApp2Name;
            private set
            {
                lock (_lockObject)
                {
                    Settings.Default.CustomApp2Name = value;
                    Settings.Default.Save();
                }
                OnPropertyChanged();
            }
        }

        public string CustomApp2Path
        {
            get => Settings.Default.CustomApp2Path;
            private set
            {
                lock (_lockObject)
                {
                    Settings.Default.CustomApp2Path = value;
                    Settings.Default.Save();
                }
                OnPropertyChanged();
            }
        }

        public string CustomApp2IconPath
        {
            get => Settings.Default.CustomApp2IconPath;
            private set
            {
                lock (_lockObject)
                {
                    Settings.Default.CustomApp2IconPath = value;
                    Settings.Default.Save();
                }
                OnPropertyChanged();
            }
        }

        public bool CustomApp2AutoStartEnabled
        {
            get => Settings.Default.CustomApp2AutoStartEnabled;

            private set
            {
                lock (_lockObject)
                {
                    Settings.Default.CustomApp2AutoStartEnabled = value;
                    Settings.Default.Save();
                }
                OnPropertyChanged();
            }
        }

        public int CustomApp2AutoStartDelay
        {
            get => Settings.Default.CustomApp2AutoStartDelay;

            private set
            {
                lock (_lockObject)
                {
                    Settings.Default.CustomApp2AutoStartDelay = value;
                    Settings.Default.Save();
                }
                OnPropertyChanged();
            }
        }

        public string CustomApp3Name
        {
            get => Settings.Default.CustomApp3Name;
            private set
            {
                lock (_lockObject)
                {
                    Settings.Default.CustomApp3Name = value;
                    Settings.Default.Save();
                }
                OnPropertyChanged();
            }
        }

        public string CustomApp3Path
        {
            get => Settings.Default.CustomApp3Path;
            private set
            {
                lock (_lockObject)
                {
                    Settings.Default.CustomApp3Path = value;
                    // Unlike the App1 and App2 setters, this one raises PropertyChanged inside the
                    // lock and before Save. Handlers therefore run while _lockObject is held and
                    // before the new value is persisted.
                    OnPropertyChanged();
                    Settings.Default.Save();
                }
            }
        }

        public string CustomApp3IconPath
        {
            get => Settings.Default.CustomApp3IconPath;
            private set
            {
                lock (_lockObject)
                {
                    Settings.Default.CustomApp3IconPath = value;
                    Settings.Default.Save();
                }
                OnPropertyChanged();
            }
        }

        public bool CustomApp3AutoStartEnabled
        {
            get => Settings.Default.CustomApp3AutoStartEnabled;
            private set
            {
                lock (_lockObject)
                {
                    Settings.Default.CustomApp3AutoStartEnabled = value;
                    // Raises inside the lock and before Save, the same ordering as CustomApp3Path.
                    OnPropertyChanged();
                    Settings.Default.Save();
                }
            }
        }

        public int CustomApp3AutoStartDelay
        {
            get => Settings.Default.CustomApp3AutoStartDelay;
            private set
            {
                lock (_lockObject)
                {
                    Settings.Default.CustomApp3AutoStartDelay = value;
                    // Raises inside the lock and before Save, the same ordering as CustomApp3Path.
                    OnPropertyChanged();
                    Settings.Default.Save();
                }
            }
        }

        public string CustomApp4Name
        {
            get => Settings.Default.CustomApp4Name;
            private set
            {
                lock (_lockObject)
                {
                    Settings.Default.CustomApp4Name = value;
                    // Raises inside the lock and before Save. A handler on the same thread can
                    // still set other properties, because Monitor locks are reentrant.
                    OnPropertyChanged();
                    Settings.Default.Save();
                }
            }
        }

        public string CustomApp4Path
        {
            get => Settings.Default.CustomApp4Path;
            private set
            {
                lock (_lockObject)
                {
                    Settings.Default.CustomApp4Path = value;
                    // Raises inside the lock and before Save, the same ordering as CustomApp3Path.
                    OnPropertyChanged();
                    Settings.Default.Save();
                }
            }
        }

        public string CustomApp4IconPath
        {
            get => Settings.Default.CustomApp4IconPath;
            private set
            {
                lock (_lockObject)
                {
                    Settings.Default.CustomApp4IconPath = value;
                    // Unlike the neighbouring App4 setters, this one raises after the lock is
                    // released.
                    Settings.Default.Save();
                }
                OnPropertyChanged();
            }
        }

        public bool CustomApp4AutoStartEnabled
        {
            get => Settings.Default.CustomApp4AutoStartEnabled;
            private set
            {
                lock (_lockObject)
                {
                    Settings.Default.CustomApp4AutoStartEnabled = value;
                    // Raises inside the lock and before Save.
                    OnPropertyChanged();
                    Settings.Default.Save();
                }
            }
        }

        public int CustomApp4AutoStartDelay
        {
            get => Settings.Default.CustomApp4AutoStartDelay;
            private set
            {
                lock (_lockObject)
                {
                    Settings.Default.CustomApp4AutoStartDelay = value;
                    // Raises inside the lock and before Save.
                    OnPropertyChanged();
                    Settings.Default.Save();
                }
            }
        }

        public string CustomApp5IconPath
        {
            get => Settings.Default.CustomApp5IconPath;
            private set
            {
                lock (_lockObject)
                {
                    Settings.Default.CustomApp5IconPath = value;
                    Settings.Default.Save();
                }
                // Raised after the lock is released, as for the App1 and App2 setters.
                OnPropertyChanged();
            }
        }

        public bool CustomApp5AutoStartEnabled
        {
            get => Settings.Default.CustomApp5AutoStartEnabled;
            private set
            {
                lock (_lockObject)
                {
                    Settings.Default.CustomApp5AutoStartEnabled = value;
                    // Raises inside the lock and before Save.
                    OnPropertyChanged();
                    Settings.Default.Save();
                }
            }
        }

        public int CustomApp5AutoStartDelay
        {
            get => Settings.Default.CustomApp5AutoStartDelay;
            private set
            {
                lock (_lockObject)
                {
                    Settings.Default.CustomApp5AutoStartDelay = value;
                    // Raises inside the lock and before Save.
                    OnPropertyChanged();
                    Settings.Default.Save();
                }
            }
        }

        public string CustomApp5Name
        {
            get => Settings.Default.CustomApp5Name;
            private set
            {
                lock (_lockObject)
                {
                    Settings.Default.CustomApp5Name = value;
                    // Raises inside the lock and before Save.
                    OnPropertyChanged();
                    Settings.Default.Save();
                }
            }
        }

        public string CustomApp5Path
        {
            get => Settings.Default.CustomApp5Path;
            private set
            {
                lock (_lockObject)
                {
                    Settings.Default.CustomApp5Path = value;
                    // Raises inside the lock and before Save.
                    OnPropertyChanged();
                    Settings.Default.Save();
                }
            }
        }

        #endregion

        #region Resolutions For TestPatterns

        /// <summary>
        /// It can only be read from outside. The string is returned as stored, with no parsing
        /// here.
        /// </summary>
        public string ScreenResolutionsForTestPatterns
        {
            get => Settings.Default.ScreenResolutionsForTestPatterns;
            private set
            {
                lock (_lockObject)
                {
                    Settings.Default.ScreenResolutionsForTestPatterns = value;
                    Settings.Default.Save();
                }
                OnPropertyChanged();
            }
        }

        #endregion

        /// <summary>
        /// Stored as a byte, so the ID can range from 0 to 255.
        /// </summary>
        public byte LastTestPatternID
        {
            get { return Settings.Default.LastTestPatternID; }
            set
            {
                lock (_lockObject)
                {
                    Settings.Default.LastTestPatternID = value;
                    Settings.Default.Save();
                }
                OnPropertyChanged();
            }
        }

        public bool ShowComputerName
        {
            get => Settings.Default.ShowComputerName;
            set
            {
                lock (_lockObject)
                {
                    Settings.Default.ShowComputerName = value;
                    Settings.Default.Save();
                }
                OnPropertyChanged();
            }
        }

        public bool ShowIpAddress
        {
            get => Settings.Default.ShowIpAddress;
            set
            {
                lock (_lockObject)
                {
                    Settings.Default.ShowIpAddress = value;
                    Settings.Default.Save();
                }
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Exposed as ShowDisplayID but persisted under the ShowOutputCount setting key.
        /// PropertyChanged reports the name ShowDisplayID.
        /// </summary>
        public bool ShowDisplayID
        {
            get => Settings.Default.ShowOutputCount;
            set
            {
                lock (_lockObject)
                {
                    Settings.Default.ShowOutputCount = value;
                    Settings.Default.Save();
                }
                OnPropertyChanged();
            }
        }

        public bool MenuAboveTestPattern
        {
            get => Settings.Default.MenuAboveTestPattern;
            set
            {
                lock (_lockObject)
                {
                    Settings.Default.MenuAboveTestPattern = value;
                    Settings.Default.Save();
                }
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Implements ITaskbarConfigProvider through the same lock, save and notify pattern.
        /// </summary>
        public bool EnableTaskbarUponStart
        {
            get => Settings.Default.EnableTaskbarUponStart;
            set
            {
                lock (_lockObject)
                {
                    Settings.Default.EnableTaskbarUponStart = value;
                    Settings.Default.Save();
                }

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Implements IWindowsUpdatesConfigProvider.
        /// </summary>
        public bool AllowWindowsUpdates
        {
            get => Settings.Default.AllowWindowsUpdates;
            set
            {
                lock (_lockObject)
                {
                    Settings.Default.AllowWindowsUpdates = value;
                    Settings.Default.Save();
                }

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Implements IForceDpiScalingConfigProvider.
        /// </summary>
        public bool ForceDpiScaling
        {
            get => Settings.Default.ForceDpiScaling;
            set
            {
                lock (_lockObject)
                {
                    Settings.Default.ForceDpiScaling = value;
                    Settings.Default.Save();
                }

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Implements IMiscellaneousConfigProvider.
        /// </summary>
        public bool AllowFileExecution
        {
            get => Settings.Default.AllowFileExecution;
            set
            {
                lock (_lockObject)
                {
                    Settings.Default.AllowFileExecution = value;
                    Settings.Default.Save();
                }

                OnPropertyChanged();
            }
        }

        #region Info Section Service

        /// <summary>
        /// A get-only live view over _infoSectionAdapters, assigned once in the constructor.
        /// </summary>
        public IObservableCache<NetworkInfo, int> InfoSectionAdapters { get; }

        /// <summary>
        /// Changes only an entry that already exists; an unknown index is ignored rather than
        /// added. Adding is left to AddOrUpdateInfoSectionAdapters during seeding.
        /// </summary>
        private void UpdateInfoSectionAdapters(int index, string adapterName)
        {
            _infoSectionAdapters.Edit(updater =>
            {
                // Find NetworkInfo which was assigned by index
                var lookup = updater.Lookup(index);
                if (!lookup.HasValue)
                    return;

                lookup.Value.AdapterName = adapterName;
                // NetworkInfo is edited in place, so Refresh is needed for subscribers to see the
                // new name.
                updater.Refresh(index);
            });
        }

        /// <summary>
        /// Used while seeding. It adds the object when its key is new; otherwise it copies only
        /// AdapterName into the cached entry and discards the passed object.
        /// </summary>
        private void AddOrUpdateInfoSectionAdapters(NetworkInfo info)
        {
            _infoSectionAdapters.Edit(updater =>
            {
                // Find NetworkInfo which was assigned by index
                var lookup = updater.Lookup(info.Index);

                if (!lookup.HasValue)
                {
                    updater.AddOrUpdate(info);
                    return;
                }

                lookup.Value.AdapterName = info.AdapterName;
                updater.Refresh(info.Index);
            });
        }

        /// <summary>
        /// Keys 0 to 2 are fixed here and must match the cases in SaveInfoSectionAdapter, or saved
        /// names would never reach a cached entry.
        /// </summary>
        private void ReadInfoSectionAdapters()
        {
            // Networking
            var networkInfoAdapter1 = new NetworkInfo
            {
                Index = 0,
                AdapterName = InfoSectionAdapter1
            };

            var networkInfoAdapter2 = new NetworkInfo
            {
                Index = 1,
                AdapterName = InfoSectionAdapter2
            };

            var networkInfoAdapter3 = new NetworkInfo
            {
                Index = 2,
                AdapterName = InfoSectionAdapter3
            };

            AddOrUpdateInfoSectionAdapters(networkInfoAdapter1);
            AddOrUpdateInfoSectionAdapters(networkInfoAdapter2);
            AddOrUpdateInfoSectionAdapters(networkInfoAdapter3);
        }

        /// <summary>
        /// Indexes 0 to 2 are persisted. Any other index writes nothing, and the cache update that
        /// follows finds no entry. The cache receives adapterName directly rather than re-reading
        /// the store.
        /// </summary>
        public void SaveInfoSectionAdapter(int index, string adapterName)
        {
            try
            {
                switch (index)
                {
                    case 0:
                        InfoSectionAdapter1 = adapterName;
                        break;

                    case 1:
                        InfoSectionAdapter2 = adapterName;
                        break;

                    case 2:
                        InfoSectionAdapter3 = adapterName;
                        break;
                }

                UpdateInfoSectionAdapters(index, adapterName);
            }
            catch (Exception e)
            {
                // The exception is logged and rethrown. A store write that finished before the
                // failure stays saved.
                Console.WriteLine(e);
                throw;
            }
        }

        /// <summary>
        /// A get-only live view over _infoSectionDiskDrives, assigned once in the constructor.
        /// </summary>
        public IObservableCache<DriveSizeInfo, int> InfoSectionDrives { get; }

        /// <summary>
        /// Changes only an existing entry's DisplayName; an unknown index is ignored, and nothing
        /// is added.
        /// </summary>
        private void UpdateInfoSectionDiskDrives(int index, string driveName)
        {
            _infoSectionDiskDrives.Edit(updater =>
            {
                // Find DriveSizeInfo which was assigned by index
                var lookup = updater.Lookup(index);
                if (!lookup.HasValue)
                    return;

                lookup.Value.DisplayName = driveName;
                // DriveSizeInfo is edited in place, so Refresh is what notifies subscribers.
                updater.Refresh(index);
            });
        }

        /// <summary>
        /// Used while seeding. It adds the object when its key is new; otherwise it copies only
        /// DisplayName into the cached entry.
        /// </summary>
        private void AddOrUpdateInfoSectionDiskDrives(DriveSizeInfo info)
        {
            _infoSectionDiskDrives.Edit(updater =>
            {
                // Find DriveSizeInfo which was assigned by index
                var lookup = updater.Lookup(info.Index);

                if (!lookup.HasValue)
                {
                    updater.AddOrUpdate(info);
                    return;
                }

                lookup.Value.DisplayName = info.DisplayName;
                updater.Refresh(info.Index);
            });
        }

        /// <summary>
        /// Keys 0 to 3 are fixed here and must match the cases in SaveInfoSectionDiskDrives.
        /// </summary>
        private void ReadInfoSectionDiskDrives()
        {
            // Disk Drives
            var info1 = new DriveSizeInfo
            {
                Index = 0,
                DisplayName = InfoSectionDrive1
            };

            var info2 = new DriveSizeInfo
            {
                Index = 1,
                DisplayName = InfoSectionDrive2
            };

            var info3 = new DriveSizeInfo
            {
                Index = 2,
                DisplayName = InfoSectionDrive3
            };

            var info4 = new DriveSizeInfo
            {
                Index = 3,
                DisplayName = InfoSectionDrive4
            };

            AddOrUpdateInfoSectionDiskDrives(info1);
            AddOrUpdateInfoSectionDiskDrives(info2);
            AddOrUpdateInfoSectionDiskDrives(info3);
            AddOrUpdateInfoSectionDiskDrives(info4);
        }

        /// <summary>
        /// Indexes 0 to 3 are persisted. Any other index writes nothing and leaves the cache
        /// unchanged. The cache gets driveName directly.
        /// </summary>
        public void SaveInfoSectionDiskDrives(int index, string driveName)
        {
            try
            {
                switch (index)
                {
                    case 0:
                        InfoSectionDrive1 = driveName;
                        break;

                    case 1:
                        InfoSectionDrive2 = driveName;
                        break;

                    case 2:
                        InfoSectionDrive3 = driveName;
                        break;

                    case 3:
                        InfoSectionDrive4 = driveName;
                        break;
                }

                UpdateInfoSectionDiskDrives(index, driveName);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                // The exception is logged and rethrown. A store write that finished before the
                // failure stays saved.
                throw;
            }
        }


        /// <summary>
        /// These are private accessors for the stored adapter and drive names. They still raise
        /// PropertyChanged, with names such as InfoSectionAdapter1 or InfoSectionDrive4.
        /// </summary>
        private string InfoSectionAdapter1
        {
            get => Settings.Default.InfoSectionAdapter1;
            set
            {
                lock (_lockObject)
                {
                    Settings.Default.InfoSectionAdapter1 = value;
                    Settings.Default.Save();
                }
                OnPropertyChanged();
            }
        }

        private string InfoSectionAdapter2
        {
            get => Settings.Default.InfoSectionAdapter2;
            set
            {
                lock (_lockObject)
                {
                    Settings.Default.InfoSectionAdapter2 = value;
                    Settings.Default.Save();
                }
                OnPropertyChanged();
            }
        }

        private string InfoSectionAdapter3
        {
            get => Settings.Default.InfoSectionAdapter3;
            set
            {
                lock (_lockObject)
                {
                    Settings.Default.InfoSectionAdapter3 = value;
                    Settings.Default.Save();
                }
                OnPropertyChanged();
            }
        }

        private string InfoSectionDrive1
        {
            get => Settings.Default.InfoSectionDrive1;
            set
            {
                lock (_lockObject)
                {
                    Settings.Default.InfoSectionDrive1 = value;
                    Settings.Default.Save();
                }
                OnPropertyChanged();
            }
        }

        private string InfoSectionDrive2
        {
            get => Settings.Default.InfoSectionDrive2;
            set
            {
                lock (_lockObject)
                {
                    Settings.Default.InfoSectionDrive2 = value;
                    Settings.Default.Save();
                }
                OnPropertyChanged();
            }
        }

        private string InfoSectionDrive3
        {
            get => Settings.Default.InfoSectionDrive3;
            set
            {
                lock (_lockObject)
                {
                    Settings.Default.InfoSectionDrive3 = value;
                    Settings.Default.Save();
                }
                OnPropertyChanged();
            }
        }

        private string InfoSectionDrive4
        {
            get => Settings.Default.InfoSectionDrive4;
            set
            {
                lock (_lockObject)
                {
                    Settings.Default.InfoSectionDrive4 = value;
                    Settings.Default.Save();
                }
                OnPropertyChanged();
            }
        }

        #endregion

        #region Pandoras Box

        /// <summary>
        /// Private setter, written only through SavePandorasBoxInfo.
        /// </summary>
        public string PbSystemPath
        {
            get => Settings.Default.PbSystemPath;
            private set
            {
                lock (_lockObject)
                {
                    Settings.Default.PbSystemPath = value;
                    Settings.Default.Save();
                }
                OnPropertyChanged();
            }
        }

        public int PbSystemDomain
        {
            get => Settings.Default.PbSystemDomain;
            private set
            {
                lock (_lockObject)
                {
                    Settings.Default.PbSystemDomain = value;
                    Settings.Default.Save();
                }
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Persisted under the PbSystemMode setting key. PropertyChanged reports
        /// PbSystemModeIsMaster.
        /// </summary>
        public bool PbSystemModeIsMaster
        {
            get => Settings.Default.PbSystemMode;
            private set
            {
                lock (_lockObject)
                {
                    Settings.Default.PbSystemMode = value;
                    Settings.Default.Save();
                }
                OnPropertyChanged();
            }
        }

        public bool PbAutoStartEnabled
        {
            get => Settings.Default.PbAutoStartEnabled;
            set
            {
                lock (_lockObject)
                {
                    Settings.Default.PbAutoStartEnabled = value;
                    Settings.Default.Save();
                }
                OnPropertyChanged();
            }
        }

        public int PbAutoStartDelay
        {
            get => Settings.Default.PbAutoStartDelay;
            set
            {
                lock (_lockObject)
                {
                    Settings.Default.PbAutoStartDelay = value;
                    Settings.Default.Save();
                }
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Persisted under the PbAutoStartCheckProcess setting key.
        /// </summary>
        public bool PbRunningCheckProcess
        {
            get => Settings.Default.PbAutoStartCheckProcess;
            set
            {
                lock (_lockObject)
                {
                    Settings.Default.PbAutoStartCheckProcess = value;
                    Settings.Default.Save();
                }
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Makes three separate writes, each saved and announced on its own, in the order path,
        /// domain, mode. A handler of the path event still sees the old domain and mode.
        /// </summary>
        public void SavePandorasBoxInfo(string path, int domain, bool isMaster)
        {
            PbSystemPath = path;
            PbSystemDomain = domain;
            PbSystemModeIsMaster = isMaster;
        }

        #endregion

        #region Widget Designer

        /// <summary>
        /// Private setter, changed only through SaveWidgetDesignerInfo.
        /// </summary>
        public string WdPath
        {
            get => Settings.Default.WdPath;
            private set
            {
                lock (_lockObject)
                {
                    Settings.Default.WdPath = value;
                    Settings.Default.Save();
                }

                OnPropertyChanged();
            }
        }

        public string WdProjectPath
        {
            get => Settings.Default.WdProjectPath;
            set
            {
                lock (_lockObject)
                {
                    Settings.Default.WdProjectPath = value;
                    Settings.Default.Save();
                }
                OnPropertyChanged();
            }
        }

        public bool WdAutoStartEnabled
        {
            get => Settings.Default.WdAutoStartEnabled;
            private set
            {
                lock (_lockObject)
                {
                    Settings.Default.WdAutoStartEnabled = value;
                    Settings.Default.Save();
                }

                OnPropertyChanged();
            }
        }

        public int WdAutoStartDelay
        {
            get => Settings.Default.WdAutoStartDelay;
            private set
            {
                lock (_lockObject)
                {
                    Settings.Default.WdAutoStartDelay = value;
                    Settings.Default.Save();
                }

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Private setter; the int is stored as given, with no range check here.
        /// </summary>
        public int WdMode
        {
            get => Settings.Default.WdMode;
            private set
            {
                lock (_lockObject)
                {
                    Settings.Default.WdMode = value;
                    Settings.Default.Save();
                }

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Persisted under the IsWdViewerMode setting key.
        /// </summary>
        public bool IsWdViewerModeEnabled
        {
            get => Settings.Default.IsWdViewerMode;
            set
            {
                lock (_lockObject)
                {
                    Settings.Default.IsWdViewerMode = value;
                    Settings.Default.Save();
                }

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Persisted under the EnsureWdSingleInstance setting key.
        /// </summary>
        public bool WdEnsureSingleInstance
        {
            get => Settings.Default.EnsureWdSingleInstance;
            set
            {
                lock (_lockObject)
                {
                    Settings.Default.EnsureWdSingleInstance = value;
                    Settings.Default.Save();
                }
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Makes seven independent writes, each saved and announced separately. The project path is
        /// written before the viewer-mode and single-instance flags, so handlers see the
        /// intermediate states in that order.
        /// </summary>
        public void SaveWidgetDesignerInfo(string path, int mode, bool autoStart, int delay, bool isViewerMode, bool ensureSingleInstance, string projectPath)
        {
            WdPath = path;
            WdMode = mode;
            WdAutoStartEnabled = autoStart;
            WdAutoStartDelay = delay;
            WdProjectPath = projectPath;
            IsWdViewerModeEnabled = isViewerMode;
            WdEnsureSingleInstance = ensureSingleInstance;
        }

        #endregion

        #region Mystique

        /// <summary>
        /// Setting this raises PropertyChanged only for MystiquePath. MystiqueInstallDirectoryPath
        /// is computed on each read and gets no event of its own.
        /// </summary>
        public string MystiquePath
        {
            get => Settings.Default.MystiquePath;
            private set
            {
                lock (_lockObject)
                {
                    Settings.Default.MystiquePath = value;
                    Settings.Default.Save();
                }
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The folder of the selected Mystique executable; empty when none is selected.
        /// </summary>
        public string MystiqueInstallDirectoryPath =>
            string.IsNullOrEmpty(MystiquePath) ? "" : System.IO.Path.GetDirectoryName(MystiquePath);

        public bool MystiqueAutoStartEnabled
        {
            get => Settings.Default.MystiqueAutoStartEnabled;
            private set
            {
                lock (_lockObject)
                {
                    Settings.Default.MystiqueAutoStartEnabled = value;
                    Settings.Default.Save();
                }
                OnPropertyChanged();
            }
        }

        public int MystiqueAutoStartDelay
        {
            get => Settings.Default.MystiqueAutoStartDelay;
            private set
            {
                lock (_lockObject)
                {
                    Settings.Default.MystiqueAutoStartDelay = value;
                    Settings.Default.Save();
                }
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Makes three separate saved writes in the order path, auto-start flag, delay.
        /// </summary>
        public void SaveMystiqueInfo(string path, bool autoStart, int delay)
        {
            MystiquePath = path;
            MystiqueAutoStartEnabled = autoStart;
            MystiqueAutoStartDelay = delay;
        }

        #endregion

        /// <summary>
        /// Writes the computer name flag, then display ID, then IP address, each saved and
        /// announced separately.
        /// </summary>
        public void SaveTestpatternInfo(bool showComputerName, bool showDisplayID, bool showIpAddress)

        {
            ShowComputerName = showComputerName;
            ShowDisplayID = showDisplayID;
            ShowIpAddress = showIpAddress;
        }

        /// <summary>
        /// Stored as the given string, with the same lock, save and notify pattern as the other
        /// settings.
        /// </summary>
        public string VncServerPassword
        {
            get => Settings.Default.VncServerPassword;

            set
            {
                lock (_lockObject)
                {
                    Settings.Default.VncServerPassword = value;
                    Settings.Default.Save();
                }
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Any int is stored; no port range check happens here.
        /// </summary>
        public int VncServerPort
        {
            get => Settings.Default.VncServerPort;

            set
            {
                lock (_lockObject)
                {
                    Settings.Default.VncServerPort = value;
                    Settings.Default.Save();
                }
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Raised by every setter on the setter's own thread. For several custom app setters this
        /// happens while _lockObject is still held.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        [Properties.NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            // CallerMemberName fills propertyName with the calling property's name. The
            // null-conditional invoke makes raising with no subscribers a no-op.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

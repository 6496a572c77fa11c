/*
 * Typed access to the application's user-scoped settings: each property reads and writes, through
 * the ApplicationSettingsBase indexer, the setting keyed by its own name and casts the stored
 * object to its declared type. User scope gives every Windows user separate values, which stay in
 * memory until Save writes them to that user's configuration file. Whenever no saved value exists,
 * the DefaultSettingValue string, converted to the property type, is returned. All callers share
 * the single Default instance.
 */
using System.Configuration;

namespace PB_Menu.Properties
{
    /// <summary>
    /// The persisted user settings behind PbMenuConfigProvider, one per key it reads and writes.
    /// </summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the new instance for locked access, so the shared Default can be read
        /// and written from more than one thread.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>
        /// Bool defaults are given as the strings True or False and parsed to bool by the settings
        /// infrastructure on first read.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("False")]
        public bool AllowFileExecution
        {
            // nameof keeps the key equal to the property name; renaming a property therefore
            // changes its key, and a value saved under the old name is no longer read.
            get => (bool)this[nameof(AllowFileExecution)];
            set => this[nameof(AllowFileExecution)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool AllowWindowsUpdates
        {
            get => (bool)this[nameof(AllowWindowsUpdates)];
            set => this[nameof(AllowWindowsUpdates)] = value;
        }

        /// <summary>
        /// Custom app slots 1 to 5 each have the same five settings, AutoStartDelay,
        /// AutoStartEnabled, IconPath, Name and Path, so adding a slot means adding all five with
        /// matching names.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("3")]
        public int CustomApp1AutoStartDelay
        {
            // The cast unboxes the stored object, so it must be exactly an int; values written
            // through the typed setter keep that type.
            get => (int)this[nameof(CustomApp1AutoStartDelay)];
            set => this[nameof(CustomApp1AutoStartDelay)] = value;
        }

        /// <summary>
        /// Reads False for every slot until True is saved for it.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("False")]
        public bool CustomApp1AutoStartEnabled
        {
            get => (bool)this[nameof(CustomApp1AutoStartEnabled)];
            set => this[nameof(CustomApp1AutoStartEnabled)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string CustomApp1IconPath
        {
            // The string cast passes null through, so a null saved value reaches callers as null
            // rather than failing.
            get => (string)this[nameof(CustomApp1IconPath)];
            set => this[nameof(CustomApp1IconPath)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string CustomApp1Name
        {
            get => (string)this[nameof(CustomApp1Name)];
            set => this[nameof(CustomApp1Name)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string CustomApp1Path
        {
            get => (string)this[nameof(CustomApp1Path)];
            set => this[nameof(CustomApp1Path)] = value;
        }

        /// <summary>
        /// Same default of 3 as slot 1; the slots differ only in the number inside their key names.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("3")]
        public int CustomApp2AutoStartDelay
        {
            get => (int)this[nameof(CustomApp2AutoStartDelay)];
            set => this[nameof(CustomApp2AutoStartDelay)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool CustomApp2AutoStartEnabled
        {
            get => (bool)this[nameof(CustomApp2AutoStartEnabled)];
            set => this[nameof(CustomApp2AutoStartEnabled)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string CustomApp2IconPath
        {
            get => (string)this[nameof(CustomApp2IconPath)];
            set => this[nameof(CustomApp2IconPath)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string CustomApp2Name
        {
            get => (string)this[nameof(CustomApp2Name)];
            set => this[nameof(CustomApp2Name)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string CustomApp2Path
        {
            get => (string)this[nameof(CustomApp2Path)];
            set => this[nameof(CustomApp2Path)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("3")]
        public int CustomApp3AutoStartDelay
        {
            get => (int)this[nameof(CustomApp3AutoStartDelay)];
            set => this[nameof(CustomApp3AutoStartDelay)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool CustomApp3AutoStartEnabled
        {
            get => (bool)this[nameof(CustomApp3AutoStartEnabled)];
            set => this[nameof(CustomApp3AutoStartEnabled)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string CustomApp3IconPath
        {
            get => (string)this[nameof(CustomApp3IconPath)];
            set => this[nameof(CustomApp3IconPath)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string CustomApp3Name
        {
            get => (string)this[nameof(CustomApp3Name)];
            set => this[nameof(CustomApp3Name)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string CustomApp3Path
        {
            get => (string)this[nameof(CustomApp3Path)];
            set => this[nameof(CustomApp3Path)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("3")]
        public int CustomApp4AutoStartDelay
        {
            get => (int)this[nameof(CustomApp4AutoStartDelay)];
            set => this[nameof(CustomApp4AutoStartDelay)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool CustomApp4AutoStartEnabled
        {
            get => (bool)this[nameof(CustomApp4AutoStartEnabled)];
            set => this[nameof(CustomApp4AutoStartEnabled)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string CustomApp4IconPath
        {
            get => (string)this[nameof(CustomApp4IconPath)];
            set => this[nameof(CustomApp4IconPath)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string CustomApp4Name
        {
            get => (string)this[nameof(CustomApp4Name)];
            set => this[nameof(CustomApp4Name)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string CustomApp4Path
        {
            get => (string)this[nameof(CustomApp4Path)];
            set => this[nameof(CustomApp4Path)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("3")]
        public int CustomApp5AutoStartDelay
        {
            get => (int)this[nameof(CustomApp5AutoStartDelay)];
            set => this[nameof(CustomApp5AutoStartDelay)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool CustomApp5AutoStartEnabled
        {
            get => (bool)this[nameof(CustomApp5AutoStartEnabled)];
            set => this[nameof(CustomApp5AutoStartEnabled)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string CustomApp5IconPath
        {
            get => (string)this[nameof(CustomApp5IconPath)];
            set => this[nameof(CustomApp5IconPath)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string CustomApp5Name
        {
            get => (string)this[nameof(CustomApp5Name)];
            set => this[nameof(CustomApp5Name)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string CustomApp5Path
        {
            get => (string)this[nameof(CustomApp5Path)];
            set => this[nameof(CustomApp5Path)] = value;
        }

        /// <summary>
        /// One of only two flags that default to True, the other being PbSystemMode; every other
        /// bool here starts False.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("True")]
        public bool EnableTaskbarUponStart
        {
            get => (bool)this[nameof(EnableTaskbarUponStart)];
            set => this[nameof(EnableTaskbarUponStart)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool EnsureWdSingleInstance
        {
            get => (bool)this[nameof(EnsureWdSingleInstance)];
            set => this[nameof(EnsureWdSingleInstance)] = value;
        }

        /// <summary>
        /// The startup code hands the config provider's ForceDpiScaling to the remoting helper as a
        /// delegate, read on each call rather than once.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("False")]
        public bool ForceDpiScaling
        {
            get => (bool)this[nameof(ForceDpiScaling)];
            set => this[nameof(ForceDpiScaling)] = value;
        }

        /// <summary>
        /// Adapter slots 1 to 3 and drive slots 1 to 4 are separate numbered keys rather than one
        /// list, so a further slot needs its own property.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string InfoSectionAdapter1
        {
            get => (string)this[nameof(InfoSectionAdapter1)];
            set => this[nameof(InfoSectionAdapter1)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string InfoSectionAdapter2
        {
            get => (string)this[nameof(InfoSectionAdapter2)];
            set => this[nameof(InfoSectionAdapter2)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string InfoSectionAdapter3
        {
            get => (string)this[nameof(InfoSectionAdapter3)];
            set => this[nameof(InfoSectionAdapter3)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string InfoSectionDrive1
        {
            get => (string)this[nameof(InfoSectionDrive1)];
            set => this[nameof(InfoSectionDrive1)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string InfoSectionDrive2
        {
            get => (string)this[nameof(InfoSectionDrive2)];
            set => this[nameof(InfoSectionDrive2)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string InfoSectionDrive3
        {
            get => (string)this[nameof(InfoSectionDrive3)];
            set => this[nameof(InfoSectionDrive3)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string InfoSectionDrive4
        {
            get => (string)this[nameof(InfoSectionDrive4)];
            set => this[nameof(InfoSectionDrive4)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool IsWdViewerMode
        {
            get => (bool)this[nameof(IsWdViewerMode)];
            set => this[nameof(IsWdViewerMode)] = value;
        }

        /// <summary>
        /// Typed byte, so only 0 to 255 can be stored, while the test pattern service takes its id
        /// as an int and casts it to PatternKind.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("0")]
        public byte LastTestPatternID
        {
            get => (byte)this[nameof(LastTestPatternID)];
            // Assigning an int needs an explicit byte cast, and values above 255 wrap unless
            // checked arithmetic is on.
            set => this[nameof(LastTestPatternID)] = value;
        }

        /// <summary>
        /// The overlay window is made topmost only when the config provider's MenuAboveTestPattern
        /// is false.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("False")]
        public bool MenuAboveTestPattern
        {
            get => (bool)this[nameof(MenuAboveTestPattern)];
            set => this[nameof(MenuAboveTestPattern)] = value;
        }

        /// <summary>
        /// The Mystique, PB and WD auto start delays default to 10, the custom app slots to 3.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("10")]
        public int MystiqueAutoStartDelay
        {
            get => (int)this[nameof(MystiqueAutoStartDelay)];
            set => this[nameof(MystiqueAutoStartDelay)] = value;
        }

        /// <summary>
        /// Mystique has the path, enabled flag and delay of a custom app slot but no name or icon
        /// setting.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("False")]
        public bool MystiqueAutoStartEnabled
        {
            get => (bool)this[nameof(MystiqueAutoStartEnabled)];
            set => this[nameof(MystiqueAutoStartEnabled)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string MystiquePath
        {
            get => (string)this[nameof(MystiquePath)];
            set => this[nameof(MystiquePath)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool PbAutoStartCheckProcess
        {
            get => (bool)this[nameof(PbAutoStartCheckProcess)];
            set => this[nameof(PbAutoStartCheckProcess)] = value;
        }

        /// <summary>
        /// A bare int that the setter stores unchecked, so negative values are kept as given.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("10")]
        public int PbAutoStartDelay
        {
            get => (int)this[nameof(PbAutoStartDelay)];
            set => this[nameof(PbAutoStartDelay)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool PbAutoStartEnabled
        {
            get => (bool)this[nameof(PbAutoStartEnabled)];
            set => this[nameof(PbAutoStartEnabled)] = value;
        }

        /// <summary>
        /// Nothing in this class fills this value; it holds whatever was last saved.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string PbMenuVersion
        {
            get => (string)this[nameof(PbMenuVersion)];
            set => this[nameof(PbMenuVersion)] = value;
        }

        /// <summary>
        /// The startup code copies the config provider's PbSystemDomain into ModeInfo.Domain.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("0")]
        public int PbSystemDomain
        {
            get => (int)this[nameof(PbSystemDomain)];
            set => this[nameof(PbSystemDomain)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool PbSystemMode
        {
            get => (bool)this[nameof(PbSystemMode)];
            set => this[nameof(PbSystemMode)] = value;
        }

        /// <summary>
        /// The startup code looks the config provider's PbSystemPath up among known installations,
        /// mapping null to an empty key first; no match gives an empty version.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string PbSystemPath
        {
            get => (string)this[nameof(PbSystemPath)];
            set => this[nameof(PbSystemPath)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string RootLocation
        {
            get => (string)this[nameof(RootLocation)];
            set => this[nameof(RootLocation)] = value;
        }

        /// <summary>
        /// Kept as one string; any structure inside it is up to the code that parses it.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string ScreenResolutionsForTestPatterns
        {
            get => (string)this[nameof(ScreenResolutionsForTestPatterns)];
            set => this[nameof(ScreenResolutionsForTestPatterns)] = value;
        }

        /// <summary>
        /// Through the config provider, this and ShowIpAddress decide whether the test pattern
        /// draws the machine name and the IP address.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("False")]
        public bool ShowComputerName
        {
            get => (bool)this[nameof(ShowComputerName)];
            set => this[nameof(ShowComputerName)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool ShowIpAddress
        {
            get => (bool)this[nameof(ShowIpAddress)];
            set => this[nameof(ShowIpAddress)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool ShowOutputCount
        {
            get => (bool)this[nameof(ShowOutputCount)];
            set => this[nameof(ShowOutputCount)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string VncServerPassword
        {
            get => (string)this[nameof(VncServerPassword)];
            set => this[nameof(VncServerPassword)] = value;
        }

        /// <summary>
        /// Defaults to 5900, the standard VNC port; the setter stores any int without a range
        /// check.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("5900")]
        public int VncServerPort
        {
            get => (int)this[nameof(VncServerPort)];
            set => this[nameof(VncServerPort)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("10")]
        public int WdAutoStartDelay
        {
            get => (int)this[nameof(WdAutoStartDelay)];
            set => this[nameof(WdAutoStartDelay)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool WdAutoStartEnabled
        {
            get => (bool)this[nameof(WdAutoStartEnabled)];
            set => this[nameof(WdAutoStartEnabled)] = value;
        }

        /// <summary>
        /// A plain int: the setter stores any value it is given without checking it.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("3")]
        public int WdMode
        {
            get => (int)this[nameof(WdMode)];
            set => this[nameof(WdMode)] = value;
        }

        /// <summary>
        /// The startup code uses the config provider's WdPath to pick which installation's version
        /// to report, with null treated as an empty key.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string WdPath
        {
            get => (string)this[nameof(WdPath)];
            set => this[nameof(WdPath)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string WdProjectPath
        {
            get => (string)this[nameof(WdProjectPath)];
            set => this[nameof(WdProjectPath)] = value;
        }

        /// <summary>
        /// User scope means each new Windows user profile starts with False here.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("False")]
        public bool WindowsEulaAccepted
        {
            get => (bool)this[nameof(WindowsEulaAccepted)];
            set => this[nameof(WindowsEulaAccepted)] = value;
        }
    }
}

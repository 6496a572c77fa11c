/*
 * Joins the per-area settings interfaces and change notification into one contract. One object can
 * then serve every settings area, and subscribers learn of each change through PropertyChanged.
 */
using PB_Menu.Util.ConfigProviders;
using System.ComponentModel;

namespace PB_Menu
{
    // Summary:
    //      The intention/purpose of this interface is to read configuration values,
    //      create a setter/getter for each values.
    //

    public interface IPbMenuConfigProvider : 
        INotifyPropertyChanged,
        ICustomAppServiceProvider,
        IInfoSectionServiceProvider,
        IPandorasBoxConfigProvider,
        IWidgetDesignerServiceProvider,
        IMystiqueConfigProvider,
        ITestPatternConfigProvider,
        IMiscellaneousConfigProvider,
        ITaskbarConfigProvider,
        IWindowsUpdatesConfigProvider,
        IForceDpiScalingConfigProvider,
        IRemotingConfigProvider,
        IVncServerConfigConfigProvider,
        IWindowsEulaConfigProvider
    {
        void RestoreDefaultSettings();

        string PbMenuVersion { get; set; }
        string RootLocation  { get; set; }

        /// <summary>
        /// IWindowsEulaConfigProvider also declares this property. A single public property in an
        /// implementing class satisfies both declarations.
        /// </summary>
        bool WindowsEulaAccepted { get; set; }
    }
}

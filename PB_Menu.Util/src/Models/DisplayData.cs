using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace PB_Menu.Util.Models
{
    /// <summary>
    /// Display data.
    /// </summary>
    public class DisplayData : IDisplayData, INotifyPropertyChanged
    {
        /// <exclude />
        public DisplayConfigData[] EdidConfigs { get; set; }

        /// <exclude />
        public DisplayConfigData[] ResConfigs { get; set; }

        /// <exclude />
        public DisplayConfigData CurrentConfigData { get; set; }

        /// <exclude />
        public int Index { get; set; }

        /// <exclude />
        public bool IsInUse { get; set; }

        /// <summary>
        /// Display is connected.
        /// </summary>
        public bool PhysicallyConnected { get; set; }

        /// <exclude />
        public int DisplayId { get; set; }

        /// <exclude />
        private bool _edidPresent;

        /// <summary>
        /// EDID is present.
        /// </summary>
        public bool EdidPresent
        {
            get => _edidPresent;
            set
            {
                _edidPresent = value;
                // Writes the field directly, so the selection is not reset to the first entry of
                // the new list and no change is announced.
                _fixEdid = value;
            }
        }

        /// <exclude />
        private DisplayConfigData _selectedConfigData;

        /// <summary>
        /// Selected config from AvailableConfigDataArray.
        /// </summary>
        public DisplayConfigData SelectedConfigData
        {
            get => _selectedConfigData;
            // Assigning a selection raises no PropertyChanged event.
            set => _selectedConfigData = value;
        }

        /// <exclude />
        private bool _fixEdid;

        /// <summary>
        /// EDID fix is enabled. Changes AvailableConfigDataArray.
        /// </summary>
        public bool FixEdid
        {
            get => _fixEdid;
            set
            {
                // Setting the same value keeps the current selection.
                if (_fixEdid == value)
                {
                    return;
                }
                _fixEdid = value;
                if (_fixEdid)
                {
                    // An empty list leaves no selection (null). A null array throws here instead.
                    _selectedConfigData = EdidConfigs.Length != 0 ? EdidConfigs[0] : null;
                }
                else
                {
                    _selectedConfigData = ResConfigs.Length != 0 ? ResConfigs[0] : null;
                }
                // The list is announced before the selection that points into it.
                OnPropertyChanged(nameof(AvailableConfigDataArray));
                OnPropertyChanged(nameof(SelectedConfigData));
                OnPropertyChanged(nameof(CurrentConfigData));
            }
        }

        /// <summary>
        /// Available resolutions. Changes with FixEdid.
        /// </summary>
        public DisplayConfigData[] AvailableConfigDataArray => _fixEdid ? EdidConfigs : ResConfigs;

        /// <summary>
        /// Index info string.
        /// </summary>
        public string InfoString => $"Output {Index}";

        /// <summary>
        /// Display connection and EDID status string.
        /// </summary>
        public string HardwareInfoString
        {
            get
            {
                string state = PhysicallyConnected ? "Display connected" : "Not connected";
                string edid = EdidPresent ? "EDID present" : "";
                // Without EDID the text keeps the separator, e.g. "Not connected. " with a
                // trailing space.
                return $"{state}. {edid}";
            }
        }

        /// <inheritdoc cref="INotifyPropertyChanged.PropertyChanged"/>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <inheritdoc cref="INotifyPropertyChanged.PropertyChanged"/>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

/*
 * Describes a preset for display in a list: fixed name, description, file name and origin, plus a
 * visibility flag that notifies on change. The background marks presets that were not made by the
 * user: user presets are transparent, and others take LightYellowBrush from the current window's
 * resources.
 */
using System.Windows.Media;
using ModPlusAPI.Mvvm;
using ModPlusStyle.Controls;

namespace dalnoRex.Models.Presets
{
    public class PresetInfo : ObservableObject
    {
        private bool _isVisible = true;

        public PresetInfo(string name, string description, string fileName, bool isUserPreset)
        {
            Name = name;
            Description = description;
            FileName = fileName;
            IsUserPreset = isUserPreset;
        }

        public string Name { get; }

        public string Description { get; }

        public string FileName { get; }

        public bool IsUserPreset { get; }

        /// <summary>
        /// Plain property with no change notification.
        /// </summary>
        public bool CanRemoved { get; set; }

        public SolidColorBrush BackgroundBrush
        {
            get
            {
                // User presets return early, so the window is looked up only for other presets.
                if (IsUserPreset)
                    return Brushes.Transparent;
                var window = (ModPlusWindow)Interop.GetCurrentWindow();
                return (SolidColorBrush)window.Resources["LightYellowBrush"];
            }
        }

        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                if (_isVisible == value)
                    return;
                _isVisible = value;
                OnPropertyChanged();
            }
        }
    }
}

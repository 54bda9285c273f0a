/*
 * Describes one reinforcement data file that can be listed: its name, description and file path
 * are fixed at construction, and only the visibility can change and notify.
 */
using System.Runtime.CompilerServices;
using ModPlusAPI.Mvvm;

namespace Reinforcement.Common.Models.ReinforcementAdvancedData
{
    public class ReinforcementDataFile : ObservableObject
    {
        private bool _isVisible;

        public ReinforcementDataFile(string name, string description, string file)
        {
            // New entries start visible. Assigning the field directly avoids raising
            // PropertyChanged from the constructor.
            _isVisible = true;
            Name = name;
            Description = description;
            File = file;
        }

        public string Name { get; }

        public string Description { get; }

        public string File { get; }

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

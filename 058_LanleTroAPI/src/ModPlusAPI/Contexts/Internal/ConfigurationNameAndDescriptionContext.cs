/*
 * Holds the editable name and description of a configuration, with change notification, plus
 * accept and cancel commands that call the callbacks passed to the constructor.
 */
using System;
using ModPlusAPI.Mvvm;

namespace ModPlusAPI.Contexts.Internal
{
    internal class ConfigurationNameAndDescriptionContext : ObservableObject
    {
        private string _name;
        private string _description;

        public ConfigurationNameAndDescriptionContext(Action<ConfigurationNameAndDescriptionContext> acceptAction, Action cancelAction, string name, string description)
        {
            // The constructor sets the fields directly, so the starting values raise no
            // PropertyChanged.
            _name = name;
            _description = description;
            // Accept passes this context to the callback so the caller can read the edited Name
            // and Description.
            AcceptCommand = new RelayCommand(() => acceptAction(this));
            CancelCommand = new RelayCommand(cancelAction);
        }

        public string Name
        {
            get => _name;
            set
            {
                // Assigning an equal string returns early, so no change event fires.
                if (_name == value) return;
                _name = value;
                OnPropertyChanged();
            }
        }

        public string Description
        {
            get => _description;
            set
            {
                if (_description == value) return;
                _description = value;
                OnPropertyChanged();
            }
        }

        public System.Windows.Input.ICommand AcceptCommand { get; }
        
        public System.Windows.Input.ICommand CancelCommand { get; }
    }
}

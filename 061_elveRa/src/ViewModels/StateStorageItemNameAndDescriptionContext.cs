/*
 * View model for the dialog that names a new saved state. It validates the name on construction
 * and on every change of Name, and puts the result in Error, which also drives
 * IsEnabledAcceptButton. A blank name and a name equal, ignoring case, to an existing one each
 * produce a localized error. A valid name clears Error to an empty string, which turns the accept
 * button on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ModPlusAPI;
using ModPlusAPI.Mvvm;

namespace elveRa.ViewModels
{
    /// <summary>
    /// Контекст для получения имени и описания нового состояния
    /// </summary>
    public class StateStorageItemNameAndDescriptionContext : ObservableObject
    {
        private readonly List<string> _existNames;

        public StateStorageItemNameAndDescriptionContext(List<string> existNames)
        {
            _existNames = existNames;
            // Validating here means a new dialog starts with the empty-name error, so accept is
            // off until a name is typed.
            ValidateName();
        }

        private string _name;

        public string Name
        {
            get => _name;
            set
            {
                if (_name == value)
                    return;
                _name = value;
                OnPropertyChanged(nameof(Name));
                ValidateName();
            }
        }

        private string _description;

        public string Description
        {
            get => _description;
            set
            {
                if (_description == value)
                    return;
                _description = value;
                OnPropertyChanged(nameof(Description));
            }
        }

        private string _error;

        public string Error
        {
            get => _error;
            set
            {
                if (_error == value)
                    return;
                _error = value;
                OnPropertyChanged(nameof(Error));
                // IsEnabledAcceptButton is computed from Error and has no setter, so its change
                // must be raised here for the button to update.
                OnPropertyChanged(nameof(IsEnabledAcceptButton));
            }
        }

        public bool IsEnabledAcceptButton => string.IsNullOrEmpty(Error);

        private void ValidateName()
        {
            if (string.IsNullOrWhiteSpace(Name))
            {
                Error = Language.GetItem("err1");
            }
            else if (_existNames.Any(n => n.Equals(Name, StringComparison.OrdinalIgnoreCase)))
            {
                Error = string.Format(Language.GetItem("err2"), Name);
            }
            else
            {
                // An empty string, not null, marks a valid name; IsNullOrEmpty treats both the
                // same for the accept button.
                Error = string.Empty;
            }
        }
    }
}

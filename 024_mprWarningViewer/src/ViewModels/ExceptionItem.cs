/*
 * Represents one warning exclusion, matched either by text found in the warning description or by
 * failure definition GUID; both properties notify on change.
 */
using ModPlusAPI.Mvvm;
using System;

namespace mprWarningViewer.ViewModels
{
    public class ExceptionItem : ObservableObject
    {
        private string _description = string.Empty;
        /// <summary>
        /// Guid.Empty is the default, and items built from typed text keep it.
        /// </summary>
        private Guid _failureDefinitionIdGuid = Guid.Empty;

        /// <summary>
        /// Leaves the description empty and the GUID empty.
        /// </summary>
        public ExceptionItem()
        {
        }
        public ExceptionItem(string description, Guid failureDefinitionIdGuid)
        {
            Description = description;
            FailureDefinitionIdGuid = failureDefinitionIdGuid;
        }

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

        public Guid FailureDefinitionIdGuid
        {
            get => _failureDefinitionIdGuid;
            set
            {
                if (_failureDefinitionIdGuid == value)
                    return;
                _failureDefinitionIdGuid = value;
                OnPropertyChanged(nameof(FailureDefinitionIdGuid));
            }
        }
    }
}

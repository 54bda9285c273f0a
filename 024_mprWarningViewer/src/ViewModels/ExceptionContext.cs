/*
 * Presents the warning-exclusion list to the UI and decides whether a given warning is excluded.
 * It wraps an ExceptionData and forwards IsExcludeWarnings and FailingExceptions to it, so edits
 * land in the shared data. It also adds a transient text field for the next exclusion. The
 * dependent flags IsAddButtonEnabled and HasFailingExceptions are re-announced whenever their
 * inputs change.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Autodesk.Revit.DB;
using ModPlusAPI;
using ModPlusAPI.Mvvm;

namespace mprWarningViewer.ViewModels
{
    public class ExceptionContext : ObservableObject
    {
        private readonly ExceptionData _data;
        private string _newExceptionDescription = string.Empty;
        public ExceptionContext(ExceptionData data)
        {
            // A null argument gets a new private ExceptionData, which is then not shared with the
            // caller.
            _data = data ?? new ExceptionData();

            // HasFailingExceptions is re-announced on every add, remove or clear of the collection
            // held at construction.
            _data.FailingExceptions.CollectionChanged += (_, __) => OnPropertyChanged(nameof(HasFailingExceptions));
        }

        public event EventHandler<ExceptionItem> ExceptionAdded;

        public bool IsExcludeWarnings
        {
            get => _data.IsExcludeWarnings;
            set
            {
                if (_data.IsExcludeWarnings == value)
                    return;

                _data.IsExcludeWarnings = value;
                OnPropertyChanged(nameof(IsExcludeWarnings));
                OnPropertyChanged(nameof(IsAddButtonEnabled));
            }
        }

        public ObservableCollection<ExceptionItem> FailingExceptions => _data.FailingExceptions;

        public string NewExceptionDescription
        {
            get => _newExceptionDescription;
            set
            {
                if (_newExceptionDescription == value)
                    return;

                _newExceptionDescription = value;
                OnPropertyChanged(nameof(NewExceptionDescription));
                OnPropertyChanged(nameof(IsAddButtonEnabled));
            }
        }
        /// <summary>
        /// Example: with exclusion on and the text "  ", this gives false, because whitespace-only
        /// text does not count.
        /// </summary>
        public bool IsAddButtonEnabled => IsExcludeWarnings && !string.IsNullOrWhiteSpace(NewExceptionDescription);

        public bool HasFailingExceptions => FailingExceptions.Any();

        /// <summary>
        /// A command parameter is added as it is. Without one, an item is built from the typed text
        /// with an empty GUID. The text field is cleared before ExceptionAdded fires.
        /// </summary>
        public ICommand AddExceptionCommand => new RelayCommand<ExceptionItem>(objectItem =>
            SafeExecute.Execute(() =>
            {
                var newException = objectItem ?? new ExceptionItem(NewExceptionDescription, Guid.Empty);
                FailingExceptions.Add(newException);
                NewExceptionDescription = string.Empty;

                ExceptionAdded?.Invoke(this, newException);
            }));

        public ICommand RemoveExceptionCommand => new RelayCommand<ExceptionItem>(exceptionItem =>
            SafeExecute.Execute(() =>
            {
                FailingExceptions.Remove(exceptionItem);
            }));

        public ICommand ClearExceptionsCommand => new RelayCommand(() =>
            SafeExecute.Execute(() =>
            {
                FailingExceptions.Clear();
            }));

        /// <summary>
        /// A warning is excluded only while exclusion is on and some item with a non-empty
        /// description either occurs, ignoring case, inside the warning text or has the same
        /// failure definition GUID. Example: the item "overlap" matches "Highlighted walls
        /// overlap." Items with an empty description are ignored entirely, even when their GUID
        /// would match.
        /// </summary>
        public bool CheckDescription(string description, FailureDefinitionId failureDefinitionId) => 
            IsExcludeWarnings &&
            FailingExceptions
                .Where(x => !string.IsNullOrEmpty(x.Description))
                .Any(x =>
                    description.ToLower().Contains(x.Description.ToLower()) ||
                    x.FailureDefinitionIdGuid == failureDefinitionId.Guid);
    }
}

/*
 * Lets users give each `ExpressionFunction` a custom alias name and persists those aliases through
 * an organization-settings service. The context creates one observable entry per enum value,
 * sorted by name, and listens to each entry's changes. Any edit, including names applied while
 * loading, re-validates every alias into `CanSave`. Closing saves only the non-empty aliases, and
 * only when all of them are valid.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Expression.Core.Enums;
using Expression.Core.Functions;
using ModPlusAPI;
using ModPlusAPI.Mvvm;

namespace belviRex.Formula
{
    /// <summary>
    /// Pairs one function with its alias; the setter raises a change notification only when the
    /// value actually differs.
    /// </summary>
    public class FunctionNameMapEntry : ObservableObject, IFunctionNameMapEntry
    {
        public ExpressionFunction Function { get; set; }

        private string _name;

        public string Name
        {
            get => _name;
            set
            {
                if (_name == value) return;
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }
    }

    public class FunctionNamesMapContext : ObservableObject
    {
        private readonly ModPlusAPI.Services.OrgSettingsService _storageFile;
        private readonly  List<string> _functions;
        private bool _canSave;

        public FunctionNamesMapContext(ModPlusAPI.Services.OrgSettingsService storageFile)
        {
            _storageFile = storageFile;
            // Upper-cased names let `IsValidEntry` reject aliases that equal a built-in function
            // name regardless of case.
            _functions = Enum.GetNames(typeof(ExpressionFunction)).Select(f => f.ToUpper()).ToList();
            FunctionNameMapEntries = new List<FunctionNameMapEntry>();
            foreach (var item in Enum.GetValues(typeof(ExpressionFunction)).OfType<ExpressionFunction>().OrderBy(e => e.ToString()))
            {
                var entry = new FunctionNameMapEntry { Function = item };
                entry.PropertyChanged += EntryOnPropertyChanged;
                FunctionNameMapEntries.Add(entry);
            }
        }

        public List<FunctionNameMapEntry> FunctionNameMapEntries { get; }

        public bool CanSave
        {
            get => _canSave;
            set
            {
                if (_canSave == value) return;
                _canSave = value;
                OnPropertyChanged(nameof(CanSave));
            }
        }

        /// <summary>
        /// Loaded entries are matched by `Function`. Setting `Name` fires `PropertyChanged`, so
        /// `CanSave` is recomputed for the loaded aliases.
        /// </summary>
        public ICommand OnLoadedCommand => new RelayCommand(() =>
        {
            SafeExecute.Execute(() =>
            {
                var loadedEntries = _storageFile.Load<List<FunctionNameMapEntry>>(nameof(FunctionNameMapEntries));
                foreach (var entry in loadedEntries)
                {
                    // чтобы не было ошибок из-за того, что последующие версии поддерживают больше функций, чем предыдущие
                    var matchedEntry = FunctionNameMapEntries.FirstOrDefault(e => e.Function == entry.Function);
                    if (matchedEntry is not null)
                        matchedEntry.Name = entry.Name;
                }
            });
        });

        public ICommand OnClosedCommand => new RelayCommand(() =>
        {
            SafeExecute.Execute(() =>
            {
                // Empty aliases are dropped before saving, so only functions that have an alias
                // are stored.
                if (CanSave)
                    _storageFile.Save(
                        FunctionNameMapEntries.Where(e => !string.IsNullOrEmpty(e.Name)).ToList(),
                        nameof(FunctionNameMapEntries));
            });
        });

        private void EntryOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            CheckCanSave();
        }

        private void CheckCanSave()
        {
            // Empty aliases are excluded from validation, and `All` over an empty set is true, so
            // having no aliases at all still allows saving.
            CanSave = FunctionNameMapEntries.Where(e => !string.IsNullOrEmpty(e.Name)).All(IsValidEntry);
        }

        /// <summary>
        /// Expects a non-empty `Name`, which the caller's filter guarantees.
        /// </summary>
        private bool IsValidEntry(FunctionNameMapEntry entry)
        {
            if (_functions.Contains(entry.Name.ToUpper()))
                return false;

            // Allows letters only, so digits, underscores and spaces all make the alias invalid.
            if (entry.Name.Any(c => char.IsWhiteSpace(c) || !char.IsLetter(c)))
                return false;

            // T-522
            if (FunctionNameMapEntries.Where(e => !string.IsNullOrEmpty(e.Name) && e != entry).Any(e => e.Name.Equals(entry.Name, StringComparison.OrdinalIgnoreCase)))
                return false;
            
            return true;
        }
    }
}

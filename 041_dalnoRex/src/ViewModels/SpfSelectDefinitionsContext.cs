/*
 * Backs a dialog for checking any number of groups and definitions in one shared parameter file.
 * Selecting a group or changing the search string reruns Search, which sets IsVisible on that
 * group's definitions that are not locked by VisibilityMustIgnoreSearch. The bulk commands act
 * either on all groups or only on the visible definitions of the selected group. Both dialog
 * callbacks receive this context, so the caller can read its state.
 */
using System;
using System.Linq;
using System.Windows.Input;
using dalnoRex.Models.ParameterModels;
using ModPlusAPI.Mvvm;
using SafeExecute = ModPlusAPI.SafeExecute;

namespace dalnoRex.ViewModels
{
    /// <summary>
    /// Контекст для окна выбора нескольких параметров из файла общих параметров (spf)
    /// </summary>
    public class SpfSelectDefinitionsContext : ObservableObject
    {
        private SpfGroup _selectedGroup;
        private string _searchString;

        /// <summary>
        /// Initializes a new instance of the <see cref="SpfSelectDefinitionsContext"/> class.
        /// </summary>
        /// <param name="acceptAction">Accept action</param>
        /// <param name="cancelAction">Cancel action</param>
        /// <param name="spfFile">SPF file</param>
        public SpfSelectDefinitionsContext(
            Action<SpfSelectDefinitionsContext> acceptAction,
            Action<SpfSelectDefinitionsContext> cancelAction,
            SpfFile spfFile)
        {
            SpfFile = spfFile;

            // Unlike the single-definition dialog, both commands are always enabled, and cancel
            // also receives the context.
            AcceptCommand = new RelayCommand(() => acceptAction.Invoke(this));
            CancelCommand = new RelayCommand(() => cancelAction.Invoke(this));

            // Setting the property rather than the field runs Search for the first group. With no
            // groups, FirstOrDefault gives null, which equals the current null, so the setter
            // returns early.
            SelectedGroup = SpfFile.Groups.FirstOrDefault();
        }

        /// <summary>
        /// SPF file
        /// </summary>
        public SpfFile SpfFile { get; }

        /// <summary>
        /// Accept command
        /// </summary>
        public ICommand AcceptCommand { get; }

        /// <summary>
        /// Cancel command
        /// </summary>
        public ICommand CancelCommand { get; }

        /// <summary>
        /// Selected group in SPF
        /// </summary>
        public SpfGroup SelectedGroup
        {
            get => _selectedGroup;
            set
            {
                // The reference check skips searching the same group again.
                if (ReferenceEquals(_selectedGroup, value))
                    return;
                _selectedGroup = value;
                OnPropertyChanged(nameof(SelectedGroup));
                Search();
            }
        }

        /// <summary>
        /// Search string
        /// </summary>
        public string SearchString
        {
            get => _searchString;
            set
            {
                if (_searchString == value) 
                    return;
                _searchString = value;
                OnPropertyChanged(nameof(SearchString));
                Search();
            }
        }

        /* ---- Commands ---- */

        /// <summary>
        /// Check all groups command
        /// </summary>
        public ICommand CheckAllGroups => new RelayCommand(() => SafeExecute.Execute(
            () => SpfFile.Groups.ForEach(g => g.IsChecked = true)));

        /// <summary>
        /// Uncheck all groups command
        /// </summary>
        public ICommand UncheckAllGroups => new RelayCommand(() => SafeExecute.Execute(
            () => SpfFile.Groups.ForEach(g => g.IsChecked = false)));

        /// <summary>
        /// Check all definitions command
        /// </summary>
        public ICommand CheckAllDefinitions => new RelayCommand(() => SafeExecute.Execute(
                () =>
                {
                    // Only definitions left visible by the current search are checked, so hidden
                    // ones keep their state; the can-execute check rules out a null group.
                    foreach (var definition in SelectedGroup.Definitions.Where(d => d.IsVisible))
                    {
                        definition.IsChecked = true;
                    }
                }), 
            _ => SelectedGroup is not null);

        /// <summary>
        /// Uncheck all definitions command
        /// </summary>
        public ICommand UncheckAllDefinitions => new RelayCommand(() => SafeExecute.Execute(
               () =>
               {
                   // Mirrors CheckAllDefinitions: visible definitions of the selected group are
                   // unchecked, and hidden ones are left as they are.
                   foreach (var definition in SelectedGroup.Definitions.Where(d => d.IsVisible))
                   {
                       definition.IsChecked = false;
                   }
               }), 
            _ => SelectedGroup is not null);

        /* ---- Methods ---- */

        /// <summary>
        /// Search action
        /// </summary>
        private void Search()
        {
            if (SelectedGroup == null)
                return;
            // The setting is read on each call, so a change takes effect at the next search.
            var caseSensitiveSearch = Interop.CommonSettings.CaseSensetiveSearch;
            if (string.IsNullOrEmpty(SearchString))
            {
                // A null or empty search string shows every unlocked definition of the group.
                foreach (var definition in SelectedGroup.Definitions.Where(d => !d.VisibilityMustIgnoreSearch))
                    definition.IsVisible = true;
            }
            else
            {
                foreach (var definition in SelectedGroup.Definitions.Where(d => !d.VisibilityMustIgnoreSearch))
                {
                    if (caseSensitiveSearch)
                        definition.IsVisible = definition.Name.IndexOf(SearchString, StringComparison.Ordinal) > -1;
                    else
                        definition.IsVisible = definition.Name.IndexOf(SearchString, StringComparison.OrdinalIgnoreCase) > -1;
                }
            }
        }
    }
}

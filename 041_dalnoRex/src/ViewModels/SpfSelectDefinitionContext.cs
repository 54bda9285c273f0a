/*
 * Backs a dialog that picks one definition from the loaded shared parameter file for a single
 * family parameter. The constructor takes a snapshot of the family's parameters. FilterSpf then
 * marks each definition of the current file. A wrong data type, or a name already used by another
 * family parameter, hides the definition and locks it against search, while a GUID matching an
 * existing shared parameter flags it as existing. Search toggles IsVisible only on unlocked
 * definitions of the selected group. The filter reruns on each CurrentSpfChanged event, and both
 * commands unsubscribe and clear the marks before calling back, since the marks live on the
 * definition objects of the SpfContext.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Autodesk.Revit.DB;
using dalnoRex.Models.ParameterModels;
using dalnoRex.Models.ParameterModels.Editor;
using ModPlusAPI.Mvvm;
using dalnoRex.Services;
using SafeExecute = ModPlusAPI.SafeExecute;

namespace dalnoRex.ViewModels
{
    /// <summary>
    /// Контекст окна выбора параметра в файле общих параметров (spf) для одного параметра
    /// </summary>
    public class SpfSelectDefinitionContext : ObservableObject
    {
        /// <summary>
        /// Lazy queries over the list taken in the constructor, so each Contains call in FilterSpf
        /// enumerates that list again.
        /// </summary>
        private readonly IEnumerable<Guid> _guidsOfExistParameters;
        private readonly IEnumerable<string> _namesOfExistParameters;
        /// <summary>
        /// Only definitions whose data type equals this one stay visible.
        /// </summary>
        private readonly ForgeTypeId _dataType;

        private SpfGroup _selectedGroup;
        private string _searchString;
        private SpfDefinition _selectedDefinition;

        /// <summary>
        /// Initializes a new instance of the <see cref="SpfSelectDefinitionContext"/> class.
        /// </summary>
        /// <param name="acceptAction">Accept action</param>
        /// <param name="cancelAction">Cancel action</param>
        /// <param name="parameterName">Parameter name</param>
        /// <param name="dataType">DataType of the wrapped parameter</param>
        /// <param name="familyManagerService">Family manager service</param>
        /// <param name="spfContext">SPF context</param>
        public SpfSelectDefinitionContext(
            Action<SpfSelectDefinitionContext> acceptAction,
            Action cancelAction,
            string parameterName,
            ForgeTypeId dataType,
            FamilyManagerService familyManagerService,
            SpfContext spfContext)
        {
            _dataType = dataType;
            
            // Accept is enabled only when a definition is selected and Exists is false, so a
            // definition whose GUID matches a shared family parameter cannot be accepted.
            AcceptCommand = new RelayCommand(
                () =>
                {
                    // Unsubscribing before the callback stops a later file switch from
                    // re-filtering for a closed dialog, and restoring visibility leaves every
                    // definition of the current file visible and searchable again.
                    SpfContext.CurrentSpfChanged -= OnCurrentSpfChanged;
                    RestoreSpfVisibility();
                    acceptAction.Invoke(this);
                },
                _ => SelectedDefinition is { Exists: false });
            CancelCommand = new RelayCommand(
                () =>
                {
                    // Same teardown as accept, so cancelling also removes the handler and the
                    // visibility marks.
                    SpfContext.CurrentSpfChanged -= OnCurrentSpfChanged;
                    RestoreSpfVisibility();
                    cancelAction.Invoke();
                });

            // ToList fixes the family parameters once, and both queries below read this snapshot.
            var familyParameters = familyManagerService.GetFamilyParameters().ToList();
            _guidsOfExistParameters = familyParameters.Where(p => p.IsShared).Select(p => p.FamilyParameter.GUID);
            // The edited parameter's own name is left out so a definition with that name is not
            // hidden: when editing "Width", an SPF definition "Width" stays, but "Height" is
            // hidden if the family already has "Height".
            _namesOfExistParameters = familyParameters.Where(p => p.Name != parameterName).Select(p => p.Name);

            SpfContext = spfContext;
            // Re-filter whenever another SPF is loaded, since the hidden and existing marks are
            // stored per definition object. The handler is removed when the dialog is accepted or
            // cancelled.
            spfContext.CurrentSpfChanged += OnCurrentSpfChanged;

            // Filtering runs here for a file that is already loaded; no group is selected yet, so
            // Search has nothing to do until SelectedGroup is set.
            FilterSpf();
        }

        /// <summary>
        /// SPF context
        /// </summary>
        public SpfContext SpfContext { get; }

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
                // The reference check avoids rerunning Search when the same group is set again.
                if (ReferenceEquals(_selectedGroup, value))
                    return;
                _selectedGroup = value;
                OnPropertyChanged(nameof(SelectedGroup));
                // Re-applies the current search string to the newly selected group; other groups
                // keep the visibility they had.
                Search();
            }
        }

        /// <summary>
        /// Selected definition in SPF
        /// </summary>
        public SpfDefinition SelectedDefinition
        {
            get => _selectedDefinition;
            set
            {
                if (ReferenceEquals(_selectedDefinition, value))
                    return;
                _selectedDefinition = value;
                OnPropertyChanged(nameof(SelectedDefinition));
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

        /// <summary>
        /// Search action
        /// </summary>
        private void Search()
        {
            // Without a selected group there is nothing to filter.
            if (SelectedGroup == null)
                return;
            var caseSensitiveSearch = Interop.CommonSettings.CaseSensetiveSearch;
            if (string.IsNullOrEmpty(SearchString))
            {
                // Definitions locked by FilterSpf are skipped, so an empty search never makes them
                // visible again.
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

        private void FilterSpf()
        {
            // With no file loaded there is nothing to mark.
            if (SpfContext.CurrentSpf == null)
                return;
            
            foreach (var spfGroup in SpfContext.CurrentSpf.Groups)
            {
                for (var i = spfGroup.Definitions.Count - 1; i >= 0; i--)
                {
                    var definition = spfGroup.Definitions[i];
                    // Both flags are reset first, since definitions may still carry marks from an
                    // earlier run on a previous file change.
                    definition.Exists = false;
                    definition.IsIndicationVisible = false;
                    
                    // A data type mismatch hides the definition and locks it against Search, and
                    // the checks below are skipped.
                    if (definition.ExternalDefinition.GetDataType() != _dataType)
                    {
                        definition.IsVisible = false;
                        definition.VisibilityMustIgnoreSearch = true;
                        continue;
                    }
                    
                    // A name clash with another family parameter is handled the same way.
                    if (_namesOfExistParameters.Contains(definition.Name))
                    {
                        definition.IsVisible = false;
                        definition.VisibilityMustIgnoreSearch = true;
                        continue;
                    }
                    
                    // A matching GUID leaves the definition visible but flagged as existing, which
                    // disables AcceptCommand for it.
                    if (_guidsOfExistParameters.Contains(definition.ExternalDefinition.GUID))
                    {
                        definition.Exists = true;
                        definition.IsIndicationVisible = true;
                    }
                }
            }
        }
        
        private void OnCurrentSpfChanged(object sender, SpfFile e) => FilterSpf();

        /// <summary>
        /// Undoes the locks from FilterSpf and the filtering from Search on every definition of the
        /// current file; Exists and IsIndicationVisible keep their values.
        /// </summary>
        private void RestoreSpfVisibility()
        {
            if (SpfContext.CurrentSpf == null)
                return;
            
            foreach (var spfGroup in SpfContext.CurrentSpf.Groups)
            {
                foreach (var definition in spfGroup.Definitions)
                {
                    definition.IsVisible = true;
                    definition.VisibilityMustIgnoreSearch = false;
                }
            }
        }
    }
}

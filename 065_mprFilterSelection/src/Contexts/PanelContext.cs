/*
 * Drives a panel that selects model elements by saved filters. Configurations are read from
 * settings storage and sorted by name, and one is picked automatically at start-up and whenever a
 * view is activated: a match on view type comes first, and the last user choice is the fallback.
 * The user's choice and the selection mode are stored through UserConfigFileUtils, and a flag
 * stops storage while the code itself changes Configuration. Filter commands build a set of
 * element ids according to the selection mode and write it to the active document's selection.
 * Dispose detaches the view-activation handler.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;
using RenbeRia;
using ModPlusAPI;
using ModPlusAPI.Abstractions;
using ModPlusAPI.IO;
using ModPlusAPI.Mvvm;
using mprFilterSelection.Enums;
using mprFilterSelection.Models;
using mprFilterSelection.UI;

namespace mprFilterSelection.Contexts
{
    internal class PanelContext : BaseContext, IDisposable
    {
        private readonly UserConfigFileUtils _userConfigFileUtils;
        private bool _isProgrammaticChange;

        /// <summary>
        /// The PropertyChanged handler is attached last, so the configuration picked during
        /// construction is not written back as the user's last choice.
        /// </summary>
        public PanelContext()
        {
            _userConfigFileUtils = new UserConfigFileUtils(ModPlusConnector.Instance);
            RenbeRia.ModPlus.UiApplication.ViewActivated += UiApplicationOnViewActivated;
            LoadConfigurations();
            HandleCurrentView();
            PropertyChanged += OnPropertyChanged;
        }

        private bool _isEnabled;

        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                if (_isEnabled == value)
                    return;
                _isEnabled = value;
                OnPropertyChanged(nameof(IsEnabled));
            }
        }

        /// <summary>
        /// Read from storage on every get, with Select when nothing is stored, so a value saved
        /// elsewhere appears once change is raised.
        /// </summary>
        public SelectionMode SelectionMode
        {
            get => _userConfigFileUtils.GetValue(SelectionMode.Select);
            set
            {
                _userConfigFileUtils.SetValue(value);
                OnPropertyChanged(nameof(SelectionMode));
            }
        }

        /// <summary>
        /// Stored as text; readers parse it with Guid.TryParse and treat unparsable text as no
        /// choice.
        /// </summary>
        public string LastSelectedConfigurationId
        {
            get => _userConfigFileUtils.GetValue();
            set => _userConfigFileUtils.SetValue(value);
        }

        /// <summary>
        /// Opens the settings dialog on the current configuration, or on Guid.Empty if there is
        /// none, and reloads after the modal closes. The reload reselects the dialog's last
        /// selection, or the previous choice if the dialog had none. If that id no longer exists,
        /// the view-type rules choose instead; otherwise the reloaded choice is stored.
        /// </summary>
        public ICommand OpenSettingsCommand
        {
            get
            {
                return new RelayCommand(
                    () => SafeExecute.Execute(
                        () =>
                        {
                            var context = new SettingsContext(Configuration?.Id ?? Guid.Empty);
                            RenbeRia.ModPlus.ShowModal(new SettingsWindow { DataContext = context });
                            LoadConfigurations(context.Configuration?.Id);
                            if (Configuration != null)
                            {
                                LastSelectedConfigurationId = Configuration.Id.ToString();
                            }
                            else
                            {
                                SelectConfigurationByCurrentViewType();
                            }
                        }));
            }
        }

        /// <summary>
        /// The scope is ignored in SelectFromSelected and ExcludeFromCurrentSelection modes,
        /// because those work only on the current selection.
        /// </summary>
        public ICommand InvokeFilterOnActiveViewCommand
        {
            get
            {
                return new RelayCommand<Filter>(
                    filter => RenbeRiaEvent.Run(
                        () => SafeExecute.Execute(() => InvokeFilter(filter, SelectionScope.ActiveView))));
            }
        }

        /// <summary>
        /// Same as the active-view command, but it collects from the whole document.
        /// </summary>
        public ICommand InvokeFilterInAllDocumentCommand
        {
            get
            {
                return new RelayCommand<Filter>(
                    filter => RenbeRiaEvent.Run(
                        () => SafeExecute.Execute(() => InvokeFilter(filter, SelectionScope.Document))));
            }
        }

        /// <summary>
        /// Reloads around the stored id, or around the current choice if that id doesn't parse. It
        /// raises SelectionMode because its getter reads storage, then lets the view-type rules
        /// pick.
        /// </summary>
        public void Refresh()
        {
            Guid? id = Guid.TryParse(LastSelectedConfigurationId, out var guid) ? guid : null;
            LoadConfigurations(id);
            OnPropertyChanged(nameof(SelectionMode));
            HandleCurrentView();
        }

        /// <summary>
        /// Detaches the ViewActivated handler so this instance stops reacting to view changes.
        /// </summary>
        public void Dispose()
        {
            RenbeRiaEvent.Run(
                () => SafeExecute.Execute(() => RenbeRia.ModPlus.UiApplication.ViewActivated -= UiApplicationOnViewActivated));
            PropertyChanged -= OnPropertyChanged;
        }

        /// <summary>
        /// Example: with A and B selected and a filter that matches only C, Select gives {C} and
        /// AddToCurrentSelection gives {A, B, C}. SelectFromSelected finds no match and leaves {A,
        /// B} untouched. A filter with nothing to apply returns before the selection is read.
        /// </summary>
        private void InvokeFilter(Filter filter, SelectionScope selectionScope)
        {
            Statistic.SendCommandStarting(ModPlusConnector.Instance);
            if (filter.ElementApplyFilter.IsEmpty())
                return;

            var uiDoc = RenbeRia.ModPlus.UiApplication.ActiveUIDocument;
            var selectionMode = SelectionMode;
            // A set keeps ids unique when the existing selection is merged in for Add mode.
            var selectedIds = new System.Collections.Generic.HashSet<ElementId>();

            if (selectionMode == SelectionMode.SelectFromSelected)
            {
                // Ids that no longer resolve to an element are skipped.
                foreach (var elementId in uiDoc.Selection.GetElementIds())
                {
                    var element = uiDoc.Document.GetElement(elementId);
                    if (element != null && filter.ElementApplyFilter.IsMatch(element))
                    {
                        selectedIds.Add(elementId);
                    }
                }
            }
            else if (selectionMode == SelectionMode.ExcludeFromCurrentSelection)
            {
                foreach (var elementId in uiDoc.Selection.GetElementIds())
                {
                    var element = uiDoc.Document.GetElement(elementId);
                    if (element != null && !filter.ElementApplyFilter.IsMatch(element))
                    {
                        selectedIds.Add(elementId);
                    }
                }
            }
            else
            {
                // Element types are left out, so only non-type elements are tested against the
                // rule.
                var collector = selectionScope == SelectionScope.ActiveView
                    ? new FilteredElementCollector(uiDoc.Document, uiDoc.ActiveGraphicalView.Id)
                    : new FilteredElementCollector(uiDoc.Document);
                collector = collector.WhereElementIsNotElementType();
                foreach (var element in collector)
                {
                    if (filter.ElementApplyFilter.IsMatch(element)) 
                        selectedIds.Add(element.Id);
                }

            }

            // When nothing matches, the current selection is left unchanged rather than cleared,
            // except in Exclude mode, where nothing left means the selection is cleared.
            if (selectedIds.Any() || selectionMode == SelectionMode.ExcludeFromCurrentSelection)
            {
                // Add mode merges the existing selection into the result before it is written.
                if (selectionMode == SelectionMode.AddToCurrentSelection)
                {
                    foreach (var selectedElementId in uiDoc.Selection.GetElementIds())
                    {
                        selectedIds.Add(selectedElementId);
                    }
                }

                uiDoc.Selection.SetElementIds(selectedIds);
            }
        }

        /// <summary>
        /// Captures the id before the list is rebuilt and reselects by Id, not by reference, so the
        /// choice survives a reload. An id that is not found leaves Configuration null, and the
        /// flag keeps this reselection from being stored as a user choice.
        /// </summary>
        private void LoadConfigurations(Guid? idForSelect = null) => SafeExecute.Execute(
            () =>
            {
                var currentId = (idForSelect ?? Configuration?.Id);

                _isProgrammaticChange = true;
                try
                {
                    Configurations.Clear();
                    foreach (var configuration in StorageFile.Load<System.Collections.Generic.List<Configuration>>("Configurations")
                                 .OrderBy(c => c.Name, new OrdinalStringComparer()))
                    {
                        Configurations.Add(configuration);
                    }

                    Configuration = currentId.HasValue
                        ? Configurations.FirstOrDefault(c => c.Id == currentId.Value)
                        : null;
                }
                finally
                {
                    _isProgrammaticChange = false;
                }
            });

        private void UiApplicationOnViewActivated(object sender, ViewActivatedEventArgs e)
        {
            HandleCurrentView();
        }

        private void HandleCurrentView()
        {
            // With no open document there is no view to match, so the panel is disabled and the
            // choice is left as it is.
            if (RenbeRia.ModPlus.UiApplication.Application.Documents.IsEmpty)
            {
                IsEnabled = false;
            }
            else
            {
                IsEnabled = true;
                SelectConfigurationByCurrentViewType();
            }
        }

        /// <summary>
        /// A configuration tagged with the active view's type wins over the last user choice,
        /// taking the first match in name order. Example: on a floor plan with A (FloorPlan) and B
        /// (Any), and B chosen last, A is picked; on a view type with no mapping, B is picked
        /// again.
        /// </summary>
        private void SelectConfigurationByCurrentViewType()
        {
            var activeView = RenbeRia.ModPlus.UiApplication.ActiveUIDocument?.ActiveGraphicalView;
            if (activeView == null || Configurations == null)
                return;

            var viewType = activeView.ViewType;
            var matched = viewType switch
            {
                Autodesk.Revit.DB.ViewType.FloorPlan => Configurations.FirstOrDefault(c => c.ViewType == mprFilterSelection.Enums.ViewType.FloorPlan),
                Autodesk.Revit.DB.ViewType.CeilingPlan => Configurations.FirstOrDefault(c => c.ViewType == mprFilterSelection.Enums.ViewType.CeilingPlan),
                Autodesk.Revit.DB.ViewType.Elevation => Configurations.FirstOrDefault(c => c.ViewType == mprFilterSelection.Enums.ViewType.Elevation),
                Autodesk.Revit.DB.ViewType.ThreeD => Configurations.FirstOrDefault(c => c.ViewType == mprFilterSelection.Enums.ViewType.ThreeD),
                Autodesk.Revit.DB.ViewType.DrawingSheet => Configurations.FirstOrDefault(c => c.ViewType == mprFilterSelection.Enums.ViewType.DrawingSheet),
                Autodesk.Revit.DB.ViewType.DraftingView => Configurations.FirstOrDefault(c => c.ViewType == mprFilterSelection.Enums.ViewType.DraftingView),
                Autodesk.Revit.DB.ViewType.Legend => Configurations.FirstOrDefault(c => c.ViewType == mprFilterSelection.Enums.ViewType.Legend),
                Autodesk.Revit.DB.ViewType.EngineeringPlan => Configurations.FirstOrDefault(c => c.ViewType == mprFilterSelection.Enums.ViewType.EngineeringPlan),
                Autodesk.Revit.DB.ViewType.AreaPlan => Configurations.FirstOrDefault(c => c.ViewType == mprFilterSelection.Enums.ViewType.AreaPlan),
                Autodesk.Revit.DB.ViewType.Section => Configurations.FirstOrDefault(c => c.ViewType == mprFilterSelection.Enums.ViewType.Section),
                Autodesk.Revit.DB.ViewType.Detail => Configurations.FirstOrDefault(c => c.ViewType == mprFilterSelection.Enums.ViewType.Detail),
                _ => null
            };

            // Fallback order: the last user choice first. Next, only if the current choice is
            // missing from the list, the first Any configuration or else the first in the list.
            // Last, the current choice unchanged.
            if (matched == null)
            {
                var id = Guid.TryParse(LastSelectedConfigurationId, out var guid) ? guid : Guid.Empty;
                matched = Configurations.FirstOrDefault(c => c.Id == id);

                if (matched == null && (Configuration == null || !Configurations.Contains(Configuration)))
                {
                    matched = Configurations.FirstOrDefault(c => c.ViewType == mprFilterSelection.Enums.ViewType.Any)
                              ?? Configurations.FirstOrDefault();
                }

                // Reached when the last choice is gone but the current one is still listed, or
                // when the list is empty.
                if (matched == null)
                    matched = Configuration;
            }

            // An automatic pick is marked programmatic so it is not stored as the last user
            // choice.
            _isProgrammaticChange = true;
            try
            {
                Configuration = matched;
            }
            finally
            {
                _isProgrammaticChange = false;
            }
        }

        /// <summary>
        /// Only changes made outside the flagged blocks are stored, and null is never stored, so
        /// clearing the choice keeps the previous id.
        /// </summary>
        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Configuration) && !_isProgrammaticChange)
            {
                if (Configuration != null)
                    LastSelectedConfigurationId = Configuration.Id.ToString();
            }
        }
    }
}

/*
 * Backs a WPF family editor in Revit. It keeps observable lists of the family's types and
 * parameters, a filtered and grouped view of the parameters, and the current type. It also exposes
 * commands that edit these through a FamilyManagerService bound to the document that was active at
 * construction. Initialize must run once to fill Types and Parameters. After that, each editing
 * command calls the service and, on success, either patches the lists or rebuilds Parameters with
 * ReloadParameters, then calls SetCurrentTypeParameterValues to re-read values for the current
 * type from a cache keyed by type and parameter wrapper. The import commands open a second family
 * file read-only, show a selection window, and copy parameters, formulas, size tables and per-type
 * values inside one transaction group.
 */
namespace dalnoRex.PartContexts {
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using RenbeRia;
    using RenbeRia.Utils;
    using ModPlusAPI;
    using ModPlusAPI.Abstractions;
    using ModPlusAPI.Enums;
    using ModPlusAPI.IO;
    using ModPlusAPI.Mvvm;
    using ModPlusAPI.Services;
    using ModPlusAPI.Windows;
    using ModPlusStyle.Controls;
    using ModPlusStyle.Controls.Dialogs;
    using Models;
    using Models.ParameterModels;
    using Models.ParameterModels.Editor;
    using Services;
    using ViewModels;
    using Views.Controls;
    using Views.Windows;
    using System.IO;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Analysis;
    using Autodesk.Revit.DB.Architecture;
    using Autodesk.Revit.DB.Electrical;
    using BaseArray = Autodesk.Revit.DB.BaseArray;
    using Document = Autodesk.Revit.DB.Document;
    using Dimension = Autodesk.Revit.DB.Dimension;

    /// <summary>
    /// Bindings to CurrentType, SearchString, IsEditState and DebugMessage rely on the
    /// ObservableObject notifications raised here, while Types and Parameters notify through their
    /// own collection events.
    /// </summary>
    public class EditFamilyContext : ObservableObject
    {
        /// <summary>
        /// Single gateway for reads and writes against the family document; commands call its FM_
        /// methods and update the observable lists only when those report success.
        /// </summary>
        private readonly FamilyManagerService _familyManagerService;
        /// <summary>
        /// Cache of value objects, one per pair of family type and parameter wrapper, filled lazily
        /// by SetCurrentTypeParameterValues so that returning to a type reuses the same object
        /// instead of creating another.
        /// </summary>
        private readonly List<FamilyParameterValue> _parameterValues;

        private string _searchString = string.Empty;
        private FamilyTypeWrapper _currentType;
        private string _debugMessage;

        public EditFamilyContext()
        {
            SpfContext = new SpfContext();
            // When the chosen shared parameter file changes, this handler re-evaluates the status
            // of every shared parameter against the new file.
            SpfContext.CurrentSpfChanged += SpfContextOnCurrentSpfChanged;
            // The service is tied to the document active when this context is created, so
            // construction needs an active UI document to exist.
            _familyManagerService = new FamilyManagerService(ModPlus.UiApplication.ActiveUIDocument.Document);
            _parameterValues = new List<FamilyParameterValue>();

            Types = new ObservableCollection<FamilyTypeWrapper>();
            Parameters = new ObservableCollection<FamilyParameterWrapper>();
            // Only Add notifications are handled. ReloadParameters clears and then re-adds
            // wrappers one by one, so every reloaded shared parameter passes through here and gets
            // its shared-file status set again; Remove and Reset notifications change nothing.
            Parameters.CollectionChanged += (_, args) =>
            {
                if (args != null &&
                    args.Action == NotifyCollectionChangedAction.Add &&
                    args.NewItems != null)
                {
                    foreach (FamilyParameterWrapper parameter in args.NewItems.OfType<FamilyParameterWrapper>().Where(p => p.IsShared))
                    {
                        SpfContext.SetParameterStatus(parameter);
                    }
                }
            };
            // The view filters through ParameterFilter and groups rows by each wrapper's Group
            // property; it has to be refreshed by hand when SearchString changes because the
            // filter cannot observe that property.
            ViewParameterList = new ListCollectionView(Parameters){Filter = ParameterFilter};
            ViewParameterList.GroupDescriptions.Add(new PropertyGroupDescription("Group"));
        }

        public SpfContext SpfContext { get; }

        /// <summary>Gets the family types.</summary>
        public ObservableCollection<FamilyTypeWrapper> Types { get; }

        /// <summary>Gets or sets the current family type.</summary>
        public FamilyTypeWrapper CurrentType
        {
            get => _currentType;
            set
            {
                // The field and the notification update even for null, but the family manager is
                // switched and values are re-read only for a real type.
                _currentType = value;
                OnPropertyChanged();
                
                if (value != null)
                {
                    // SetCurrentTypeParameterValues keys its cache on CurrentType, which already
                    // holds the new value at this point, so each type gets its own value objects.
                    _familyManagerService.FM_SetAsCurrent(value);
                    SetCurrentTypeParameterValues();
                }
            }
        }

        /// <summary>Gets the value indicating whether the family is in the edit state.</summary>
        public bool IsEditState { get; private set; }

        /// <summary>Gets the List of the current family parameters.</summary>
        public ObservableCollection<FamilyParameterWrapper> Parameters { get; }

        /// <summary>Gets the view of parameters list with filter and search options.</summary>
        public ListCollectionView ViewParameterList { get; }

        /// <summary>Gets or sets the parameter search string.</summary>
        public string SearchString
        {
            get => _searchString;
            set
            {
                // Setting the same text again returns early, so the view is not re-filtered
                // needlessly.
                if (_searchString == value)
                    return;
                _searchString = value;
                OnPropertyChanged();
                // Refresh re-runs ParameterFilter over every row in Parameters.
                ViewParameterList.Refresh();
            }
        }

        public string DebugMessage
        {
            get => _debugMessage;
            set
            {
                if (_debugMessage == value) return;
                _debugMessage = value;
                OnPropertyChanged();
            }
        }

        #region Commands
        /// <summary>
        /// Asks for a new type name, rejects an empty answer or a name already in Types, then
        /// creates the type through the service. The suggested default is the current type's name
        /// plus " copy", for example "600x300 copy", or the document title when no type is current.
        /// On success the new wrapper is appended and assigned to CurrentType, which also switches
        /// the family manager to it. The null second argument leaves the command without a
        /// can-execute condition.
        /// </summary>
        public ICommand CreateNewTypeCommand =>
        new RelayCommand(() => SafeExecute.ExecuteAsync(async () =>
        {
            var win = Interop.GetCurrentWindow();
            var typeName = await DialogManager.ShowInputAsync(win, Language.GetItem("t43"), string.Empty,
                new MetroDialogSettings
                {
                    AffirmativeButtonText = Language.GetCommonItem("accept"),
                    NegativeButtonText = Language.GetCommonItem("cancel"),
                    DefaultText = CurrentType != null ? $"{CurrentType.Name} copy" : _familyManagerService.Document.Title
                });
            // A cancelled dialog and an empty entry both end the command without any change.
            if (string.IsNullOrEmpty(typeName))
                return;
            // The comparison is exact and case-sensitive, so "Type A" and "type a" count as
            // different names.
            if (Types.Any(i => i.Name == typeName))
            {
                await DialogManager.ShowMessageAsync(win, string.Format(Language.GetItem("msg6"), typeName));
                return;
            }
            var newType = _familyManagerService.FM_CreateType(typeName);
            if (newType != null)
            {
                Types.Add(newType);
                CurrentType = newType;
            }
        }), null);

        /// <summary>
        /// Renames the current type after the same checks as creation. Entering the unchanged name
        /// ends silently, and the wrapper's Name changes only when the service reports success. The
        /// command is enabled only while a current type exists, which the dialog default and the
        /// checks below depend on.
        /// </summary>
        public ICommand RenameCurrentTypeCommand =>
        new RelayCommand(() => SafeExecute.ExecuteAsync(async () =>
        {
            var win = Interop.GetCurrentWindow();
            var typeName = await DialogManager.ShowInputAsync(win, Language.GetItem("t43"), string.Empty,
                new MetroDialogSettings
                {
                    AffirmativeButtonText = Language.GetCommonItem("accept"),
                    NegativeButtonText = Language.GetCommonItem("cancel"),
                    DefaultText = CurrentType.Name
                });
            if (string.IsNullOrEmpty(typeName))
                return;
            if (CurrentType.Name == typeName)
                return;
            if (Types.Any(i => i.Name == typeName))
            {
                await DialogManager.ShowMessageAsync(win, string.Format(Language.GetItem("msg6"), typeName));
                return;
            }
            if (_familyManagerService.FM_RenameType(typeName))
            {
                CurrentType.Name = typeName;
            }
        }), _ => CurrentType != null);

        /// <summary>
        /// Removes the current type after a yes/no confirmation and then selects a neighbour. The
        /// command is enabled only while more than one type exists, so at least one type remains to
        /// select after the removal.
        /// </summary>
        public ICommand RemoveSelectedTypeCommand =>
        new RelayCommand(() => SafeExecute.ExecuteAsync(async () => {
            var win = Interop.GetCurrentWindow();
            var result = await DialogManager.ShowMessageAsync(win, string.Format(Language.GetItem("msg7"), CurrentType.Name), MessageDialogStyle.AffirmativeAndNegative,
                new MetroDialogSettings {
                    AffirmativeButtonText = Language.GetCommonItem("yes"),
                    NegativeButtonText = Language.GetCommonItem("no"),
                });
            if (result == MessageDialogResult.Negative) return;
            // The index is taken before removal. With types A, B, C and C at index 2 removed,
            // Count becomes 2, which equals the index, so the last type B is selected. With A at
            // index 0 removed, the new Types[0], which is B, is selected.
            var index = Types.IndexOf(CurrentType);
            if (_familyManagerService.FM_RemoveType(CurrentType))
            {
                Types.Remove(CurrentType);
                CurrentType = index == Types.Count ? Types.Last() : Types[index];
            }
        }), _ => Types.Count > 1);

        /// <summary>
        /// Runs when a data grid cell edit ends. Only rows whose value object reports ValueChanged
        /// are written back. After the service writes the value, the whole list is re-read for the
        /// current type, not just the edited row.
        /// </summary>
        public ICommand ValueEditEndingCommand => new RelayCommand<DataGridCellEditEndingEventArgs>(e => SafeExecute.Execute(() => {
            if (e.EditingElement.DataContext is FamilyParameterWrapper familyParameter && 
                familyParameter.Value.ValueChanged)
            {
                SetDebugMessage($"{nameof(ValueEditEndingCommand)} invoked. Column {e.Column.Header}");

                _familyManagerService.FM_SetParameterValue(familyParameter);
                SetCurrentTypeParameterValues();
            }
        }));

        /// <summary>
        /// Prompts for a new parameter name with the old one as default. The list of taken names
        /// excludes the parameter itself, so confirming the unchanged name passes the duplicate
        /// check and still goes to the service; names of other parameters are refused with a
        /// message.
        /// </summary>
        public ICommand RenameParameterCommand => new RelayCommand<FamilyParameterWrapper>(parameter =>
        {
            SafeExecute.ExecuteAsync(async () =>
            {
                var existedNames = Parameters.Where(p => p != parameter).Select(p => p.Name).ToList();
                var win = Interop.GetCurrentWindow();
                var parameterName = await DialogManager.ShowInputAsync(win, Language.GetItem("t41"), null,
                    new MetroDialogSettings {
                        DefaultText = parameter.Name,
                        AffirmativeButtonText = Language.GetCommonItem("accept"),
                        NegativeButtonText = Language.GetCommonItem("cancel")
                    });
                if (string.IsNullOrEmpty(parameterName))
                    return;
                if (existedNames.Contains(parameterName))
                {
                    await DialogManager.ShowMessageAsync(win, string.Format(Language.GetItem("err28"), parameterName));
                    return;
                }

                // The wrapper is renamed only after the service succeeds, and the values for the
                // current type are then re-read.
                if (_familyManagerService.FM_RenameParameter(parameter.FamilyParameter, parameterName))
                {
                    parameter.Name = parameterName;
                    SetCurrentTypeParameterValues();
                }
            });
        });

        /// <summary>
        /// Builds a free name by appending a counter that starts at 1. For a parameter "Width" with
        /// "Width 1" already present, "Width 2" is tried next and used. The check looks only at
        /// names in Parameters. After a successful duplicate the list is rebuilt from the document,
        /// because the new parameter has no wrapper yet.
        /// </summary>
        public ICommand DuplicateParameterCommand => new RelayCommand<FamilyParameterWrapper>(parameter =>
        {
            SafeExecute.Execute(() =>
            {
                var existedNames = Parameters.Select(p => p.Name).ToList();
                var index = 1;
                var name = $"{parameter.Name} {index}";
                while (existedNames.Contains(name))
                {
                    index++;
                    name = $"{parameter.Name} {index}";
                }

                if (_familyManagerService.FM_DuplicateParameter(parameter.FamilyParameter, name))
                {
                    ReloadParameters();
                    SetCurrentTypeParameterValues();
                }
            });
        });

        /// <summary>
        /// Asks for a description text. A cancelled or empty entry returns early, so this command
        /// passes only non-empty text to the service, and it does not refresh the list afterwards.
        /// </summary>
        public ICommand SetDescriptionCommand => new RelayCommand<FamilyParameterWrapper>(parameter =>
        {
            SafeExecute.ExecuteAsync(async () => {
                var win = Interop.GetCurrentWindow();
                var result = await DialogManager.ShowInputAsync(win, Language.GetItem("t172"), Language.GetItem("t173"),
                    new MetroDialogSettings
                    {
                        AffirmativeButtonText = Language.GetCommonItem("accept"),
                        NegativeButtonText = Language.GetCommonItem("cancel")
                    });
                if (string.IsNullOrEmpty(result))
                    return;
                _familyManagerService.FM_SetDescription(parameter.FamilyParameter, result);
            });
        });

        /// <summary>
        /// Asks for confirmation, then removes the parameter through the service; the row leaves
        /// Parameters only when the service reports success.
        /// </summary>
        public ICommand RemoveParameterCommand => new RelayCommand<FamilyParameterWrapper>(parameter =>
        {
            SafeExecute.ExecuteAsync(async () =>
            {
                var win = Interop.GetCurrentWindow();
                var result = await DialogManager.ShowMessageAsync(win, string.Format(Language.GetItem("msg8"), parameter.Name), 
                    MessageDialogStyle.AffirmativeAndNegative,
                    new MetroDialogSettings
                    {
                        AffirmativeButtonText = Language.GetCommonItem("yes"),
                        NegativeButtonText = Language.GetCommonItem("no")
                    });
                if (result == MessageDialogResult.Negative) return;

                if (_familyManagerService.FM_RemoveParameter(parameter.FamilyParameter))
                {
                    Parameters.Remove(parameter);
                    SetCurrentTypeParameterValues();
                }
            });
        });

        /// <summary>
        /// The formula editor runs through the service with the overlay shown, and the finally
        /// block hides the overlay even when the editor throws. Only an accepted formula is copied
        /// into the wrapper's value before the re-read.
        /// </summary>
        public ICommand EditFormulaCommand => new RelayCommand<FamilyParameterWrapper>(parameter =>
        {
            SafeExecute.Execute(() =>
            {
                var win = Interop.GetCurrentWindow();
                win.ShowOverlay();
                try
                {
                    if (_familyManagerService.EditFormula(parameter.FamilyParameter, win, out var formula))
                    {
                        parameter.Value.Formula = formula;
                        SetCurrentTypeParameterValues();
                    }
                }
                finally
                {
                    win.HideOverlay();
                }
            });
        });

        /// <summary>
        /// Receives the grid's selected items. Objects that are not parameter wrappers and
        /// parameters that are not shared are dropped, and an empty result does nothing.
        /// </summary>
        public ICommand ReplaceSharedParametersCommand => new RelayCommand<IList<object>>(objects =>
        {
            SafeExecute.Execute(() =>
            {
                var parameters = objects.OfType<FamilyParameterWrapper>().Where(p => p.IsShared).ToList();
                if (parameters.Count == 0) return;
                ReplaceSharedWithFamilyParameters(parameters);
            });
        });

        /// <summary>
        /// Single-row variant of the conversion to a family parameter. It does no shared check of
        /// its own before handing the parameter over.
        /// </summary>
        public ICommand ReplaceWithFamilyParameterCommand => new RelayCommand<FamilyParameterWrapper>(parameter =>
        {
            SafeExecute.Execute(() =>
            {
                ReplaceSharedWithFamilyParameters(new[] {parameter});
            });
        });

        /// <summary>
        /// Opens an in-window dialog for picking a definition from the current shared parameter
        /// file, given the parameter's name and data type. The first callback is the accept path:
        /// it hides the dialog without awaiting, then replaces the family parameter with the chosen
        /// external definition, passing the current file name, and rebuilds the list on success.
        /// The second callback only hides the dialog.
        /// </summary>
        public ICommand ReplaceWithSharedParameterCommand => new RelayCommand<FamilyParameterWrapper>(parameter =>
        {
            SafeExecute.ExecuteAsync(async () =>
            {
                var mainWindow = Interop.GetCurrentWindow();

                var dialog = new CustomDialog {
                    Title = Language.GetItem("t175"),
                };
                var categoriesListEditViewModel = new SpfSelectDefinitionContext(model =>
                    {
                        DialogManager.HideMetroDialogAsync(mainWindow, dialog);
                        SafeExecute.Execute(() =>
                        {
                            if (_familyManagerService.FM_ReplaceParameter(parameter.FamilyParameter, model.SelectedDefinition.ExternalDefinition, SpfContext.CurrentSpf.Filename))
                            {
                                ReloadParameters();
                                SetCurrentTypeParameterValues();
                            }
                        });
                    },
                    () => DialogManager.HideMetroDialogAsync(mainWindow, dialog),
                    parameter.Name,
                    parameter.FamilyParameter.Definition.GetDataType(),
                    _familyManagerService, 
                    SpfContext);

                dialog.Content = new SpfSelectDefinitionControl {
                    DataContext = categoriesListEditViewModel
                };

                await DialogManager.ShowMetroDialogAsync(mainWindow, dialog, new MetroDialogSettings { FullHeight = true });
            });
        });

        /// <summary>
        /// Opens a dialog over the current Parameters in which both order and group can be changed;
        /// the accept callback applies the groups first and the order second.
        /// </summary>
        public ICommand ReorderParametersCommand => new RelayCommand(() =>
        {
            SafeExecute.ExecuteAsync(async () =>
            {
                var mainWindow = Interop.GetCurrentWindow();

                var dialog = new CustomDialog {
                    Title = Language.GetItem("t178"),
                };

                var categoriesListEditViewModel = new ReorderFamilyParametersContext(model =>
                    {
                        DialogManager.HideMetroDialogAsync(mainWindow, dialog);
                        SafeExecute.Execute(() =>
                        {
                            // For each entry whose chosen group differs from its wrapper's group,
                            // the service changes the group. If any change was made, fresh
                            // wrappers are fetched from the service and attached to the ordered
                            // entries by name, so the reorder call below gets the FamilyParameter
                            // objects the service now reports. First throws if a fetched name has
                            // no matching entry.
                            var orderedParameters = model.GetOrderParameters();
                            var needUpdated = false;
                            foreach (var parameter in orderedParameters.Where(p => p.Group != p.FamilyParameterWrapper.Group))
                            {
                                _familyManagerService.FM_ChangeParameterGroup(parameter.FamilyParameterWrapper.FamilyParameter,
                                    new ParameterGroupModel(parameter.GroupType));
                                needUpdated = true;
                            }

                            if (needUpdated)
                            {
                                foreach (var familyParameterWrapper in _familyManagerService.GetFamilyParameters())
                                {
                                    orderedParameters.First(p => p.Name == familyParameterWrapper.Name)
                                        .FamilyParameterWrapper = familyParameterWrapper;
                                }
                            }
                            // The whole ordered list is passed at once, then Parameters is rebuilt
                            // so the grid shows the new order.
                            _familyManagerService.FM_ReorderParameters(orderedParameters
                                .Select(p => p.FamilyParameterWrapper.FamilyParameter).ToList());
                            ReloadParameters();
                            SetCurrentTypeParameterValues();
                        });
                    },
                    () => DialogManager.HideMetroDialogAsync(mainWindow, dialog), 
                    Parameters);

                dialog.Content = new ReorderFamilyParametersControl {
                    DataContext = categoriesListEditViewModel
                };

                await DialogManager.ShowMetroDialogAsync(mainWindow, dialog, new MetroDialogSettings { FullHeight = true });
            });
        });

        /// <summary>
        /// Both import commands open another family file through InvokeWithOpenedFamily and do
        /// their work inside the action passed to it.
        /// </summary>
        public ICommand ImportParametersFromFamilyCommand => new RelayCommand(() => SafeExecute.Execute(ImportParameters));

        public ICommand ImportFormulaFromFamilyCommand => new RelayCommand<FamilyParameterWrapper>(parameter => SafeExecute.Execute(() => ImportFormula(parameter)));

        /// <summary>
        /// Builds a usage report for each parameter and shows a dialog in which unused ones are
        /// prechecked for removal. Usage comes from built-in status, the formulas of other
        /// parameters, labelled dimensions, labelled arrays, and element parameters that are
        /// associated with a family parameter or that hold an ElementId resolving to a
        /// ParameterElement.
        /// </summary>
        public ICommand RemoveUnusedParametersCommand => new RelayCommand(() =>
        {
            SafeExecute.Execute(() =>
            {
                var parameters = new List<FamilyParameterRemoveStatus>();
                var collector = new ElementCollectorService(_familyManagerService.Document);

                // Any exception while reading FamilyLabel counts the dimension as unlabelled
                // instead of ending the whole scan.
                var positions = collector.GetDimensions().Where(d =>
                {
                    try
                    {
                        return d.FamilyLabel != null;
                    }
                    catch
                    {
                        return false;
                    }
                }).ToList();
                var arrays = collector.GetArrays().Where(a => a.Label != null).ToList();

                var associatedParameters =
                    new List<AssociatedParameter>();
                foreach (var element in collector.GetAllElements())
                {
                    // Bug revit
                    if (element is PropertySetElement)
                    {
                        continue;
                    }

                    // Every parameter of every collected element is checked, and each association
                    // records the family parameter id, the element id and the element parameter's
                    // name for the report text.
                    foreach (var familyParameter in element.Parameters.OfType<Parameter>())
                    {
                        var famPar = _familyManagerService.GetAssociatedFamilyParameter(familyParameter);
                        if (famPar != null)
                        {
                            associatedParameters.Add(new AssociatedParameter(
                                famPar.Id,
                                element.Id,
                                familyParameter.Definition.Name));
                        }

                        // Nested element lookup with parameters
                        if (familyParameter.StorageType == StorageType.ElementId)
                        {
                            // Here the stored id itself is recorded as the family parameter id, so
                            // it later compares directly with familyParameter.FamilyParameter.Id.
                            var id = familyParameter.AsElementId();
                            if (id != null && element.Document.GetElement(id) is ParameterElement)
                            {
                                associatedParameters.Add(new AssociatedParameter(
                                    id,
                                    element.Id,
                                    familyParameter.Definition.Name));
                            }
                        }
                    }
                }

                // Report rows follow the order OrdinalStringComparer gives to the names,
                // independent of the grid's order.
                var orderedParameters = Parameters.OrderBy(p => p.Name, new OrdinalStringComparer());
                foreach (var familyParameter in orderedParameters)
                {
                    var parameter = new FamilyParameterRemoveStatus(familyParameter);
                    if (familyParameter.IsBuiltIn)
                    {
                        parameter.UsedIn.Add(Language.GetItem("t166"));
                    }

                    // Association with formula
                    foreach (var parameterWithFormula in Parameters.Where(p => !string.IsNullOrEmpty(p.Value.Formula)))
                    {
                        // A parameter's own formula is skipped, so a self-reference does not count
                        // as a use; IsParameterUsedInFormula decides whether the name occurs in
                        // another parameter's formula.
                        if (familyParameter == parameterWithFormula)
                        {
                            continue;
                        }

                        if (FamilyManagerService.IsParameterUsedInFormula(parameterWithFormula.Value.Formula,
                            familyParameter.Name))
                        {
                            parameter.UsedIn.Add(string.Format(Language.GetItem("t167"), parameterWithFormula.Name));
                        }
                    }

                    // Association with positions
                    foreach (var pos in positions)
                    {
                        if (pos.FamilyLabel.Id == familyParameter.FamilyParameter.Id)
                        {
                            parameter.UsedIn.Add(string.Format(Language.GetItem("t168"), pos.Id));
                        }
                    }

                    // Association with arrays
                    foreach (var itemArray in arrays)
                    {
                        if (itemArray.Label.Id == familyParameter.FamilyParameter.Id)
                        {
                            parameter.UsedIn.Add(string.Format(Language.GetItem("t169"), itemArray.Id));
                        }
                    }

                    // Association with elements
                    foreach (var associatedParameter in associatedParameters)
                    {
                        if (associatedParameter.FamilyParameterId == familyParameter.FamilyParameter.Id)
                        {
                            parameter.UsedIn.Add(string.Format(Language.GetItem("t170"),
                                associatedParameter.ElementParameterName, associatedParameter.ElementId));
                        }
                    }

                    // Entries for which CanRemoved holds start checked, so accepting the dialog
                    // without changes removes exactly those.
                    if (parameter.CanRemoved)
                        parameter.IsChecked = true;

                    parameters.Add(parameter);
                }

                var mainWindow = Interop.GetCurrentWindow();
                var dialog = new CustomDialog {
                    Title = Language.GetItem("t163"),
                };
                var context = new SelectUnusedFamilyParametersContext(
                    model => SafeExecute.Execute(() =>
                    {
                        // Removal is attempted for each checked entry. A row leaves Parameters
                        // only when the service removes it, and a single re-read follows all the
                        // removals.
                        DialogManager.HideMetroDialogAsync(mainWindow, dialog);

                        foreach (var familyParameter in model.Parameters.Where(p => p.IsChecked).Select(p => p.Parameter))
                        {
                            if (_familyManagerService.FM_RemoveParameter(familyParameter.FamilyParameter))
                                Parameters.Remove(familyParameter);
                        }

                        SetCurrentTypeParameterValues();
                    }),
                    () => { DialogManager.HideMetroDialogAsync(mainWindow, dialog); }, parameters);

                dialog.Content = new SelectUnusedFamilyParametersControl {
                    DataContext = context
                };

                // The dialog is shown without awaiting, so the command returns while the dialog
                // stays open and the callbacks do the rest.
                DialogManager.ShowMetroDialogAsync(mainWindow, dialog);
            });
        });

        /// <summary>
        /// Built-in parameters are filtered out before counting, so the confirmation shows how many
        /// removals will be attempted. For example, 5 selected rows with 2 built-in give 3.
        /// </summary>
        public ICommand RemoveSelectedParametersCommand => new RelayCommand<IList<object>>(objects =>
        {
            SafeExecute.ExecuteAsync(async () =>
            {
                var familyParameterWrappers = 
                    objects.OfType<FamilyParameterWrapper>().Where(p => !p.IsBuiltIn).ToList();
                if (familyParameterWrappers.Count == 0) return;

                var win = Interop.GetCurrentWindow();
                var result = await DialogManager.ShowMessageAsync(win, string.Format(Language.GetItem("msg9"), familyParameterWrappers.Count), MessageDialogStyle.AffirmativeAndNegative,
                    new MetroDialogSettings
                    {
                        AffirmativeButtonText = Language.GetCommonItem("yes"),
                        NegativeButtonText = Language.GetCommonItem("no"),
                    });
                if (result == MessageDialogResult.Negative) return;

                foreach (var familyParameter in familyParameterWrappers)
                {
                    if (_familyManagerService.FM_RemoveParameter(familyParameter.FamilyParameter))
                        Parameters.Remove(familyParameter);
                }

                SetCurrentTypeParameterValues();
            });
        });

        /// <summary>
        /// With one selected parameter, the dialog title names it, its current group is
        /// preselected, and editing is enabled only if it is not shared. With several, no group is
        /// preselected and editing is enabled if any of them is not shared.
        /// </summary>
        public ICommand ChangeParameterGroupCommand => new RelayCommand<IList<object>>(objects =>
        {
            SafeExecute.Execute(() =>
            {
                var parameters = objects.OfType<FamilyParameterWrapper>().ToList();

                var win = Interop.GetCurrentWindow();

                string title;
                string parameterGroup;
                bool isEnable;
                if (parameters.Count == 1)
                {
                    var parameter = parameters.First();
                    title = string.Format(Language.GetItem("t138"), parameter.Name);
                    parameterGroup = parameter.Group;
                    isEnable = !parameter.IsShared;
                }
                else
                {
                    title = Language.GetItem("t42");
                    parameterGroup = string.Empty;
                    isEnable = parameters.Any(p => !p.IsShared);
                }

                var dialog = new CustomDialog {Title = title};
                var groupSelectViewModel = new SelectGroupContext(model =>
                    {
                        DialogManager.HideMetroDialogAsync(win, dialog);

                        if (model.SelectedGroup != null)
                        {
                            SafeExecute.Execute(() =>
                            {
                                var needUpdate = false;

                                // Parameters whose group display name already equals the chosen
                                // one are skipped. The list is rebuilt only when at least one
                                // group change succeeded.
                                foreach (var parameter in parameters)
                                {
                                    if (model.SelectedGroup.DisplayName != parameter.Group)
                                    {
                                        if (_familyManagerService.FM_ChangeParameterGroup(parameter.FamilyParameter,
                                            model.SelectedGroup))
                                        {
                                            needUpdate = true;
                                        }
                                    }
                                }

                                if (needUpdate)
                                {
                                    ReloadParameters();
                                    SetCurrentTypeParameterValues();
                                }
                            });
                        }
                    },
                    () =>
                    {
                        DialogManager.HideMetroDialogAsync(win, dialog);
                    },
                    _familyManagerService.ParameterGroups, parameterGroup, isEnable);

                dialog.Content = new SelectGroupControl {
                    DataContext = groupSelectViewModel
                };

                DialogManager.ShowMetroDialogAsync(win, dialog);
            });
        });

        /// <summary>
        /// The multi-binding passes the toggled row first and the grid's selected items second. The
        /// toggled row's instance/type setting is copied to every other selected row.
        /// </summary>
        public ICommand IsCreateForInstanceChangedCommand => new RelayCommand<MultiBindingParameters>(parameters =>
        {
            SafeExecute.Execute(() =>
            {
                var sourceParameter = (FamilyParameterWrapper)parameters.Parameters[0];
                var parameterWrappers = ((IList<object>)parameters.Parameters[1]).OfType<FamilyParameterWrapper>().ToList();
                foreach (var parameterWrapper in parameterWrappers)
                {
                    if (parameterWrapper == sourceParameter) continue;
                    parameterWrapper.InstanceOrType = sourceParameter.InstanceOrType;
                }
            });
        });

        /// <summary>
        /// Same propagation for the lock flag, skipping rows whose IsParameterLockable is false.
        /// </summary>
        public ICommand IsParameterLockedChangedCommand => new RelayCommand<MultiBindingParameters>(parameters =>
        {
            SafeExecute.Execute(() =>
            {
                var sourceParameter = (FamilyParameterWrapper)parameters.Parameters[0];
                var parameterWrappers = ((IList<object>)parameters.Parameters[1]).OfType<FamilyParameterWrapper>().ToList();
                foreach (var parameterWrapper in parameterWrappers)
                {
                    if(!parameterWrapper.IsParameterLockable) continue;
                    if (parameterWrapper == sourceParameter) continue;
                    parameterWrapper.IsParameterLocked = sourceParameter.IsParameterLocked;
                }
            });
        });
        #endregion

        /// <summary>
        /// Must run once before the view is used. CreateTypeIfNoAny runs before the types are read,
        /// so the list includes any type it creates. The field is set directly instead of through
        /// CurrentType, so the family manager is not switched here; values are read once at the
        /// end, after Parameters is filled.
        /// </summary>
        public void Initialize()
        {
            SafeExecute.Execute(() =>
            {
                _familyManagerService.CreateTypeIfNoAny();

                foreach (var type in _familyManagerService.GetFamilyTypes())
                {
                    Types.Add(type);
                }

                _currentType = _familyManagerService.GetCurrent(Types);
                OnPropertyChanged(nameof(CurrentType));

                // Families of the rebar shape category get IsEditState false, and all others get
                // true. The notification is raised by hand because the property has a plain
                // auto-setter.
                if (_familyManagerService.GetFamilyCategory().Is(BuiltInCategory.OST_RebarShape))
                {
                    IsEditState = false;
                }
                else
                {
                    IsEditState = true;
                }
                OnPropertyChanged(nameof(IsEditState));

                foreach (FamilyParameterWrapper familyParameter in _familyManagerService.GetFamilyParameters())
                {
                    Parameters.Add(familyParameter);
                }
                SetCurrentTypeParameterValues();
            });
        }

        /// <summary>
        /// Re-reads each parameter's value for CurrentType. Value objects are looked up in the
        /// cache with == on both type and wrapper, and a missing pair gets a new object that is
        /// added to the cache. In both branches the service reads into the object, which is then
        /// assigned to the wrapper. After ReloadParameters the wrappers are new objects, so their
        /// first pass always creates new cache entries.
        /// </summary>
        private void SetCurrentTypeParameterValues()
        {
            foreach (FamilyParameterWrapper familyParameter in Parameters)
            {
                var parameterValue = _parameterValues.FirstOrDefault(v => v.FamilyType == CurrentType && v.FamilyParameter == familyParameter);
                if (parameterValue == null)
                {
                    parameterValue = new FamilyParameterValue(CurrentType, familyParameter);
                    _parameterValues.Add(parameterValue);

                    _familyManagerService.ReadParameterValue(familyParameter, parameterValue);
                    familyParameter.Value = parameterValue;
                }
                else
                {
                    _familyManagerService.ReadParameterValue(familyParameter, parameterValue);
                    familyParameter.Value = parameterValue;
                }
            }
        }

        /// <summary>Filter for parameters list</summary>
        private bool ParameterFilter(object obj)
        {
            // Case-insensitive substring match on the parameter name; items that are not parameter
            // wrappers are hidden. For example, the search "wid" keeps "Width" and "Frame width".
            return obj is FamilyParameterWrapper p
                   && p.Name.IndexOf(SearchString, StringComparison.OrdinalIgnoreCase) > -1;
        }

        /// <summary>
        /// Turns each given parameter into a family parameter through the service. The list is
        /// rebuilt only if at least one replacement succeeded, but values are re-read in every
        /// case.
        /// </summary>
        private void ReplaceSharedWithFamilyParameters(IEnumerable<FamilyParameterWrapper> parameters)
        {
            bool needUpdate = false;
            foreach (var parameter in parameters)
            {
                if (_familyManagerService.FM_ReplaceParameter(parameter.FamilyParameter))
                    needUpdate = true;
            }

            if(needUpdate)
                ReloadParameters();

            SetCurrentTypeParameterValues();
        }

        /// <summary>
        /// Clear raises a Reset and each Add raises an Add notification, which re-applies the
        /// shared-file status. The wrappers come fresh from the service, so cached value objects
        /// keyed on the old wrappers no longer match.
        /// </summary>
        private void ReloadParameters()
        {
            Parameters.Clear();
            foreach (var familyParameter in _familyManagerService.GetFamilyParameters())
            {
                Parameters.Add(familyParameter);
            }
        }

        /// <summary>
        /// Prepares the import window inside the opened source family. It builds a type map that
        /// pairs each current type with a source type by position, and lists the source parameters
        /// marked with whether they may be checked. A family with no types is represented by one
        /// wrapper of its family manager's current type, named after the document title.
        /// </summary>
        private void ImportParameters()
        {
            InvokeWithOpenedFamily(family =>
            {
                var sourceFamilyManagerService = family.GetFamilyManagerService();
                // Copy types
                var typeMapItems = new List<TypeMapItem>();
                var sourceTypes = sourceFamilyManagerService.GetFamilyTypes().ToList();
                if (!sourceTypes.Any())
                    sourceTypes.Add(new FamilyTypeWrapper(null, sourceFamilyManagerService.Document.FamilyManager.CurrentType) {Name = sourceFamilyManagerService.Document.Title});
                var currentTypes = _familyManagerService.GetFamilyTypes().ToList();
                if (!currentTypes.Any())
                    currentTypes.Add(new FamilyTypeWrapper(null, _familyManagerService.Document.FamilyManager.CurrentType) { Name = _familyManagerService.Document.Title });
                // Pairing is by index. With current types T1, T2, T3 and source types S1, S2, T1
                // and T2 take the entries at positions 0 and 1 of ImportFamilyTypes, and T3 takes
                // the last entry.
                for (int i = 0; i < currentTypes.Count; i++)
                {
                    var familyType = currentTypes[i];
                    var typeMap = new TypeMapItem(familyType, sourceTypes);
                    typeMap.ImportFamilyType = i < sourceTypes.Count ? typeMap.ImportFamilyTypes[i] : typeMap.ImportFamilyTypes.Last();
                    typeMapItems.Add(typeMap);
                }

                // Copy parameters
                var parameters = new List<FamilyParameterWrapper>();
                foreach (var sourceParameter in sourceFamilyManagerService.GetFamilyParameters())
                {
                    // A parameter cannot be checked when it is built-in, when it is a family
                    // parameter whose name already exists here, or when it is shared and either
                    // its name or its non-empty GUID already exists here. The formula is copied
                    // into a fresh value object so that the window and the later matching can read
                    // it.
                    sourceParameter.CanCheck = true;
                    sourceParameter.Value = new FamilyParameterValue()
                    {
                        Formula = sourceParameter.FamilyParameter.Formula
                    };
                    if (sourceParameter.IsBuiltIn)
                        sourceParameter.CanCheck = false;
                    if (sourceParameter.IsFamilyParameter)
                    {
                        if (Parameters.Any(p => p.Name == sourceParameter.Name))
                            sourceParameter.CanCheck = false;
                    }

                    if (sourceParameter.IsShared)
                    {
                        if (Parameters.Any(p => p.Name == sourceParameter.Name
                            || (p.Guid != Guid.Empty && p.Guid == sourceParameter.Guid)))
                            sourceParameter.CanCheck = false;
                    }

                    parameters.Add(sourceParameter);
                }

                var context = new ImportParametersContext(typeMapItems, parameters);
                var window = new ImportParametersWindow(family.Name)
                {
                    Owner = Interop.GetCurrentWindow(),
                    DataContext = context
                };
                // The overlay shown here is hidden by the finally block in InvokeWithOpenedFamily
                // once the window has closed.
                Interop.GetCurrentWindow().ShowOverlay();
                if (window.ShowDialog().GetValueOrDefault())
                {
                    SafeExecute.Execute(() =>
                    {
                        // Runs only when the window is confirmed; the list is rebuilt afterwards
                        // so the imported parameters appear.
                        ImportParameters(context, currentTypes, sourceFamilyManagerService);
                        ReloadParameters();
                        SetCurrentTypeParameterValues();
                    });
                }
            });
        }

        /// <summary>
        /// Runs the import inside one transaction group, in this order: create the checked
        /// parameters, match each new one back to its source, optionally copy size tables named in
        /// formulas, copy values type by type for parameters without a formula, restore the current
        /// type, and set formulas last. Per-parameter failures are collected in a result service
        /// and shown at the end instead of stopping the import.
        /// </summary>
        private void ImportParameters(ImportParametersContext context, List<FamilyTypeWrapper> currentTypes, FamilyManagerService familyManagerService)
        {
            var resultService = new ResultService();

            // Use Transaction group
            using var transactionGroup = new TransactionGroup(_familyManagerService.Document);
            // Assimilate at the end merges the inner transactions into a single undo step.
            transactionGroup.Start(Language.GetPluginLocalName(ModPlusConnector.Instance) + ": " + Language.GetItem("t183"));

            // Copy parameters
            var importParams = new List<ImportedParameter>();
            foreach (var parameter in context.Parameters.Where(p => p.CanCheck && p.IsChecked))
            {
                try
                {
                    // A failed creation is reported and skipped, so importParams holds only
                    // parameters that were actually created.
                    importParams.Add(new ImportedParameter(_familyManagerService.FM_ImportParameter(parameter.FamilyParameter, parameter.IsParameterLocked)));
                }
                catch (Exception e)
                {
                    resultService.Add($"{Language.GetItem("err30")} {e.Message}", parameter.Name, ResultItemType.Error);
                }
            }

            // Match parameters
            foreach (var importParameter in importParams)
            {
                // The source is found by the created parameter's name. When none matches and the
                // parameter is shared, the shared source with the same GUID is used instead, and a
                // warning names that source, whose name differs from the created one.
                var targetParameter =
                    context.Parameters.FirstOrDefault(p => p.Name == importParameter.FamilyParameter.Definition.Name);
                if (targetParameter == null && importParameter.FamilyParameter.IsShared)
                {
                    targetParameter = context.Parameters.Where(p => p.IsShared)
                        .First(p => p.FamilyParameter.GUID.Equals(importParameter.FamilyParameter.GUID));
                    resultService.Add(string.Format(Language.GetItem("msg45"), targetParameter.Name), importParameter.Name, ResultItemType.Warning);
                }

                importParameter.SourceParameter = targetParameter;

                // Only parameters whose source had a formula carry one. These are left out of
                // value copying and get their formula set at the end.
                if (!string.IsNullOrEmpty(targetParameter.Value.Formula))
                    importParameter.Formula = targetParameter.Value.Formula;
            }

            // Import lookup tables
            if (context.ImportLookupTables)
            {
                // A size table is copied when a formula contains its name: it is exported from the
                // source family and imported here. The loop runs backwards so that RemoveAt keeps
                // the remaining indexes valid. After a successful import the file is deleted, the
                // name is removed so no later formula imports it again, and the search for this
                // parameter stops. If the delete throws, the name stays and the search continues.
                IList<string> sizeTableNames = familyManagerService.GetSizeTableNames();

                foreach (var importParameter in importParams.Where(p => !string.IsNullOrEmpty(p.Formula)))
                {
                    for (int sizeTableNameIndex = sizeTableNames.Count - 1; sizeTableNameIndex >= 0; sizeTableNameIndex--)
                    {
                        var sizeTableName = sizeTableNames[sizeTableNameIndex];
                        if (importParameter.Formula.Contains(sizeTableName))
                        {
                            // Exported files go to a ModPlus\SizeTables folder under the user's
                            // temp path; CreateDirectory leaves an existing folder as it is.
                            var fileDirectory = Path.Combine(Path.GetTempPath(), "ModPlus", "SizeTables");
                            Directory.CreateDirectory(fileDirectory);
                            var filePath = Path.Combine(fileDirectory, sizeTableName + ".csv");
                            familyManagerService.ExportSizeTable(sizeTableName, filePath);
                            string error;
                            // Each size table import runs in its own transaction within the group,
                            // and a non-empty error string is reported while the name stays in the
                            // list.
                            using (var t = new Transaction(_familyManagerService.Document, "Import size table"))
                            {
                                t.Start();
                                error = _familyManagerService.ImportSizeTable(filePath);
                                t.Commit();
                            }
                            if (string.IsNullOrEmpty(error))
                            {
                                try
                                {
                                    File.Delete(filePath);
                                    sizeTableNames.RemoveAt(sizeTableNameIndex);
                                    break;
                                }
                                catch
                                {
                                }
                            }
                            else
                            {
                                resultService.Add(error, ResultItemType.Error);
                            }
                        }
                    }
                }
            }

            // The current type is saved because the loop switches the family manager's current
            // type for each target; it is restored after the loop.
            var currentFamilyType = _familyManagerService.Document.FamilyManager.CurrentType;

            // Set types
            foreach (var currentFamilyType2 in currentTypes)
            {
                // Types whose IsDefault is true are not made current, so their values are written
                // into whichever type is current at that moment.
                if (!currentFamilyType2.IsDefault)
                {
                    using (var t = new Transaction(_familyManagerService.Document, "Set type"))
                    {
                        t.Start();
                        _familyManagerService.Document.FamilyManager.CurrentType = currentFamilyType2.FamilyType;
                        t.Commit();
                    }
                }

                // Each current type has its own map entry, and the import type chosen in that
                // entry supplies the values.
                var typeMapItem = context.TypeMapItems.First(i => i.CurrentFamilyType == currentFamilyType2);
                // Set values
                using (var t = new Transaction(_familyManagerService.Document, "Set values"))
                {
                    t.Start();
                    foreach (var importParameter in importParams.Where(p => string.IsNullOrEmpty(p.Formula)))
                    {
                        var sourceFamilyType = typeMapItem.ImportFamilyType.FamilyType;
                        var sourceParameter = importParameter.SourceParameter.FamilyParameter;
                        // Values are copied by storage type. Integer and double values go through
                        // the nullable Value of the source type's getter, and strings are copied
                        // directly. Any other storage type, such as ElementId, only adds a
                        // warning.
                        if (sourceParameter.StorageType == StorageType.Integer)
                        {
                            _familyManagerService.Document.FamilyManager.Set(importParameter.FamilyParameter,
                                sourceFamilyType.AsInteger(sourceParameter).Value);
                        }
                        else if (sourceParameter.StorageType == StorageType.Double)
                        {
                            _familyManagerService.Document.FamilyManager.Set(importParameter.FamilyParameter,
                                sourceFamilyType.AsDouble(sourceParameter).Value);
                        }
                        else if (sourceParameter.StorageType == StorageType.String)
                        {
                            _familyManagerService.Document.FamilyManager.Set(importParameter.FamilyParameter,
                                sourceFamilyType.AsString(sourceParameter));
                        }
                        else
                        {
                            resultService.Add(Language.GetItem("err32"), importParameter.Name, ResultItemType.Warning);
                        }
                    }
                    t.Commit();
                }
            }

            using (var t = new Transaction(_familyManagerService.Document, "Set type"))
            {
                t.Start();
                _familyManagerService.Document.FamilyManager.CurrentType = currentFamilyType;
                t.Commit();
            }

            // Set formula
            var importParamsWithFormula = new List<Tuple<ImportedParameter, int>>();
            foreach (var importParameter in importParams.Where(p => !string.IsNullOrEmpty(p.Formula)))
            {
                var weight = 0;

                foreach (var parameter in importParams)
                {
                    if (importParameter == parameter)
                        continue;
                    if (importParameter.Formula.Contains(parameter.Name))
                        weight++;
                }
                importParamsWithFormula.Add(new Tuple<ImportedParameter, int>(importParameter, weight));
            }
            foreach (var importParameter in importParamsWithFormula.OrderBy(p => p.Item2).Select(p => p.Item1))
            {
                // A formula that fails is reported with the service's error text, and the
                // remaining formulas are still tried.
                if (!_familyManagerService.TrySetFormula(importParameter.FamilyParameter,
                    importParameter.Formula, out var error))
                {
                    resultService.Add($"{Language.GetItem("err31")} {error}", importParameter.Name,
                        ResultItemType.Error);
                }
            }

            transactionGroup.Assimilate();
            // The collected messages are shown only after the group has been assimilated.
            resultService.Show(Interop.GetCurrentWindow());
        }

        /// <summary>
        /// Lists only the source parameters that have a formula, lets the user pick one, and tries
        /// to set its formula on the given parameter. On success the wrapper's formula is updated
        /// and values are re-read. On failure a message box shows the error and the wrapper keeps
        /// its old formula.
        /// </summary>
        private void ImportFormula(FamilyParameterWrapper parameter)
        {
            InvokeWithOpenedFamily(family =>
            {
                var sourceFamilyManagerService = family.GetFamilyManagerService();

                var sourceParameters = new List<FamilyParameterWrapper>();
                foreach (var sourceParameter in sourceFamilyManagerService.GetFamilyParameters())
                {
                    if (!string.IsNullOrEmpty(sourceParameter.FamilyParameter.Formula))
                    {
                        sourceParameter.Value = new FamilyParameterValue()
                        {
                            Formula = sourceParameter.FamilyParameter.Formula
                        };
                        sourceParameters.Add(sourceParameter);
                    }
                }

                var importFormulaWindow = new ImportFormulaWindow(family.Name, sourceParameters) { Owner = Interop.GetCurrentWindow() };
                Interop.GetCurrentWindow().ShowOverlay();
                // A formula is applied only when the window returns true and a row is selected in
                // its grid.
                if (importFormulaWindow.ShowDialog().GetValueOrDefault()
                    && importFormulaWindow.DgParameters.SelectedItem is FamilyParameterWrapper selectedParameter)
                {
                    if (_familyManagerService.TrySetFormula(parameter.FamilyParameter, selectedParameter.Value.Formula, out var error))
                    {
                        parameter.Value.Formula = selectedParameter.Value.Formula;
                        SetCurrentTypeParameterValues();
                    }
                    else
                    {
                        MessageBox.Show($"{Language.GetItem("err19")}. {Language.GetCommonItem("error")}: {error}", MessageBoxIcon.Error);
                    }
                }
            });
        }

        /// <summary>
        /// Runs the action against a read-only copy of a family file chosen by the user. The finally
        /// block reactivates the original document before closing the copy, so the active document
        /// is this one again. If the family has no file on disk, only a message is shown.
        /// </summary>
        private void InvokeWithOpenedFamily(Action<FamilyWrapper> action)
        {
            var filePath = _familyManagerService.Document.PathName;
            if (!File.Exists(filePath))
            {
                DialogManager.ShowMessageAsync(Interop.GetCurrentWindow(), Language.GetItem("msg44"));
            }
            else
            {
                var openFileDialog = new Microsoft.Win32.OpenFileDialog { Filter = "*.rfa|*.rfa" };
                if (openFileDialog.ShowDialog(Interop.GetCurrentWindow()) != true)
                    return;
                // A null result returns before the action runs, so no overlay has been shown yet
                // that would need hiding.
                var source = new FamilyCollectorService(null).GetReadOnlyFamilyFromFile(openFileDialog.FileName);
                if (source == null)
                    return;
                try
                {
                    action.Invoke(source);
                }
                finally
                {
                    Interop.GetCurrentWindow().HideOverlay();
                    // OpenAndActivateDocument takes a file path, which is why the import commands
                    // require this family to have a file on disk.
                    ModPlus.UiApplication.OpenAndActivateDocument(filePath);
                    source.Close();
                }
            }
        }

        /// <summary>
        /// Only shared parameters are re-evaluated, since their status depends on the current
        /// shared parameter file.
        /// </summary>
        private void SpfContextOnCurrentSpfChanged(object sender, SpfFile e)
        {
            foreach (var familyParameter in Parameters.Where(p => p.IsShared))
            {
                SpfContext.SetParameterStatus(familyParameter);
            }
        }

        private void SetDebugMessage(string message)
        {
        }

        /// <summary>
        /// Record of one use found while scanning elements: the family parameter id it points to,
        /// the element that uses it, and the element parameter's name. These feed the report text.
        /// </summary>
        private class AssociatedParameter
        {
            public AssociatedParameter(ElementId familyParameterId, ElementId elementId, string elementParameterName)
            {
                FamilyParameterId = familyParameterId;
                ElementId = elementId;
                ElementParameterName = elementParameterName;
            }

            public ElementId FamilyParameterId { get; }

            public ElementId ElementId { get; }

            public string ElementParameterName { get; }
        }

        /// <summary>
        /// Holds a parameter created by the import together with what is needed to finish it: its
        /// name captured at creation, the formula taken from its matched source, and that source
        /// wrapper, which supplies the per-type values.
        /// </summary>
        private class ImportedParameter
        {
            public ImportedParameter(FamilyParameter familyParameter)
            {
                FamilyParameter = familyParameter;
                Name = familyParameter.Definition.Name;
            }

            public FamilyParameter FamilyParameter { get; }

            public string Name { get; }

            public string Formula { get; set; }

            public FamilyParameterWrapper SourceParameter { get; set; }
        }
    }
}

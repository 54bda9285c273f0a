/*
 * Backs the screen that creates or updates project parameters in the active Revit document,
 * working on the base class's Parameters rows of type CreateProjectParameter. Rows arrive by hand,
 * from the shared parameter file picker, from presets or from Excel. Preset and Excel rows, and
 * edited custom rows, are matched against CurrentDocumentParameters to set ExistInModelId. Execute
 * hides the window, writes the checked rows inside one Revit transaction group, reloads the
 * document parameters, matches the rows again and shows a result report. Commands bound with
 * MultiBindingParameters expect the clicked row at index 0 and the grid's selected items as an
 * IList<object> at index 1, so edits reach every selected row.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RenbeRia;
using RenbeRia.Models;
using RenbeRia.Utils;
using RenbeRia.View.Controls;
using RenbeRia.ViewModels;
using ModPlusAPI;
using ModPlusAPI.IO;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Services;
using ModPlusStyle.Controls;
using ModPlusStyle.Controls.Dialogs;
using dalnoRex.Enums;
using dalnoRex.Extensions;
using dalnoRex.Models;
using dalnoRex.Models.ParameterModels;
using dalnoRex.Models.ParameterModels.Create;
using dalnoRex.Models.Presets;
using dalnoRex.Services;
using dalnoRex.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Application = Autodesk.Revit.ApplicationServices.Application;

namespace dalnoRex.PartContexts
{
    /// <inheritdoc />
    public class CreateInProjectContext : BaseCreateContext
    {
        /// <summary>
        /// Built with the same ParameterFactory as the hand-made rows; used only by ExportToExcel
        /// and ImportFromExcel.
        /// </summary>
        private readonly ExcelExportImportService _excelExportImportService;
        /// <summary>
        /// Writes one row to the document and returns Created, Updated or UpdateSkipped; only
        /// AddParametersToModel calls it.
        /// </summary>
        private readonly CreateParameterService _createParameterService;

        public CreateInProjectContext(MainContext mainContext)
            : base(mainContext)
        {
            _createParameterService = new CreateParameterService();
            _excelExportImportService = new ExcelExportImportService(ParameterFactory, null);
            // Made once here, while the other commands below build a new RelayCommand on every
            // get.
            AddSpfParametersCommand = new RelayCommand(AddSpfParameters);
            
            // The last two arguments name the row's display property and its visibility flag as
            // plain strings, so renaming those row properties is not caught by the compiler.
            DefaultValueHeaderContext = new HeaderFilterContext(
                Parameters, Language.GetItem("t54"), "DefaultValue", "IsVisibleByDefaultValue");
            AllowVaryBetweenGroupsHeaderContext = new HeaderFilterContext(
                Parameters, Language.GetItem("t53"), "AllowVaryBetweenGroupsString", "IsVisibleByAllowVaryBetweenGroups");
            CategoriesHeaderContext = new HeaderFilterContext(
                Parameters, Language.GetItem("t55"), "CategoryToolTipDisplayString", "IsVisibleByCategoryToolTipDisplayString", true);
        }

        /// <summary>Фильтр для текста в значении по умолчанию</summary>
        public HeaderFilterContext DefaultValueHeaderContext { get; }

        /// <summary>Фильтр для AllowVaryBetweenGroups</summary>
        public HeaderFilterContext AllowVaryBetweenGroupsHeaderContext { get; }

        /// <summary>Фильтр для CategoriesToolTipDisplayString</summary>
        public HeaderFilterContext CategoriesHeaderContext { get; }

        #region Commands

        /// <summary>Выполняет загрузку параметров</summary>
        public ICommand ExecuteCommand
        {
            get
            {
                // Enabled while at least one row is checked and has at least one category; Execute
                // itself then takes rows that are checked and report CanCreate.
                return new RelayCommand(
                    Execute,
                    _ => Parameters.OfType<CreateProjectParameter>().Any(i => i.IsChecked && i.Categories.Count > 0));
            }
        }

        /// <summary>Добавить определяемый пользователем параметр проекта</summary>
        public ICommand AddProjectParameter
        {
            get
            {
                // The command parameter is the grid itself, so the new row can be scrolled into
                // view once it is in the collection.
                return new RelayCommand<DataGrid>(
                    dataGrid =>
                    {
                        SafeExecute.Execute(() =>
                        {
                            // CheckValidFill runs before the row is added, so the grid shows its
                            // validity state from the start.
                            var parameter = ParameterFactory.CreateProjectCustomParameter();
                            parameter.CheckValidFill();
                            Parameters.Add(parameter);
                            dataGrid.ScrollIntoView(parameter);
                        });
                    });
            }
        }

        /// <summary>Редактировать список категорий</summary>
        public ICommand EditCategoriesListCommand
        {
            get
            {
                return new RelayCommand<MultiBindingParameters>(
                    parameters =>
                    {
                        SafeExecute.Execute(() =>
                        {
                            // Index 1 holds the grid's selected items; anything that is not a
                            // CreateProjectParameter is dropped.
                            var parameterModels = ((IList<object>)parameters.Parameters[1]).OfType<CreateProjectParameter>().ToList();
                            var customDialog = new CustomDialog { Title = Language.GetItem("RevitDlls", "h47") };
                            var win = Interop.GetCurrentWindow();
                            // Preselection starts from the first row's categories and is cleared
                            // as soon as another row has a different count or a category not in
                            // that list. Example: rows {Walls, Doors} and {Doors, Walls} keep
                            // both; {Walls, Doors} and {Walls} clear it, so the dialog opens with
                            // nothing ticked.
                            var types = parameterModels.First().Categories.ToList();
                            foreach (var parameterModel in parameterModels.Skip(1))
                            {
                                if (types.Count != parameterModel.Categories.Count)
                                {
                                    types.Clear();
                                    break;
                                }

                                foreach (var category in parameterModel.Categories)
                                {
                                    if (types.All(c => c.BuiltInCategory != category.BuiltInCategory))
                                    {
                                        types.Clear();
                                        break;
                                    }
                                }
                            }

                            // The first callback accepts: it hides the dialog and gives every
                            // selected row the same ticked categories; the second only hides the
                            // dialog.
                            var vm = new CategoriesListEditViewModel(
                                model =>
                                {
                                    DialogManager.HideMetroDialogAsync(win, customDialog);
                                    var selectedCategories = model.Categories.Where(c => c.IsSelected).ToList();
                                    foreach (var parameterModel in parameterModels)
                                    {
                                        parameterModel.SetCategories(selectedCategories);
                                    }
                                },
                                _ => DialogManager.HideMetroDialogAsync(win, customDialog),
                                types,
                                new RevitBuiltInCategoryFactory().GetBindableRevitBuiltInCategories())
                            {
                                IsEnabledCheckAll = true
                            };
                            customDialog.Content = new CategoriesListEdit { DataContext = vm };
                            // The show is not awaited; the changes happen later in the view model
                            // callbacks.
                            DialogManager.ShowMetroDialogAsync(win, customDialog);
                        });
                    });
            }
        }

        /// <summary>Если изменился AllowVaryBetweenGroups в главном параметре</summary>
        public ICommand AllowVaryBetweenGroupsChangedCommand
        {
            get
            {
                return new RelayCommand<MultiBindingParameters>(
                    parameters =>
                    {
                        SafeExecute.Execute(() =>
                        {
                            // Index 0 is the row whose AllowVaryBetweenGroups changed; its new
                            // value is copied to the other selected rows.
                            var eventSender = (CreateProjectParameter)parameters.Parameters[0];
                            var parameterModels = ((IList<object>)parameters.Parameters[1]).OfType<CreateProjectParameter>().ToList();
                            foreach (var parameterModel in parameterModels)
                            {
                                // The sender is skipped so it is not assigned its own value again.
                                if (ReferenceEquals(parameterModel, eventSender))
                                {
                                    continue;
                                }

                                parameterModel.AllowVaryBetweenGroups = eventSender.AllowVaryBetweenGroups;
                            }
                        });
                    });
            }
        }

        /// <summary>Скопировать категории в буфер обмена</summary>
        public ICommand CopyCategoriesToClipBoardCommand
        {
            get
            {
                return new RelayCommand<CreateProjectParameter>(
                    parameter =>
                    {
                        SafeExecute.Execute(() =>
                        {
                            // The text is a fixed prefix followed by category names joined by ';',
                            // the layout that PasteCategoriesFromClipboardCommand and
                            // IsEnabledPasteCategoriesFromClipboard look for.
                            var text = "PARAMETER_CATEGORIES:" + string.Join(
                                           ";",
                                           parameter.Categories.Select(c => c.SourceBuiltInCategory));
                            if (ClipboardUtils.CopyToClipboard(text))
                                Interop.GetCurrentWindow().ShowNotification(
                                    Language.GetCommonItem("copied"),
                                    NotificationPosition.Top,
                                    1000);
                            else
                                Interop.GetCurrentWindow().ShowNotification(
                                    Language.GetCommonItem("error"),
                                    NotificationPosition.Top,
                                    1000);
                            // Raised after every copy, whether it succeeded or not, so the paste
                            // button reads the clipboard again.
                            OnPropertyChanged("IsEnabledPasteCategoriesFromClipboard");
                        });
                    });
            }
        }

        /// <summary>
        /// Устанавливает значение доступности кнопки вставки категорий из буфера обмена.
        /// Категории заполняются как строка из имен <see cref="BuiltInCategory"/>
        /// </summary>
        public bool IsEnabledPasteCategoriesFromClipboard
        {
            get
            {
                // Reads the clipboard on every get; there is no clipboard watcher, so callers
                // refresh the binding through RiseIsEnabledPasteCategoriesFromClipboard.
                var fromClipboard = ClipboardUtils.GetFromClipboard();
                if (fromClipboard.StartsWith("PARAMETER_CATEGORIES:"))
                    return true;

                return false;
            }
        }

        /// <summary>Вставить категории из буфера обмена</summary>
        public ICommand PasteCategoriesFromClipboardCommand
        {
            get
            {
                return new RelayCommand<MultiBindingParameters>(
                    parameters =>
                    {
                        SafeExecute.Execute(() =>
                        {
                            var categories = new List<RevitBuiltInCategory>();
                            // Every occurrence of the prefix is removed, then each ';' part is
                            // parsed as a BuiltInCategory; parts that do not parse are skipped
                            // without a message, so text with no valid names yields an empty list.
                            var fromClipboard = ClipboardUtils.GetFromClipboard().Replace(
                                "PARAMETER_CATEGORIES:",
                                string.Empty);
                            foreach (var item in fromClipboard.Split(';'))
                            {
                                if (Enum.TryParse(item, out BuiltInCategory c))
                                    categories.Add(new RevitBuiltInCategory(c));
                            }

                            // The same category list is passed to every selected row.
                            var parameterModels = ((IList<object>)parameters.Parameters[1]).OfType<CreateProjectParameter>();

                            foreach (var parameterModel in parameterModels)
                            {
                                parameterModel.SetCategories(categories);
                            }
                        });
                    });
            }
        }

        /// <summary>Устанавливает значение доступности кнопки вставки категорий из буфера обмена</summary>
        public void RiseIsEnabledPasteCategoriesFromClipboard()
        {
            // Lets the view force the paste button to re-read the clipboard, for example before a
            // menu opens.
            OnPropertyChanged("IsEnabledPasteCategoriesFromClipboard");
        }

        #endregion

        /// <inheritdoc />
        public override void Initialize()
        {
            // Only custom rows are matched here, by name and data type; shared rows are matched
            // where they are loaded from presets or imported.
            base.Initialize();

            foreach (var parameter in Parameters.OfType<CreateProjectParameter>().Where(p => !p.IsShared))
                CheckParameterElementExists(parameter);
        }

        /// <inheritdoc />
        protected override void SavePreset()
        {
            // Every row goes into the preset, checked or not, each wrapped in a
            // CreateInProjectPresetItem.
            var preset = new CreateInProjectPreset
            {
                Items = Parameters.OfType<CreateProjectParameter>().Select(
                    p => new CreateInProjectPresetItem(p)).ToList()
            };
            PresetsContext.SavePreset(preset);
        }

        /// <inheritdoc />
        protected override void LoadPreset()
        {
            // The callback gets the chosen preset; shared parameters already bound in the document
            // and the current shared parameter file are passed so each item can be rebuilt as a
            // row.
            PresetsContext.LoadPreset(
                PartContextType.CreateParametersInProject,
                preset =>
                {
                    var resultService = new ResultService();
                    foreach (var presetItem in ((CreateInProjectPreset)preset).Items)
                    {
                        // Items that cannot be rebuilt are skipped here, and any message about
                        // them goes through resultService.
                        if (presetItem.TryGetCreateProjectParameter(
                                CurrentDocumentParameters.OfType<SharedParameterElement>().Where(p => p.BindingExists())
                                    .ToList(),
                                ParameterGroups,
                                ParameterDataTypes,
                                MainContext.SpfContext.CurrentSpf,
                                resultService,
                                ParameterFactory,
                                out var parameter))
                        {
                            // Only a row that was really added, not rejected as a duplicate, is
                            // matched to the model.
                            if (AddParameterWithCheckDuplicate(parameter, resultService))
                                CheckParameterElementExists(parameter);
                        }
                    }

                    // One report is shown after all items, not one per item.
                    resultService.Show(Interop.GetCurrentWindow());
                });
        }

        /// <inheritdoc />
        protected override void ExportToExcel()
        {
            // Exports every row in the collection, not only checked or visible ones.
            _excelExportImportService.ExportCreateProjectParameters(Parameters.OfType<CreateProjectParameter>());
        }

        /// <inheritdoc />
        protected override void ImportFromExcel()
        {
            // Follows the same steps as LoadPreset: rebuild rows against the bound shared
            // parameters, add without duplicates, match the added rows, then show one report.
            var resultService = new ResultService();
            foreach (var parameter in _excelExportImportService.ImportCreateProjectParameters(
                         CurrentDocumentParameters.OfType<SharedParameterElement>().Where(p => p.BindingExists())
                             .ToList(),
                         ParameterGroups,
                         ParameterDataTypes,
                         MainContext.SpfContext.CurrentSpf,
                         resultService))
            {
                if (AddParameterWithCheckDuplicate(parameter, resultService))
                    CheckParameterElementExists(parameter);
            }

            resultService.Show(Interop.GetCurrentWindow());
        }

        /// <inheritdoc />
        protected override bool SearchParameter(object o)
        {
            // View filter: rows hidden by the header filters never show, whatever the search text.
            if (!(o is CreateProjectParameter parameter))
                return false;
            if (!parameter.IsVisible)
                return false;
            // An empty search shows every visible row; otherwise it is a case-insensitive
            // substring test on name, GUID text or the category tooltip. Example: "wall" matches a
            // row named "Wall Finish".
            if (string.IsNullOrEmpty(SearchString) || parameter.Name.IndexOf(
                    SearchString,
                    StringComparison.OrdinalIgnoreCase) > -1 ||
                parameter.GuidString.IndexOf(SearchString, StringComparison.OrdinalIgnoreCase) > -1 ||
                parameter.CategoryToolTipDisplayString.IndexOf(SearchString, StringComparison.OrdinalIgnoreCase) > -1)
                return true;
            return false;
        }

        private void AddSpfParameters() => SafeExecute.Execute(() =>
        {
            // Shared parameters already bound in the document; their GUIDs go to the picker and
            // the elements go to the factory for each picked definition.
            var existSharedParameters = CurrentDocumentParameters.OfType<SharedParameterElement>()
                .Where(p => p.BindingExists()).ToList();
            var guids = existSharedParameters.Select(p => p.GuidValue).ToList();
            MainContext.SpfContext.SelectSharedParametersFromSharedFile(
                definitions =>
                {
                    if (!definitions.Any())
                        return;

                    // Each picked definition becomes one new shared row.
                    var newItems = new List<CreateProjectParameter>();
                    foreach (var spfDefinition in definitions)
                    {
                        newItems.Add(
                            ParameterFactory.CreateProjectSharedParameter(
                                spfDefinition,
                                existSharedParameters,
                                ParameterGroups,
                                ParameterDataTypes));
                    }

                    if (newItems.Count <= 0)
                        return;

                    var resultService = new ResultService();
                    foreach (var newItem in newItems)
                    {
                        // Duplicates are reported through resultService instead of being added
                        // again.
                        AddParameterWithCheckDuplicate(newItem, resultService);
                    }

                    // Shown once, after all picked definitions are handled.
                    resultService.Show(Interop.GetCurrentWindow());
                },
                guids);
        });

        private void Execute() => SafeExecute.Execute(() =>
        {
            // The plugin window stays hidden while the document is changed and is shown again
            // modally at the end.
            var win = Interop.GetCurrentWindow();
            win.Hide();

            var resultService = new ResultService();

            var parameters = Parameters.OfType<CreateProjectParameter>()
                .Where(i => i.IsChecked && i.CanCreate).ToList();
            // Document parameters are reloaded after the writes, so the match that follows can
            // find the newly created elements.
            AddParametersToModel(parameters, resultService);
            RefillCurrentDocumentParameters();

            // Every processed row is matched again, including rows whose write failed.
            foreach (var p in parameters)
            {
                CheckParameterElementExists(p);
            }

            // Listeners are told about the run before the report is shown.
            InvokeExecutedEvent(PartContextType.CreateParametersInProject);
            resultService.Show(win);
            ModPlus.ShowModal(win);
        });

        private void AddParametersToModel(List<CreateProjectParameter> parameters, ResultService resultService)
        {
            // All writes share one TransactionGroup named after the plugin, and Assimilate merges
            // them into a single undo step in Revit.
            var doc = ModPlus.UiApplication.ActiveUIDocument.Document;
            using (var tg = new TransactionGroup(doc, $"{Language.GetPluginLocalName(ModPlusConnector.Instance)}: {Language.GetItem("t37")}"))
            {
                tg.Start();
                foreach (var parameter in parameters)
                {
                    // Each row has its own try, so one failure is reported with its message and
                    // the remaining rows are still written.
                    try
                    {
                        var result = _createParameterService.CreateOrUpdateProjectParameter(parameter);
                        // Any result other than these three adds nothing to the report.
                        if (result == CreateParameterResult.Created)
                            resultService.Add(Language.GetItem("t38"), parameter.Name, ModPlusAPI.Enums.ResultItemType.Success);
                        else if (result == CreateParameterResult.Updated)
                            resultService.Add(Language.GetItem("t39"), parameter.Name, ModPlusAPI.Enums.ResultItemType.Success);
                        else if (result == CreateParameterResult.UpdateSkipped)
                            resultService.Add(Language.GetItem("t40"), parameter.Name, ModPlusAPI.Enums.ResultItemType.Info);
                    }
                    catch (Exception exception)
                    {
                        resultService.Add(Language.GetItem("err3") + ": " + exception.Message, parameter.Name,
                            ModPlusAPI.Enums.ResultItemType.Error);
                    }
                }

                // Assimilate runs even when some rows failed, so the rows that were written stay
                // in the model.
                tg.Assimilate();
            }
        }

        /// <inheritdoc/>
        protected override void OnParameterPropertyChanged(BaseTableParameter parameter, string propertyName)
        {
            base.OnParameterPropertyChanged(parameter, propertyName);

            // Only custom rows react, and only to the properties listed below; shared rows are
            // matched by GUID, which these edits do not change.
            if (parameter is CreateProjectParameter createProjectParameter && !createProjectParameter.IsShared)
            {
                switch (propertyName)
                {
                    case nameof(CreateProjectParameter.AllowVaryBetweenGroups):
                    case nameof(CreateProjectParameter.IsCreateForInstance):
                    case nameof(CreateProjectParameter.Name):
                    case nameof(CreateProjectParameter.Group):
                    case nameof(CreateProjectParameter.DataType):
                        CheckParameterElementExists(createProjectParameter);
                        break;
                }
            }
        }

        /// <summary>
        /// Sets ExistInModelId to the id of the first matching parameter element in the document,
        /// or null when none matches. Shared rows match a bound SharedParameterElement by GUID;
        /// custom rows match any document parameter whose definition has the same name and, through
        /// IsSameDataType, the same data type.
        /// </summary>
        private void CheckParameterElementExists(CreateProjectParameter projectParameter) => SafeExecute.Execute(() =>
        {
            if (projectParameter.IsShared)
            {
                foreach (var parameter in CurrentDocumentParameters.OfType<SharedParameterElement>().Where(p => p.BindingExists()))
                {
                    if (projectParameter.ExternalDefinition.GUID == parameter.GuidValue)
                    {
                        projectParameter.ExistInModelId = parameter.Id;
                        return;
                    }
                }
            }
            else
            {
                // This search covers every element in CurrentDocumentParameters, shared ones
                // included, so a custom row can match a shared parameter element of the same name
                // and type.
                foreach (var parameter in CurrentDocumentParameters)
                {
                    var definition = parameter.GetDefinition();
                    // Elements without a definition cannot be compared and are skipped.
                    if (definition is null)
                        continue;

                    if (definition.Name != projectParameter.Name)
                        continue;

                    if (projectParameter.IsSameDataType(definition))
                    {
                        projectParameter.ExistInModelId = parameter.Id;
                        return;
                    }
                }
            }

            // Reached only when nothing matched, which clears an id left over from an earlier
            // match, for example after the row was renamed.
            projectParameter.ExistInModelId = null;
        });
    }
}

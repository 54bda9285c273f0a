/*
 * Acts as the view model for the project-parameter editing tab. It reads the ParameterElements of
 * the active document into Parameters and lets the user queue edit actions on them. It then runs
 * those actions inside one transaction group and reads the document again. Queued actions survive
 * each re-read because ReadParameters stashes them by ElementId and reattaches them to the newly
 * built parameter objects. Presets save only the parameters that have actions, and loading a
 * preset matches each preset item against the parameters currently listed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using ModPlusAPI;
using ModPlusAPI.IO;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Services;
using ModPlusStyle.Controls;
using dalnoRex.Enums;
using dalnoRex.Models;
using dalnoRex.Models.EditActions;
using dalnoRex.Models.ParameterModels.Edit;
using dalnoRex.Models.Presets;
using dalnoRex.Services;
using dalnoRex.Views;

namespace dalnoRex.PartContexts
{
    /// <summary>
    /// Контекст для основного окна плагина. Вкладка с редактированием параметров проекта
    /// </summary>
    public class EditInProjectContext : BaseEditContext
    {
        public EditInProjectContext(ViewModels.MainContext mainContext)
            : base(mainContext)
        {
            EditActionsContext = new EditActionsContext(false, mainContext);
            // The export/import service gets null as its first argument and shares this tab's
            // EditActionsContext, so both work on the same actions.
            ExcelExportImportService = new ExcelExportImportService(null, EditActionsContext);
            // Each header filter binds by property name: the first name gives the value shown in
            // the column filter, and the second names the per-parameter visibility flag the filter
            // drives; the categories filter also passes an extra true argument.
            VariesAcrossGroupsHeaderContext = new ViewModels.HeaderFilterContext(
                Parameters,
                Language.GetItem("t53"),
                nameof(EditProjectParameter.VariesAcrossGroupsDisplayValue), 
                nameof(EditProjectParameter.IsVisibleByVariesAcrossGroups));
            CategoriesHeaderContext = new ViewModels.HeaderFilterContext(
                Parameters,
                Language.GetItem("t55"), 
                nameof(EditProjectParameter.CategoryDisplayString),
                nameof(EditProjectParameter.IsVisibleByCategoryDisplayString),
                true);
        }

        /// <summary>
        /// Фильтр заголовка для столбца "Разные в группе"
        /// </summary>
        public ViewModels.HeaderFilterContext VariesAcrossGroupsHeaderContext { get; }

        /// <summary>
        /// Фильтр заголовка для столбца "Категории"
        /// </summary>
        public ViewModels.HeaderFilterContext CategoriesHeaderContext { get; }

        /// <summary>
        /// Выполнить редактирование параметров проекта
        /// </summary>
        public System.Windows.Input.ICommand ExecuteCommand
        {
            get
            {
                // A new RelayCommand is built on every get; it can execute only while at least one
                // parameter has a queued action, and the run goes through SafeExecute.
                return new RelayCommand(
                    () => SafeExecute.Execute(Execute),
                    o => Parameters.OfType<EditBaseParameter>().Any(p => p.Actions.Count > 0));
            }
        }

        public override void Initialize()
        {
            base.Initialize();
            ReadParameters();
        }

        /// <summary>
        /// Сохранить пресет
        /// </summary>
        protected override void SavePreset()
        {
            // Parameters without actions are skipped, so a tab with no queued actions saves a
            // preset with an empty item list.
            var preset = new EditInProjectPreset
            {
                Items = Parameters
                    .OfType<EditProjectParameter>()
                    .Where(p => p.Actions.Any())
                    .Select(p => new EditInProjectPresetItem(p))
                    .ToList(),
            };

            PresetsContext.SavePreset(preset);
        }


        /// <summary>
        /// Загрузить пресет
        /// </summary>
        protected override void LoadPreset()
        {
            // The callback casts the loaded preset to EditInProjectPreset, so a preset of any
            // other type makes the cast throw.
            PresetsContext.LoadPreset(PartContextType.EditParametersInProject, preset =>
            {
                ResultService resultService = new ResultService();
                // Parameter groups are read once per load and reused for every TryAddAction call.
                var parameterGroups = new ParameterFactory().GetParameterGroupModels(false).ToList();
                var editPreset = (EditInProjectPreset)preset;

                foreach (var parameter in Parameters.OfType<EditBaseParameter>())
                {
                    foreach (var presetItem in editPreset.Items)
                    {
                        // A parameter takes actions only from the first preset item it matches by
                        // GUID string, name and data type; the break below ignores any later items
                        // that match the same parameter, and actions already queued are kept.
                        if (parameter.Match(
                            presetItem.Guid.ToString(),
                            presetItem.Name,
                            presetItem.DataType,
                            presetItem.DataTypeString))
                        {
                            foreach (var dto in presetItem.ActionDtos)
                            {
                                var result = EditActionsContext.TryAddAction(parameter, dto, parameterGroups);
                                // Only these two outcomes produce a warning; any other result from
                                // TryAddAction is reported to nobody.
                                if (result == TryAddActionResult.RecognizedNotAdded)
                                {
                                    resultService.Add(
                                        string.Format(Language.GetItem("t146"), dto.FullTitle, parameter.Name),
                                        ModPlusAPI.Enums.ResultItemType.Warning);
                                }
                                else if (result == TryAddActionResult.GroupNotRecognized)
                                {
                                    resultService.Add(
                                        string.Format(Language.GetItem("t147"), dto.FullTitle),
                                        ModPlusAPI.Enums.ResultItemType.Warning);
                                }
                            }

                            break;
                        }
                    }
                }

                // All warnings collected across all parameters are shown once, after the whole
                // preset has been applied.
                resultService.Show(Interop.GetCurrentWindow());
            });
        }

        protected override void ExportToExcel()
        {
            ExcelExportImportService.ExportEditProjectParameters(Parameters.OfType<EditProjectParameter>());
        }

        /// <summary>
        /// Check parameter for search
        /// </summary>
        /// <param name="o">Column</param>
        protected override bool SearchParameter(object o)
        {
            // Items that are not project parameters, or that a header filter has hidden, never
            // show; an empty search shows every visible one. Otherwise a case-insensitive
            // substring match on name, GUID string or category is enough, so "wall" matches "Wall
            // Height".
            if (!(o is EditProjectParameter parameter))
                return false;
            if (!parameter.IsVisible)
                return false;
            if (string.IsNullOrEmpty(SearchString))
                return true;
            return
                parameter.Name.IndexOf(SearchString, StringComparison.OrdinalIgnoreCase) > -1 ||
                parameter.GuidString.IndexOf(SearchString, StringComparison.OrdinalIgnoreCase) > -1 || 
                parameter.CategoryDisplayString.IndexOf(SearchString, StringComparison.OrdinalIgnoreCase) > -1;
        }

        private void ReadParameters()
        {
            // Actions are stashed by ElementId before ClearParameters drops the old objects; a
            // parameter whose element no longer exists in the document loses its actions.
            Dictionary<ElementId, List<BaseEditAction>> stashedActions = new Dictionary<ElementId, List<BaseEditAction>>();
            foreach (var editProjectParameter in Parameters.OfType<EditProjectParameter>().Where(p => p.Actions.Any()))
            {
                stashedActions[editProjectParameter.Id] = editProjectParameter.Actions.ToList();
            }

            ClearParameters();

            // The read runs inside a transaction group that is assimilated at the end.
            using (TransactionGroup tg = new TransactionGroup(
                UiApplication.ActiveUIDocument.Document,
                $"{Language.GetPluginLocalName(ModPlusConnector.Instance)}: {Language.GetItem("t46")}"))
            {
                tg.Start();

                var projectParameterElements = new List<EditProjectParameter>();
                foreach (Element projectParameterElement in 
                    new FilteredElementCollector(UiApplication.ActiveUIDocument.Document)
                        .WhereElementIsNotElementType()
                        .OfClass(typeof(ParameterElement)))
                {
                    // SharedParameterElement derives from ParameterElement, so it must be tested
                    // first, or shared parameters would go through the plain-element constructor.
                    if (projectParameterElement is SharedParameterElement spe)
                        projectParameterElements.Add(new EditProjectParameter(spe));
                    else
                    if (projectParameterElement is ParameterElement pe)
                        projectParameterElements.Add(new EditProjectParameter(pe));
                }

                // Rows are sorted by CreationType and then by name with the ordinal comparer, so
                // equal creation types list in ordinal name order.
                foreach (var projectParameter in projectParameterElements
                             .OrderBy(p => p.CreationType)
                             .ThenBy(p => p.Name, new OrdinalStringComparer()))
                {
                    // The same BaseEditAction instances are moved onto the new parameter object;
                    // they are not copied.
                    if (stashedActions.TryGetValue(projectParameter.Id, out List<BaseEditAction> parameterActions))
                    {
                        foreach (var action in parameterActions)
                        {
                            projectParameter.Actions.Add(action);
                        }
                    }

                    Parameters.Add(projectParameter);
                }

                tg.Assimilate();
            }
        }

        private void Execute()
        {
            // The cast assumes the current window is MainWindow and throws otherwise.
            var win = (MainWindow)Interop.GetCurrentWindow();
            var resultService = new ResultService();
            try
            {
                win.SetProgressVisibility(true);
                // Header filter state is cached here and restored in the finally block, whether or
                // not the run throws.
                CacheHeaderFilters();

                using (TransactionGroup tg = new TransactionGroup(
                    UiApplication.ActiveUIDocument.Document,
                    $"{Language.GetPluginLocalName(ModPlusConnector.Instance)}: {Language.GetItem("t47")}"))
                {
                    tg.Start();

                    var worker = new EditActionExecutor(UiApplication.ActiveUIDocument.Document);
                    // The list is snapshotted once so the progress maximum matches the number of
                    // iterations.
                    var projectParameters = Parameters.OfType<EditProjectParameter>().Where(p => p.Actions.Count > 0).ToList();
                    win.SetProgressMaximum(projectParameters.Count);
                    // Here j always equals i + 1, so the progress value runs from 1 up to the
                    // maximum.
                    for (int i = 0, j = 0; i < projectParameters.Count; i++)
                    {
                        var projectParameter = projectParameters[i];

                        win.SetProgressFirstText($"{Language.GetItem("t44")} {i + 1}/{projectParameters.Count}");
                        j++;
                        win.SetProgressValue(j);
                        // The executor reports per-parameter outcomes into the shared
                        // resultService instead of stopping the loop.
                        worker.Execute(projectParameter, resultService);
                    }

                    // Assimilate merges all transactions started by the executor into a single
                    // undo entry.
                    tg.Assimilate();
                }

                // Results are shown before the re-read; ReadParameters then restores the stashed
                // actions onto the refreshed parameters, so queued actions stay in place after a
                // run.
                resultService.Show(win);

                ReadParameters();
                // The executed event fires only when the run completes; on an exception the
                // finally block still hides the progress bar and restores the filters.
                InvokeExecutedEvent(PartContextType.EditParametersInProject);
            }
            finally
            {
                win.SetProgressVisibility(false);
                RestoreHeaderFilters();
            }
        }
    }
}

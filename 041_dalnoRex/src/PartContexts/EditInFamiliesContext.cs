/*
 * Gathers the parameters of a chosen set of Revit families into one merged list, lets the user
 * queue edit actions on them (including formula changes), and then applies those actions to every
 * family that owns each parameter. The shared Parameters collection is rebuilt whenever families
 * are added or removed through FamiliesContext. New families merge into existing entries, and
 * removed families are pruned from them. Initialize and the added-families handler record and
 * later restore the user's active document and view, because reading families can activate other
 * documents. Copying and pasting formulas goes through the clipboard as text that carries a marker
 * prefix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using ModPlusAPI;
using ModPlusAPI.Enums;
using ModPlusAPI.IO;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Services;
using ModPlusStyle;
using ModPlusStyle.Controls;
using dalnoRex.Enums;
using dalnoRex.Models;
using dalnoRex.Models.EditActions;
using dalnoRex.Models.Presets;
using dalnoRex.ViewModels;
using dalnoRex.Views;
using dalnoRex.Views.Windows;
using Revit = RenbeRia.ModPlus;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using dalnoRex.Models.ParameterModels.Edit;
using dalnoRex.Services;
using App = Autodesk.Revit.ApplicationServices.Application;

namespace dalnoRex.PartContexts
{
    /// <summary>
    /// Контекст диалогового окна "Редактирование параметров в семействах"
    /// </summary>
    public class EditInFamiliesContext : BaseEditContext
    {
        /// <summary>
        /// Marker placed in front of copied formula text. Pasting is enabled only when the
        /// clipboard text starts with it, so unrelated clipboard content is not offered as a
        /// formula.
        /// </summary>
        private const string PARAMETERS_FORMULA = "PARAMETERS_FORMULA:";
        /// <summary>
        /// Captured in Initialize and used to switch back to the user's document after reading. If
        /// there is no active document this stays null, File.Exists returns false, and no
        /// switch-back happens.
        /// </summary>
        private string _currentDocumentPath;
        private Autodesk.Revit.DB.View _currentDocumentView;
        /// <summary>
        /// Becomes true once Execute starts, even if execution later throws, and is passed to
        /// FamiliesContext.Closing when the window closes.
        /// </summary>
        private bool _executed;

        public EditInFamiliesContext(
            MainContext mainContext,
            UserSettingsService userSettingsService) : base(mainContext)
        {
            // The families context raises the added and removed events handled below, and those
            // handlers keep Parameters in step with the family list.
            FamiliesContext = new FamiliesContext(UiApplication, userSettingsService, nameof(EditInFamiliesContext));
            FamiliesContext.FamiliesAdded += FamiliesContextOnFamiliesAdded;
            FamiliesContext.FamiliesRemoved += FamiliesContextOnFamiliesRemoved;
            EditActionsContext = new EditActionsContext(true, mainContext);
            ExcelExportImportService = new ExcelExportImportService(null, EditActionsContext);
            // Both header filters work over the same Parameters collection. Each one uses the
            // named display property for its column text and the named visibility property to hide
            // rows.
            FormulaHeaderContext = new HeaderFilterContext(
                Parameters,
                Language.GetCommonItem("formula"),
                nameof(EditFamilyParameter.DisplayFormula),
                nameof(EditFamilyParameter.IsVisibleByFormula),
                false);
            IsParameterLockedHeaderContext = new HeaderFilterContext(
                Parameters,
                Language.GetItem("t110"),
                nameof(EditFamilyParameter.IsParameterLockedString),
                nameof(EditFamilyParameter.IsVisibleByIsParameterLocked),
                false);
        }

        /// <summary>
        /// Контекст фильтра по формуле
        /// </summary>
        public HeaderFilterContext FormulaHeaderContext { get; }
        
        /// <summary>
        /// Контекст фильтра по состоянию "Заблокировано"
        /// </summary>
        public HeaderFilterContext IsParameterLockedHeaderContext { get; }

        /// <summary>
        /// Контекст выбора семейств
        /// </summary>
        public FamiliesContext FamiliesContext { get; }

        /// <inheritdoc />
        public override void Initialize()
        {
            // The current document path and view are read before ReadAll, because reading families
            // may activate a placeholder document and change which document is active.
            base.Initialize();
            _currentDocumentPath = Revit.UiApplication.ActiveUIDocument?.Document.PathName;
            _currentDocumentView = Revit.UiApplication.ActiveUIDocument?.ActiveGraphicalView;
            ReadAll();
            if (System.IO.File.Exists(_currentDocumentPath))
            {
                // Reopens the remembered document and view so the user ends up where they started.
                // This runs only for a saved document whose file exists on disk.
                Revit.UiApplication.OpenAndActivateDocument(_currentDocumentPath);
                Revit.UiApplication.ActiveUIDocument.ActiveView = _currentDocumentView;
            }
        }

        /// <inheritdoc />
        public override void Closing()
        {
            // Closing gets the execution flag before settings are saved, so it can act differently
            // when the changes were applied.
            FamiliesContext.Closing(_executed);
            FamiliesContext.SaveSettings();
        }

        /// <summary>
        /// Выполнить
        /// <para/>Команда для исполнения группы "Выполнение"
        /// </summary>
        public ICommand ExecuteCommand =>
            new RelayCommand(() => SafeExecute.Execute(Execute), _ =>
                // Выполнить кнопка активна только тогда, когда добавлено хотя бы одно действие для параметра
                Parameters.OfType<EditBaseParameter>().Any(p => p.Actions.Count > 0));

        /// <summary>
        /// Редактировать формулу
        /// </summary>
        public ICommand EditFormulaCommand =>
            new RelayCommand<EditFamilyParameter>(parameter => SafeExecute.Execute(() =>
            {
                // The overlay dims the main window while the modal formula editor is open. The
                // finally block below removes it even if the editor throws.
                var window = Interop.GetCurrentWindow();
                window.ShowOverlay();
                FamilyWrapper targetFamily = null;
                FamilyParameter targetParameter = null;
                // Picks the family to show the formula from: the first family, in
                // FamiliesContext.Families order, that appears in the parameter's map. For
                // example, with Families [A, B, C] and a map holding C and B, B is chosen.
                foreach (var family in FamiliesContext.Families)
                {
                    var isBreak = false;
                    foreach (var pair in parameter.Map)
                    {
                        if (pair.Key.Equals(family))
                        {
                            targetFamily = pair.Key;
                            targetParameter = pair.Value;
                            isBreak = true;
                            break;
                        }
                    }

                    if (isBreak) break;
                }

                // If none of the listed families is in the map, the map's first entry is used.
                // This assumes the map is never empty, because First throws otherwise.
                if (targetFamily == null)
                {
                    targetFamily = parameter.Map.First().Key;
                    targetParameter = parameter.Map.First().Value;
                }
                
                try
                {
                    var context = new EditFormulaContext(
                        targetFamily.GetFamilyManagerService(),
                        targetParameter, targetFamily.Name,
                        ThemeManager.GetTheme(window.Resources).IsDark);
                    var wd = new EditFormulaWindow { Owner = window, DataContext = context };
                    // The formula change is only queued as an action, not written to the family.
                    // It is queued only when the dialog is confirmed and the formula differs from
                    // the one shown.
                    if (wd.ShowDialog() == true && parameter.DisplayFormula != context.Formula)
                    {
                        var action = new ChangeFormulaAction(context.Formula);
                        action.TryAddToParameter(parameter);
                    }
                }
                finally
                {
                    window.HideOverlay();
                }
            }));

        /// <summary>
        /// Очистить формулу
        /// </summary>
        public ICommand ClearFormulaCommand =>
            new RelayCommand<EditFamilyParameter>(parameter => SafeExecute.Execute(() =>
            {
                // Queues clearing as an action, so the formula is removed only when Execute runs.
                var act = new ClearFormulaAction();
                act.TryAddToParameter(parameter);
            }));

        /// <summary>
        /// Скопировать формулу в буфер обмена
        /// </summary>
        public ICommand CopyFormulaToClipboardCommand =>
            new RelayCommand<EditFamilyParameter>(parameter => SafeExecute.Execute(() =>
            {
                // Prepends the marker before copying and shows "copied" or "error" briefly,
                // depending on whether the copy succeeded.
                Interop
                    .GetCurrentWindow()
                    .ShowNotification(
                        ClipboardUtils.CopyToClipboard($"{PARAMETERS_FORMULA}{parameter.DisplayFormula}")
                            ? Language.GetCommonItem("copied")
                            : Language.GetCommonItem("error"),
                        NotificationPosition.TopCenter, 1000);
                // Raises a change notification so that bindings re-check the paste state now that
                // the clipboard may hold a marked formula.
                OnPropertyChanged(nameof(IsEnabledPasteFormulaFromClipboard));
            }));

        /// <summary>
        /// Можно ли вставить формулу из буфера обмена
        /// </summary>
        public bool IsEnabledPasteFormulaFromClipboard =>
            ClipboardUtils.GetFromClipboard().StartsWith(PARAMETERS_FORMULA);

        /// <summary>
        /// Вставить формулу из буфера обмена
        /// </summary>
        public ICommand PasteFormulaFromClipboardCommand =>
            new RelayCommand<EditFamilyParameter>(parameter => SafeExecute.Execute(() =>
            {
                // Strips the marker, so "PARAMETERS_FORMULA:A + B" becomes "A + B". If the text
                // was only the marker, the result is empty and nothing is queued.
                var formula = ClipboardUtils.GetFromClipboard().Replace(PARAMETERS_FORMULA, string.Empty);
                if (!string.IsNullOrEmpty(formula))
                {
                    var act = new ChangeFormulaAction(formula);
                    act.TryAddToParameter(parameter);
                }
            }));
        
        /// <inheritdoc />
        protected override void SavePreset()
        {
            // Only parameters with queued actions go into the preset. Parameters without actions
            // leave no entry.
            var preset = new EditInFamiliesPreset
            {
                Items = Parameters.OfType<EditFamilyParameter>()
                    .Where(p => p.Actions.Any())
                    .Select(p => new EditInFamiliesPresetItem(p))
                    .ToList()
            };
            PresetsContext.SavePreset(preset);
        }

        /// <inheritdoc />
        protected override void LoadPreset()
        {
            // For each parameter, the first preset item matching it by GUID, name and data type
            // supplies the actions. The break stops at that match, so later matching items are
            // ignored.
            PresetsContext.LoadPreset(PartContextType.EditParametersInFamiles, preset =>
            {
                var resultService = new ResultService();
                // Parameter groups are loaded once and shared by every TryAddAction call rather
                // than being fetched for each action.
                var parameterGroups = new ParameterFactory().GetParameterGroupModels(false).ToList();
                var inFamiliesPreset = (EditInFamiliesPreset)preset;
                foreach (var parameter in Parameters.OfType<EditBaseParameter>())
                {
                    foreach (var presetItem in inFamiliesPreset.Items)
                    {
                        if (parameter.Match(
                                presetItem.Guid.ToString(),
                                presetItem.Name,
                                presetItem.DataType,
                                presetItem.DataTypeString))
                        {
                            foreach (var actionDto in presetItem.ActionDtos)
                            {
                                var tryAddResult = EditActionsContext.TryAddAction(parameter, actionDto, parameterGroups);
                                // Actions that cannot be added are collected instead of stopping
                                // the load. All messages are shown together after every parameter
                                // has been processed.
                                if (tryAddResult == TryAddActionResult.RecognizedNotAdded)
                                {
                                    resultService.Add(string.Format(
                                        Language.GetItem("t146"), actionDto.FullTitle, parameter.Name));
                                }
                                else if (tryAddResult == TryAddActionResult.GroupNotRecognized)
                                {
                                    resultService.Add(string.Format(
                                        Language.GetItem("t147"), actionDto.FullTitle));
                                }
                            }

                            break;
                        }
                    }
                }

                resultService.Show(Interop.GetCurrentWindow(), null, "; ");
            });
        }

        /// <inheritdoc />
        protected override void ExportToExcel()
        {
            ExcelExportImportService.ExportEditFamilyParameters(Parameters.OfType<EditFamilyParameter>());
        }

        private void Execute()
        {
            // Set first so that Closing learns of the run even if an exception occurs below.
            _executed = true;
            var ownerMainWindow = (MainWindow)Interop.GetCurrentWindow();
            var resultService = new ResultService();
            try
            {
                ownerMainWindow.SetProgressVisibility(true);

                // The header filters are cached here and restored after ReadAll, because ReadAll
                // clears and rebuilds Parameters.
                CacheHeaderFilters();
                var changedFamilies = new HashSet<FamilyWrapper>();
                // One executor per family, created on first use and reused for every later
                // parameter that touches the same family.
                var familyActionExecutors = new Dictionary<FamilyWrapper, EditActionExecutor>();
                // Выполняем действия только для тех параметров, в которых есть хотя бы одно действие
                var parametersForEdit = Parameters
                    .OfType<EditFamilyParameter>()
                    .Where(p => p.Actions.Count > 0)
                    .ToList();
                ownerMainWindow.SetProgressMaximum(parametersForEdit.Count);
                // i is incremented at the start of each pass, so it always equals p + 1 when
                // passed to the progress bar. For example, the third parameter reports 3 of N.
                for (int i = 0, p = 0; p < parametersForEdit.Count; p++)
                {
                    var editFamilyParameter = parametersForEdit[p];
                    // Takes a snapshot of the actions, because Actions is cleared at the end of
                    // this pass after every family has used them.
                    var actions = editFamilyParameter.Actions.ToList();
                    ownerMainWindow.SetProgressFirstText($"{Language.GetItem("t44")} {p + 1}/{parametersForEdit.Count}");
                    i++;
                    ownerMainWindow.SetProgressValue(i);
                    foreach (var pair in editFamilyParameter.Map)
                    {
                        ownerMainWindow.SetProgressSecondText(Language.GetItem("t33") + $": \"{pair.Key.Name}\"");
                        if (!familyActionExecutors.TryGetValue(pair.Key, out var executor))
                        {
                            executor = new EditActionExecutor(pair.Key.GetFamilyManagerService());
                            familyActionExecutors.Add(pair.Key, executor);
                        }
                        // Applies the same action list to this family's own FamilyParameter.
                        // Problems are recorded in resultService rather than thrown.
                        executor.Execute(pair.Value, actions, pair.Key.Name, MainContext.SpfContext, resultService);
                        // The HashSet keeps each family once, however many parameters touched it,
                        // so each family is saved at most once.
                        changedFamilies.Add(pair.Key);
                    }

                    editFamilyParameter.Actions.Clear(); // Очищаем действия
                }

                // Families taken from already opened documents are not saved here. Every other
                // changed family is saved using the placeholder document.
                foreach (var family in changedFamilies)
                    if (family.FamilySource == FamilySource.OpenedFamilies)
                        continue;
                    else
                        family.Save(Interop.PlaceHolderService.GetPlaceHolder());

                resultService.Show(ownerMainWindow, null, "; ");
            }
            finally
            {
                // The progress bar is hidden even on failure. Re-reading and filter restore below
                // run only when execution completes without throwing.
                ownerMainWindow.SetProgressVisibility(false);
            }
            
            // Re-reads all families so the list shows the values just written, then re-applies the
            // cached filters.
            ReadAll();
            RestoreHeaderFilters();
            InvokeExecutedEvent(PartContextType.EditParametersInFamiles);
        }

        private void FamiliesContextOnFamiliesAdded(object sender, IEnumerable<FamilyWrapper> families)
        {
            // Merges the new families into the list, then returns to the user's original document
            // and view, because reading may have activated the placeholder.
            ReadAdded(families);
            if (System.IO.File.Exists(_currentDocumentPath))
            {
                Revit.UiApplication.OpenAndActivateDocument(_currentDocumentPath);
                Revit.UiApplication.ActiveUIDocument.ActiveView = _currentDocumentView;
            }
        }

        private void FamiliesContextOnFamiliesRemoved(object sender, IEnumerable<FamilyWrapper> families)
        {
            Remove(families);
        }

        /// <summary>
        /// Existing entries are kept as merge targets, so parameters of new families join matching
        /// rows, and those rows keep their queued actions. The collection is emptied first because
        /// Read re-adds every entry.
        /// </summary>
        private void ReadAdded(IEnumerable<FamilyWrapper> families)
        {
            // Получить текущие параметры
            var parameters = Parameters.OfType<EditFamilyParameter>().ToList();
            ClearParameters();
            Read(parameters, families);
        }

        private void ReadAll()
        {
            // Starts from an empty list, so queued actions are discarded and every family is read
            // again from scratch.
            var parameters = new List<EditFamilyParameter>();
            ClearParameters();
            Read(parameters, FamiliesContext.Families);
        }

        /// <summary>
        /// Parameters from all families are merged. Each family parameter goes into the first
        /// existing entry whose TryAdd accepts it, and otherwise becomes a new entry.
        /// </summary>
        private void Read(List<EditFamilyParameter> parameters, IEnumerable<FamilyWrapper> families)
        {
            var familiesList = families.ToList();

            var mainWindow = (MainWindow)Interop.GetCurrentWindow();
            mainWindow.SetProgressVisibility(true);
            mainWindow.SetProgressMaximum(familiesList.Count);
            try
            {
                for (int i = 0; i < familiesList.Count; i++)
                {
                    var familyWrapper = familiesList[i];

                    // For file-based sources the placeholder document is activated before each
                    // family is read.
                    if (FamiliesContext.FamilySource == FamilySource.File)
                    {
                        Interop.PlaceHolderService.OpenAndActivatePlaceHolder();
                    }

                    mainWindow.SetProgressFirstText($"{Language.GetItem("t45")}: \"{familyWrapper.Name}\"");
                    mainWindow.SetProgressValue(i + 1);

                    var familyManagerService = familyWrapper.GetFamilyManagerService();
                    foreach (var fpWrapper in familyManagerService.GetFamilyParameters())
                    {
                        // The lockable and locked states are read per family, so a merged entry
                        // receives each family's own values.
                        var isLockable = familyManagerService.IsParameterLockable(fpWrapper.FamilyParameter);
                        var isLocked = familyManagerService.IsParameterLocked(fpWrapper.FamilyParameter);
                        var isAdded = false;
                        foreach (var editFamilyParameter in parameters.OfType<EditFamilyParameter>())
                        {
                            if (editFamilyParameter.TryAdd(fpWrapper.FamilyParameter, familyWrapper, isLockable,
                                    isLocked))
                            {
                                isAdded = true;
                                break;
                            }
                        }

                        if (!isAdded)
                            parameters.Add(new EditFamilyParameter(fpWrapper.FamilyParameter, familyWrapper,
                                isLockable, isLocked));
                    }
                }
            }
            finally
            {
                mainWindow.SetProgressVisibility(false);
            }

            // Results are ordered by creation type, then by name using ordinal comparison, before
            // they fill the shared collection.
            foreach (var p in parameters
                         .OrderBy(p => p.CreationType)
                         .ThenBy(p => p.Name, new OrdinalStringComparer()))
                Parameters.Add(p);
        }

        /// <summary>
        /// Detaches the given families from every entry. Entries that keep other families stay,
        /// together with their queued actions.
        /// </summary>
        private void Remove(IEnumerable<FamilyWrapper> families)
        {
            // Получить текущие параметры
            var parameters = Parameters.ToList();
            ClearParameters();
            foreach (var family in families)
            {
                // Удаляем параметры, в которых встречаются данные семейства
                // А в параметрах, в которых остались другие семейства - оставить
                foreach (var editFamilyParameter in parameters.OfType<EditFamilyParameter>())
                    editFamilyParameter.RemoveIfContains(family);
            }

            // Walks backwards so that RemoveAt does not shift indices not yet visited. Only
            // entries left with no families are dropped, and entries of other types are kept.
            for (var i = parameters.Count - 1; i >= 0; i--)
            {
                if (parameters[i] is EditFamilyParameter editFamilyParameter &&
                    editFamilyParameter.FamiliesCount == 0)
                    parameters.RemoveAt(i);
            }

            // Entries are re-added ordered by name only.
            foreach (var p in parameters.OrderBy(p => p.Name, new OrdinalStringComparer()))
                Parameters.Add(p);
        }
    }
}

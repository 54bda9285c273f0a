/*
 * Builds the menu of edit actions a user can queue on selected parameters, with one set for
 * editing inside families and another for project parameters, and attaches those actions to the
 * parameters. The commands take the selected action and a snapshot of the selected parameters into
 * AddActionToList. That method asks InvokeWithRetrieveCtorArguments to collect constructor
 * arguments through dialogs, then uses a callback to build the action and try it on each
 * parameter. Two TryAddAction overloads rebuild actions from either a display string or an
 * ActionDto and report whether each was recognized and accepted. SelectedParameters and
 * SelectedAction are the state shared between the bound view and the commands.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Autodesk.Revit.DB;
using RenbeRia.Models;
using RenbeRia.Utils;
using RenbeRia.View.Controls;
using RenbeRia.ViewModels;
using dalnoRex.Abstractions;
using dalnoRex.Enums;
using dalnoRex.Models;
using dalnoRex.Models.EditActions;
using dalnoRex.Models.ParameterModels.Edit;
using dalnoRex.Services;
using dalnoRex.ViewModels;
using dalnoRex.Views.Controls;
using dalnoRex.Views.Windows;
using ModPlusAPI;
using ModPlusAPI.IO;
using ModPlusAPI.Mvvm;
using ModPlusStyle;
using ModPlusStyle.Controls;
using ModPlusStyle.Controls.Dialogs;

namespace dalnoRex.PartContexts
{
    /// <summary>
    /// View model behind the action picker; it holds the selection state and turns user choices or
    /// stored descriptions into BaseEditAction instances attached to parameters.
    /// </summary>
    public class EditActionsContext : ObservableObject
    {
        /// <summary>
        /// Chooses which action set the constructor builds, and is passed on to the group-model
        /// factory and the group selection dialog.
        /// </summary>
        private readonly bool _isEditInFamilies;
        /// <summary>
        /// Used here only to reach SpfContext when the user picks a shared parameter definition.
        /// </summary>
        private readonly MainContext _mainContext;
        private IEditActionSelectionItem _selectedAction;

        /// <summary>
        /// Fills Actions once at construction; the set cannot change later without creating a new
        /// context.
        /// </summary>
        public EditActionsContext(bool isEditInFamilies, MainContext mainContext)
        {
            _isEditInFamilies = isEditInFamilies;
            _mainContext = mainContext;
            SelectedParameters = new ObservableCollection<EditBaseParameter>();

            var actions = new List<IEditActionSelectionItem>();
            // ChangeGroup, MakeInstance, MakeType and Remove appear in both branches but with
            // different description keys, so the same action type shows different help text per
            // mode.
            if (isEditInFamilies)
            {
                actions.Add(new EditActionSelectionItem<RenameAction>(Language.GetItem("t16"), Language.GetItem("ad1")));
                actions.Add(new EditActionSelectionItem<ChangeFormulaAction>(Language.GetItem("t65"), Language.GetItem("ad19")));
                actions.Add(new EditActionSelectionItem<ClearFormulaAction>(Language.GetItem("t203"), Language.GetItem("ad18")));
                actions.Add(new EditActionSelectionItem<ChangeGroupAction>(Language.GetItem("t10"), Language.GetItem("ad2")));
                actions.Add(new EditActionSelectionItem<MakeInstanceAction>(Language.GetItem("t112"), Language.GetItem("ad6")));
                actions.Add(new EditActionSelectionItem<MakeTypeAction>(Language.GetItem("t113"), Language.GetItem("ad8")));
                actions.Add(new EditActionSelectionItem<RemoveAction>(Language.GetCommonItem("remove"), Language.GetItem("ad12")));
                actions.Add(new EditActionSelectionItem<ReplaceSharedWithFamilyParameterAction>(
                    Language.GetItem("t109"), Language.GetItem("ad14")));
                actions.Add(new EditActionSelectionItem<ReplaceParameterWithSharedParameterAction>(
                    Language.GetItem("t195"), Language.GetItem("ad17")));
                actions.Add(new EditActionSelectionItem<LockAction>(Language.GetItem("t192"), Language.GetItem("ad15")));
                actions.Add(new EditActionSelectionItem<UnlockAction>(Language.GetItem("t193"), Language.GetItem("ad16")));
            }
            else
            {
                actions.Add(new EditActionSelectionItem<EditCategoriesFictiveAction>(Language.GetItem("t159"), Language.GetItem("ad4")));
                actions.Add(new EditActionSelectionItem<ChangeGroupAction>(Language.GetItem("t10"), Language.GetItem("ad3")));
                actions.Add(new EditActionSelectionItem<MakeInstanceAction>(Language.GetItem("t112"), Language.GetItem("ad7")));
                actions.Add(new EditActionSelectionItem<MakeTypeAction>(Language.GetItem("t113"), Language.GetItem("ad9")));
                actions.Add(new EditActionSelectionItem<AllowVaryBetweenGroupsAction>(
                    Language.GetItem("t11") + ": " + Language.GetItem("t12"), Language.GetItem("ad10")));
                actions.Add(new EditActionSelectionItem<DisallowVaryBetweenGroupsAction>(
                    Language.GetItem("t11") + ": " + Language.GetItem("t13"), Language.GetItem("ad11")));
                actions.Add(new EditActionSelectionItem<RemoveAction>(Language.GetCommonItem("remove"), Language.GetItem("ad13")));
            }

            // The list is sorted by display name with an ordinal comparer, so the menu order
            // follows the localized text, not the order of the Add calls above.
            Actions = actions
                .OrderBy(a => a.Name, new OrdinalStringComparer()).ToList();
        }

        public List<IEditActionSelectionItem> Actions { get; }

        public IEditActionSelectionItem SelectedAction
        {
            get => _selectedAction;
            set
            {
                // Reference comparison avoids raising PropertyChanged when the same item is set
                // again.
                if (_selectedAction == value) return;
                _selectedAction = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Filled by the view; every command below reads it at execution time.
        /// </summary>
        public ObservableCollection<EditBaseParameter> SelectedParameters { get; }

        /// <summary>
        /// A new RelayCommand is built on each get. The parameters are copied with ToList before
        /// the async work starts, so later changes to SelectedParameters do not affect an action
        /// already being added. The command can run only with at least one parameter and a chosen
        /// action.
        /// </summary>
        public ICommand AddActionCommand
        {
            get => new RelayCommand(
                () => SafeExecute.ExecuteAsync(async () =>
                {
                    await AddActionToList(SelectedAction, SelectedParameters.ToList());
                }), 
                _ => SelectedParameters.Count > 0 && SelectedAction != null);
        }

        /// <summary>
        /// These three commands act on a single EditFamilyParameter passed as the command parameter
        /// and ignore SelectedAction. The selection item is created with null name and description
        /// because only its action type is used. The first two both queue
        /// ReplaceParameterWithSharedParameterAction.
        /// </summary>
        public ICommand AddReplaceFamilyWithSharedParameterAction
        {
            get => new RelayCommand<EditFamilyParameter>(
                parameter => SafeExecute.ExecuteAsync(
                    async () =>
                    {
                        await AddActionToList(
                            new EditActionSelectionItem<ReplaceParameterWithSharedParameterAction>(null, null),
                            new List<EditBaseParameter> { parameter });
                    }));
        }

        public ICommand AddReplaceSharedWithSharedParameterAction
        {
            get => new RelayCommand<EditFamilyParameter>(
                parameter => SafeExecute.ExecuteAsync(
                    async () =>
                    {
                        await AddActionToList(new EditActionSelectionItem<ReplaceParameterWithSharedParameterAction>(null, null),
                            new List<EditBaseParameter> { parameter });
                    }));
        }

        public ICommand AddReplaceSharedWithFamilyParameterAction
        {
            get => new RelayCommand<EditFamilyParameter>(
                parameter => SafeExecute.ExecuteAsync(
                    async () =>
                    {
                        await AddActionToList(new EditActionSelectionItem<ReplaceSharedWithFamilyParameterAction>(null, null),
                            new List<EditBaseParameter> { parameter });
                    }));
        }

        /// <summary>
        /// Empties the queued actions of every selected parameter. It is enabled only when at least
        /// one parameter is selected.
        /// </summary>
        public ICommand ClearActionsCommand
        {
            get => new RelayCommand(
                () => SafeExecute.Execute(() =>
                {
                    foreach (var editBaseParameter in SelectedParameters)
                    {
                        editBaseParameter.Actions.Clear();
                    }
                }), _ => SelectedParameters.Count > 0);
        }

        /// <summary>
        /// Rebuilds an action from its text form, "&lt;name&gt;" or "&lt;name&gt;: &lt;data&gt;",
        /// where the names are the localized strings below. Branches are tested in order and the
        /// first prefix match wins, so a name that begins with an earlier one is captured by the
        /// earlier branch. It returns NotRecognized when no branch yields an action,
        /// GroupNotRecognized when a group name is unknown, and otherwise Added or
        /// RecognizedNotAdded depending on what the action's TryAddToParameter returns.
        /// </summary>
        public TryAddActionResult TryAddAction(
            EditBaseParameter parameter,
            string actionStringRepresent,
            List<ParameterGroupModel> groups)
        {
            var nameActionChangeFormula = Language.GetItem("t9");
            var nameActionChangeGroup = Language.GetItem("t10");
            var nameActionVary = Language.GetItem("t11");
            var nameActionMakeInstance = Language.GetItem("t112");
            var nameActionMakeType = Language.GetItem("t113");
            var nameActionRemove = Language.GetCommonItem("remove");
            var nameActionRename = Language.GetItem("t16");
            var nameActionAddCategory = Language.GetItem("t154");
            var nameActionRemoveCategory = Language.GetItem("t155");
            var nameActionReplaceFamilyToSp = Language.GetItem("t109");
            var nameActionReplaceSpToFamily = Language.GetItem("t195");
            var nameActionLock = Language.GetItem("t192");
            var nameActionUnlock = Language.GetItem("t193");
            var nameActionClearFormula = Language.GetItem("t203");

            BaseEditAction action = null;
            if (actionStringRepresent.StartsWith(nameActionChangeFormula))
            {
                // The localized name is inserted into the pattern without escaping, and group 1
                // takes the rest of the line. For "<name>: a + b" the formula is "a + b". If ": "
                // is missing the match fails, Groups[1].Value is empty, and an action with an
                // empty formula is still created.
                var regexPattern = new Regex(nameActionChangeFormula + ": (.*)");
                var match = regexPattern.Match(actionStringRepresent);
                var formula = match.Groups[1].Value;
                action = new ChangeFormulaAction(formula);
            }
            else if (actionStringRepresent.StartsWith(nameActionChangeGroup))
            {
                // The lazy quoted group stops at the first closing quote, so for "<name>:
                // \"Dimensions\" tail" it yields Dimensions. The result must equal a DisplayName
                // in groups exactly.
                var regexPattern = new Regex(nameActionChangeGroup + ": \"(.*?)\"");
                var match = regexPattern.Match(actionStringRepresent);
                var groupString = match.Groups[1].Value;
                var group = groups.FirstOrDefault(g => g.DisplayName == groupString);
                if (group == null) return TryAddActionResult.GroupNotRecognized;
                action = new ChangeGroupAction(group);
            }
            else if (actionStringRepresent.StartsWith(nameActionVary))
            {
                // Only the two exact allow and disallow strings are accepted. Any other text after
                // the vary prefix leaves action null, so the method returns NotRecognized.
                var subString = nameActionVary + ": " + Language.GetItem("t12");
                if (actionStringRepresent == subString)
                {
                    action = new AllowVaryBetweenGroupsAction();
                }
                else
                {
                    subString = nameActionVary + ": " + Language.GetItem("t13");
                    if (actionStringRepresent == subString)
                    {
                        action = new DisallowVaryBetweenGroupsAction();
                    }
                }
            }
            else if (actionStringRepresent == nameActionMakeInstance)
            {
                action = new MakeInstanceAction();
            }
            else if (actionStringRepresent == nameActionMakeType)
            {
                action = new MakeTypeAction();
            }
            else if (actionStringRepresent.StartsWith(nameActionRename))
            {
                var regexPattern = new Regex(nameActionRename + ": (.*)");
                var match = regexPattern.Match(actionStringRepresent);
                var newName = match.Groups[1].Value;
                action = new RenameAction(newName);
            }
            else if (actionStringRepresent == nameActionReplaceFamilyToSp)
            {
                action = new ReplaceSharedWithFamilyParameterAction();
            }
            else if (actionStringRepresent.StartsWith(nameActionReplaceSpToFamily))
            {
                var regexPattern = new Regex(nameActionReplaceSpToFamily + ": (.*)");
                var match = regexPattern.Match(actionStringRepresent);
                var spName = match.Groups[1].Value;
                // This path supplies only the shared parameter name; the dialog path further down
                // supplies a name and a GUID string.
                action = new ReplaceParameterWithSharedParameterAction(spName);
            }
            else if (actionStringRepresent.StartsWith(nameActionAddCategory))
            {
                var regexPattern = new Regex(nameActionAddCategory + ": (.*)");
                var match = regexPattern.Match(actionStringRepresent);
                var categories = new List<RevitBuiltInCategory>();
                // The category list is split on commas and trimmed. For "A, B ,C" the lookups are
                // "A", "B" and "C". Names with no matching DisplayName are dropped silently, so
                // the action may be built with an empty list. A display name that itself contains
                // a comma would be split apart.
                foreach (var categoryName in match.Groups[1].Value.Split(',').Select(s => s.Trim()))
                {
                    var builtInCategory =
                        Interop.AllCategories.FirstOrDefault(c => c.DisplayName == categoryName);
                    if (builtInCategory != null)
                        categories.Add(builtInCategory);
                }

                action = new AddCategoriesAction(categories);
            }
            else if (actionStringRepresent.StartsWith(nameActionRemoveCategory))
            {
                // Same parsing as the add branch, producing the removal action.
                var regexPattern = new Regex(nameActionRemoveCategory + ": (.*)");
                var match = regexPattern.Match(actionStringRepresent);
                var categories = new List<RevitBuiltInCategory>();
                foreach (var categoryName in match.Groups[1].Value.Split(',').Select(s => s.Trim()))
                {
                    var builtInCategory =
                        Interop.AllCategories.FirstOrDefault(c => c.DisplayName == categoryName);
                    if (builtInCategory != null)
                        categories.Add(builtInCategory);
                }

                action = new RemoveCategoriesAction(categories);
            }
            else if (actionStringRepresent == nameActionLock)
            {
                action = new LockAction();
            }
            else if (actionStringRepresent == nameActionUnlock)
            {
                action = new UnlockAction();
            }
            else if (actionStringRepresent == nameActionClearFormula)
            {
                action = new ClearFormulaAction();
            }
            else if (actionStringRepresent == nameActionRemove)
            {
                action = new RemoveAction();
            }

            // A recognized action that the parameter refuses is reported as RecognizedNotAdded,
            // which is distinct from this case.
            if (action == null) return TryAddActionResult.NotRecognized;

            return action.TryAddToParameter(parameter)
                ? TryAddActionResult.Added
                : TryAddActionResult.RecognizedNotAdded;
        }

        /// <summary>
        /// Rebuilds an action from a DTO whose Type holds the action class name, compared through
        /// nameof. ActionData is cast per type: string for formula, group, rename and shared name,
        /// and List&lt;string&gt; for categories. Data of any other runtime type throws
        /// InvalidCastException. Unlike the string overload, an unknown Type throws instead of
        /// returning NotRecognized.
        /// </summary>
        public TryAddActionResult TryAddAction(
            EditBaseParameter parameter,
            ActionDto actionDto,
            List<ParameterGroupModel> groups)
        {
            BaseEditAction action = null;
            if (actionDto.Type == nameof(ChangeFormulaAction))
            {
                action = new ChangeFormulaAction((string)actionDto.ActionData);
            }
            else if (actionDto.Type == nameof(ChangeGroupAction))
            {
                // Groups are matched by DisplayName here too, so stored data depends on the
                // current localization of group names.
                var groupString = (string)actionDto.ActionData;
                var group = groups.FirstOrDefault(g => g.DisplayName == groupString);
                if (group == null) return TryAddActionResult.GroupNotRecognized;
                action = new ChangeGroupAction(group);
            }
            else if (actionDto.Type == nameof(AllowVaryBetweenGroupsAction))
            {
                action = new AllowVaryBetweenGroupsAction();
            }
            else if (actionDto.Type == nameof(DisallowVaryBetweenGroupsAction))
            {
                action = new DisallowVaryBetweenGroupsAction();
            }
            else if (actionDto.Type == nameof(MakeInstanceAction))
            {
                action = new MakeInstanceAction();
            }
            else if (actionDto.Type == nameof(MakeTypeAction))
            {
                action = new MakeTypeAction();
            }
            else if (actionDto.Type == nameof(RenameAction))
            {
                action = new RenameAction((string)actionDto.ActionData);
            }
            else if (actionDto.Type == nameof(ReplaceSharedWithFamilyParameterAction))
            {
                action = new ReplaceSharedWithFamilyParameterAction();
            }
            else if (actionDto.Type == nameof(ReplaceParameterWithSharedParameterAction))
            {
                action = new ReplaceParameterWithSharedParameterAction((string)actionDto.ActionData);
            }
            else if (actionDto.Type == nameof(AddCategoriesAction))
            {
                var categories = new List<RevitBuiltInCategory>();
                foreach (var categoryName in (List<string>)actionDto.ActionData)
                {
                    // Category entries are parsed as BuiltInCategory enum names rather than
                    // display names. Enum.TryParse also accepts numeric strings, and any entry
                    // that fails to parse is skipped.
                    if (Enum.TryParse(categoryName, out BuiltInCategory result))
                        categories.Add(new RevitBuiltInCategory(result));
                }

                action = new AddCategoriesAction(categories);
            }
            else if (actionDto.Type == nameof(RemoveCategoriesAction))
            {
                var categories = new List<RevitBuiltInCategory>();
                foreach (var categoryName in (List<string>)actionDto.ActionData)
                {
                    if (Enum.TryParse(categoryName, out BuiltInCategory result))
                        categories.Add(new RevitBuiltInCategory(result));
                }

                action = new RemoveCategoriesAction(categories);
            }
            else if (actionDto.Type == nameof(LockAction))
            {
                action = new LockAction();
            }
            else if (actionDto.Type == nameof(UnlockAction))
            {
                action = new UnlockAction();
            }
            else if (actionDto.Type == nameof(ClearFormulaAction))
            {
                action = new ClearFormulaAction();
            }
            else if (actionDto.Type == nameof(RemoveAction))
            {
                action = new RemoveAction();
            }

            // The exception reports the offending type name as its actual value.
            if (action == null) throw new ArgumentOutOfRangeException(nameof(actionDto.Type), actionDto.Type, "Unsupported action type");

            return action.TryAddToParameter(parameter)
                ? TryAddActionResult.Added
                : TryAddActionResult.RecognizedNotAdded;
        }

        /// <summary>
        /// The continuation may run after this task has completed, because the group, category and
        /// shared-parameter dialogs call it from their button callbacks. If the user cancels,
        /// nothing is changed.
        /// </summary>
        private async Task AddActionToList(IEditActionSelectionItem actionSelectionItem, List<EditBaseParameter> parameters)
        {
            var actionType = actionSelectionItem.GetActionType();
            await InvokeWithRetrieveCtorArguments(actionType, parameters, argumentResult =>
            {
                if (argumentResult.Cancel) return;

                // The category picker returns the full desired set. For each project parameter,
                // selected categories it lacks become an AddCategoriesAction and current ones not
                // selected become a RemoveCategoriesAction. For example, current {Walls, Doors}
                // and selection {Doors, Windows} add Windows and remove Walls. Family parameters
                // are ignored because of OfType.
                if (actionType == typeof(EditCategoriesFictiveAction))
                {
                    var categories = (List<RevitBuiltInCategory>)argumentResult.Arguments[0];
                    foreach (var projectParameter in parameters.OfType<EditProjectParameter>())
                    {
                        var added = new List<RevitBuiltInCategory>();
                        var removed = new List<RevitBuiltInCategory>();
                        foreach (var selectedCategory in categories)
                        {
                            // Membership is tested on SourceBuiltInCategory because the parameter
                            // stores raw BuiltInCategory values while the dialog returns
                            // RevitBuiltInCategory wrappers.
                            if (!projectParameter.Categories.Contains(selectedCategory.SourceBuiltInCategory))
                                added.Add(selectedCategory);
                        }

                        foreach (var builtInCategory in projectParameter.Categories)
                        {
                            if (categories.FirstOrDefault(c => c.SourceBuiltInCategory == builtInCategory) == null)
                                removed.Add(new RevitBuiltInCategory(builtInCategory));
                        }

                        // Empty lists are skipped so no no-op actions get queued.
                        if (added.Any())
                            new AddCategoriesAction(added).TryAddToParameter(projectParameter);

                        if (removed.Any())
                            new RemoveCategoriesAction(removed).TryAddToParameter(projectParameter);
                    }
                }
                else
                {
                    // One action instance is built from the collected arguments and offered to
                    // every parameter. TryAddToParameter's result is ignored, so parameters that
                    // refuse it are simply left unchanged.
                    var action = actionSelectionItem.GetAction(argumentResult.Arguments);
                    foreach (var editBaseParameter in parameters)
                    {
                        action.TryAddToParameter(editBaseParameter);
                    }
                }
            });
        }

        /// <summary>
        /// Collects the constructor arguments for actionType and hands them to continueAction. The
        /// callback gets either arguments or a Cancel result, or is never called at all: no
        /// eligible parameters for formula, group, categories or shared parameter, or an empty
        /// rename input. Types not listed get an empty result whose Arguments is null.
        /// </summary>
        private async Task InvokeWithRetrieveCtorArguments(Type actionType, List<EditBaseParameter> parameters, Action<ArgumentsResult> continueAction)
        {
            if (actionType == typeof(RenameAction))
            {
                var win = Interop.GetCurrentWindow();
                // Only parameters that RenameAction accepts are counted. If none remain, the
                // message is shown and a cancel result is sent.
                var editParameters = parameters.Where(RenameAction.CanAddToParameter).ToList();
                if (editParameters.Count == 0)
                {
                    await DialogManager.ShowMessageAsync(win, Language.GetItem("msg5"));
                    continueAction(new ArgumentsResult(true));
                    return;
                }

                // The input box is prefilled only when all eligible parameters share one name;
                // with several distinct names it starts blank.
                var names = editParameters.Select(p => p.Name).Distinct().ToList();
                MetroDialogSettings settings = null;
                if (names.Count == 1)
                    settings = new MetroDialogSettings { DefaultText = names[0] };

                var s = await DialogManager.ShowInputAsync(
                    win,
                    Language.GetItem("t41"),
                    null,
                    settings);
                // A dismissed or empty input gives no callback, so no action is queued.
                if (!string.IsNullOrEmpty(s))
                {
                    continueAction(new ArgumentsResult(new object[] { s }));
                }
            }
            else if (actionType == typeof(ChangeFormulaAction))
            {
                var win = Interop.GetCurrentWindow();
                // The overlay is shown before the modal window and hidden in finally, which also
                // covers the early return when no parameter can take a formula.
                await win.ShowOverlayAsync();
                try
                {
                    var editFamilyParameters = parameters.OfType<EditFamilyParameter>()
                        .Where(p => p.CanAssignFormula)
                        .ToList();
                    if (editFamilyParameters.Count == 0)
                    {
                        return;
                    }

                    // Only family parameters that can take a formula are passed to the editor,
                    // wrapped as FormulaEditParameter. The dark-theme flag comes from the owner
                    // window's current theme.
                    var context = new EditFormulaContext(
                        string.Empty,
                        string.Empty,
                        string.Empty,
                        editFamilyParameters.Select(p => new FormulaEditParameter(p)).ToList(),
                        ThemeManager.GetTheme(win.Resources).IsDark);
                    var window = new EditFormulaWindow { Owner = win, DataContext = context };
                    // ShowDialog returns a nullable bool; only an explicit true passes the edited
                    // formula on.
                    if (window.ShowDialog().GetValueOrDefault())
                    {
                        continueAction(new ArgumentsResult(new object[] { context.Formula }));
                    }
                }
                finally
                {
                    await win.HideOverlayAsync();
                }
            }
            else if (actionType == typeof(ChangeGroupAction))
            {
                // No dialog is shown when no parameter accepts a group change.
                var editFamilyParameters = parameters.Where(ChangeGroupAction.CanAddToParameter).ToList();
                if (editFamilyParameters.Count == 0) return;

                var win = Interop.GetCurrentWindow();
                var dlg = new CustomDialog { Title = Language.GetItem("t42") };

                var context = new SelectGroupContext(
                    model =>
                    {
                        // The hide call is not awaited, so the continuation runs while the dialog
                        // is still closing.
                        DialogManager.HideMetroDialogAsync(win, dlg);
                        continueAction(new ArgumentsResult(new object[] { model.SelectedGroup }));
                    },
                    () =>
                    {
                        DialogManager.HideMetroDialogAsync(win, dlg);
                        continueAction(new ArgumentsResult(true));
                    },
                    new ParameterFactory().GetParameterGroupModels(_isEditInFamilies).ToList(),
                    null,
                    _isEditInFamilies);

                dlg.Content = new SelectGroupControl { DataContext = context };
                await DialogManager.ShowMetroDialogAsync(win, dlg);
            }
            else if (actionType == typeof(EditCategoriesFictiveAction))
            {
                // All() is true for an empty sequence, so the dialog is also skipped when no
                // project parameters are selected, not only when none can change categories.
                if (parameters.OfType<EditProjectParameter>().All(p => !p.CanChangeCategories)) return;

                var dlg = new CustomDialog { Title = Language.GetItem("t159") };
                var win = Interop.GetCurrentWindow();
                // The dialog starts with the distinct union of categories across the selected
                // project parameters. On accept it passes only categories that are selected and
                // allow bound parameters, as one List argument.
                var context = new CategoriesListEditViewModel(
                    model =>
                    {
                        DialogManager.HideMetroDialogAsync(win, dlg);
                        continueAction(new ArgumentsResult(new object[]
                        {
                            model.Categories.Where(c => c.AllowsBoundParameters && c.IsSelected).ToList()
                        }));
                    },
                    _ =>
                    {
                        DialogManager.HideMetroDialogAsync(win, dlg);
                        continueAction(new ArgumentsResult(true));
                    },
                    parameters.OfType<EditProjectParameter>().SelectMany(p => p.Categories).Distinct()
                        .Select(c => new RevitBuiltInCategory(c)).ToList(),
                    new RevitBuiltInCategoryFactory().GetBindableRevitBuiltInCategories());
                dlg.Content = new CategoriesListEdit { DataContext = context };
                await DialogManager.ShowMetroDialogAsync(win, dlg);
            }
            else if (actionType == typeof(ReplaceParameterWithSharedParameterAction))
            {
                var win = Interop.GetCurrentWindow();
                var editFamilyParameters = parameters.OfType<EditFamilyParameter>()
                    .Where(ReplaceParameterWithSharedParameterAction.CanAddToParameter).ToList();
                if (editFamilyParameters.Count == 0) return;
                // Eligible parameters are grouped by DataTypeLabel, and the first group must
                // contain every selected parameter, not just the eligible ones. With 3 selected
                // and 2 eligible of one type, 2 != 3 and the message is shown. Mixed data types
                // fail the same way.
                if (editFamilyParameters.GroupBy(p => p.DataTypeLabel).First().Count() != parameters.Count)
                {
                    await DialogManager.ShowMessageAsync(win, Language.GetItem("msg42"));
                    continueAction(new ArgumentsResult(true));
                    return;
                }

                var dlg = new CustomDialog { Title = Language.GetItem("t175") };
                // The first eligible parameter supplies the name, data type and family manager
                // service used to filter definitions; the service comes from the first key of its
                // Map.
                var editParameter = editFamilyParameters.First();
                var context = new SpfSelectDefinitionContext(
                    model =>
                    {
                        DialogManager.HideMetroDialogAsync(win, dlg);
                        // The definition name and its GUID as a string are passed in that order as
                        // the action's arguments.
                        continueAction(new ArgumentsResult(new object[]
                        {
                            model.SelectedDefinition.Name,
                            model.SelectedDefinition.ExternalDefinition.GUID.ToString()
                        }));
                    },
                    () =>
                    {
                        DialogManager.HideMetroDialogAsync(win, dlg);
                        continueAction(new ArgumentsResult(true));
                    },
                    editParameter.Name,
                    editParameter.DataType,
                    editParameter.Map.First().Key.GetFamilyManagerService(),
                    _mainContext.SpfContext);
                dlg.Content = new SpfSelectDefinitionControl { DataContext = context };
                // FullHeight lets the definition list use the whole window height.
                await DialogManager.ShowMetroDialogAsync(win, dlg, new MetroDialogSettings { FullHeight = true });
            }
            else
            {
                // Action types that need no input proceed at once with Cancel false and Arguments
                // null.
                continueAction(new ArgumentsResult());
            }
        }

        /// <summary>
        /// Carries the outcome of argument collection in one of three forms: a plain proceed, a
        /// cancel, or a set of constructor arguments. Cancel and Arguments are each set only by
        /// their own constructor.
        /// </summary>
        private class ArgumentsResult
        {
            public ArgumentsResult()
            {
            }

            public ArgumentsResult(bool cancel)
            {
                Cancel = cancel;
            }

            public ArgumentsResult(object[] arguments)
            {
                Arguments = arguments;
            }

            public bool Cancel { get; }

            public object[] Arguments { get; }
        }
    }
}

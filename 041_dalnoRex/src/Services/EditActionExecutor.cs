/*
 * Applies queued edit actions to Revit parameters and reports each outcome to a ResultService.
 * Project parameters are changed through the document and its binding map, and family parameters
 * through FamilyManagerService. The constructor used decides the target: the Document one serves
 * the project Execute overload, and the FamilyManagerService one serves the family overload.
 * GetDocument then picks whichever is set when opening transactions. Each private operation runs
 * in a Revit transaction through InvokeInTransaction, which turns exceptions into an
 * ExecutionResult, and _transactionName is written just before each call to name that transaction.
 * For project parameters, all definition-changing actions are merged into one ChangeDefinition
 * transaction that runs before the other actions.
 */
namespace dalnoRex.Services;

using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Enums;
using Extensions;
using Models;
using Models.EditActions;
using Models.ParameterModels;
using Models.ParameterModels.Edit;
using ModPlusAPI;
using ModPlusAPI.Enums;
using ModPlusAPI.Services;
using ViewModels;
using Parameter = Autodesk.Revit.DB.Parameter;

/// <summary>
/// Данные для выполнения <see cref="BaseEditAction"/>
/// </summary>
public class EditActionExecutor
{
    /// <summary>
    /// Set only by the family constructor, so it is null when the executor was built for a project.
    /// </summary>
    private readonly FamilyManagerService _familyManagerService;
    /// <summary>
    /// Set only by the project constructor. The project operations use it directly, and GetDocument
    /// checks it first.
    /// </summary>
    private readonly Document _doc;
    /// <summary>
    /// Name for the next transaction. Execute assigns it before each operation, and
    /// InvokeInTransaction substitutes "Execute action" when it is null or empty.
    /// </summary>
    private string _transactionName;

    /// <summary>
    /// Создание нового экземпляра <see cref="EditActionExecutor"/> для работы с проектом
    /// </summary>
    /// <param name="doc">Дкумент</param>
    public EditActionExecutor(Document doc)
    {
        _doc = doc;
    }

    /// <summary>
    /// Создание нового экземпляра <see cref="EditActionExecutor"/> для работы с семейством
    /// </summary>
    /// <param name="familyManagerService">Сервис работы с менеджером семейства</param>
    public EditActionExecutor(FamilyManagerService familyManagerService)
    {
        _familyManagerService = familyManagerService;
    }

    /// <summary>
    /// Выполнить действие для текущего параметра
    /// </summary>
    /// <param name="parameter">Текущий параметр проекта</param>
    /// <param name="resultService">Вспомогательный класс для оповещения в окне результата</param>
    public void Execute(EditProjectParameter parameter, ResultService resultService)
    {
        try
        {
            // Works on a copy, so definition actions can be taken out without touching
            // parameter.Actions. The loop below also walks this list, not the collection that
            // parameter.RemoveAction is called on.
            var actions = parameter.Actions.ToList();

            // Для начала выясним, есть ли у параметра действия, связанные с определением параметра
            var changeDefinitionActions = actions.Where(a => a.IsChangeDefinitionAction).ToList();
            if (changeDefinitionActions.Any())
            {
                foreach (var action in changeDefinitionActions)
                {
                    actions.Remove(action);
                }
            }

            // All definition actions share one transaction named by t153, and ChangeDefinition
            // reports each applied change itself. A failure is reported once here and does not
            // stop the remaining actions below.
            if (changeDefinitionActions.Any())
            {
                _transactionName = Language.GetItem("t153");
                var exResult = ChangeDefinition(parameter, changeDefinitionActions, resultService);
                if (!exResult.Success)
                    resultService.Add(string.Format(Language.GetItem("err52"), exResult.Exception.Message), parameter.Name, ResultItemType.Error);
            }

            // А теперь выполним остальные действия
            foreach (var action in actions)
            {
                // Each action gets its own transaction named after its Title, so a failed action
                // rolls back only its own changes and the loop moves on to the next one.
                _transactionName = action.Title;
                switch (action)
                {
                    case RemoveAction removeAction:
                        var removeResult = Remove(parameter);
                        if (removeResult.Success)
                        {
                            resultService.Add(Language.GetItem("msg17"), parameter.Name, ResultItemType.Success);
                            // parameter.RemoveAction is called only after success, so a failed
                            // action is never passed to it.
                            parameter.RemoveAction<RemoveAction>();
                        }
                        else
                        {
                            WriteFailedResult(action, resultService, removeResult, parameter.Name);
                        }

                        break;

                    case RenameAction renameAction:
                        var renameResult = Rename(parameter, renameAction.Name);
                        if (renameResult.Success)
                        {
                            resultService.Add(Language.GetItem("msg18"), parameter.Name, ResultItemType.Success);
                            parameter.RemoveAction<RenameAction>();
                        }
                        else
                        {
                            WriteFailedResult(action, resultService, renameResult, parameter.Name);
                        }

                        break;

                    case AllowVaryBetweenGroupsAction:
                        // true allows values to vary between groups. t12 fills msg19 here and t13
                        // fills it in the disallow case.
                        var allowChangeVaryResult = ChangeVaryAcrossGroup(parameter, true);
                        if (allowChangeVaryResult.Success)
                        {
                            resultService.Add(
                                string.Format(Language.GetItem("msg19"), Language.GetItem("t12")),
                                parameter.Name,
                                ResultItemType.Success);

                            parameter.RemoveAction<AllowVaryBetweenGroupsAction>();
                        }
                        else
                        {
                            WriteFailedResult(action, resultService, allowChangeVaryResult, parameter.Name);
                        }

                        break;

                    case DisallowVaryBetweenGroupsAction:
                        var disallowChangeVaryResult = ChangeVaryAcrossGroup(parameter, false);
                        if (disallowChangeVaryResult.Success)
                        {
                            resultService.Add(
                                string.Format(Language.GetItem("msg19"), Language.GetItem("t13")),
                                parameter.Name,
                                ResultItemType.Success);

                            parameter.RemoveAction<DisallowVaryBetweenGroupsAction>();
                        }
                        else
                        {
                            WriteFailedResult(action, resultService, disallowChangeVaryResult, parameter.Name);
                        }

                        break;
                    // An action type with no case here is reported as an error naming its runtime
                    // type, and the loop continues with the next action.
                    default:
                        resultService.Add($"{Language.GetItem("msg20")} {action.GetType()}", parameter.Name, ResultItemType.Error);
                        break;
                }
            }
        }
        catch (Exception exception)
        {
            // Only exceptions raised outside InvokeInTransaction land here, and they end
            // processing of every action still left in the loop.
            resultService.Add(
                Language.GetItem("err7") + ". " + Language.GetCommonItem("error") + ": " + exception.Message,
                parameter.Name,
                ResultItemType.Error);
        }
    }

    /// <summary>
    /// Выполнить действие для текущего параметра
    /// </summary>
    /// <param name="parameter">Текущий параметр семейства</param>
    /// <param name="actions">Список выполняемых действий</param>
    /// <param name="familyName">Имя семейства</param>
    /// <param name="spfContext">Текущий контекст списков ФОП</param>
    /// <param name="resultService">Вспомогательный класс для оповещения в окне результата</param>
    public void Execute(FamilyParameter parameter, List<BaseEditAction> actions, string familyName, SpfContext spfContext, ResultService resultService)
    {
        // Read once before the loop, so messages keep the original name even after a replace
        // action swaps parameter for another object.
        var name = parameter.Definition.Name;

        try
        {
            // Unlike the project overload, actions run in the caller's order without grouping
            // definition changes, and nothing is removed from any queue.
            foreach (var action in actions)
            {
                _transactionName = action.Title;
                switch (action)
                {
                    case RemoveAction removeAction:
                        var removeResult = Remove(parameter);
                        if (removeResult.Success)
                        {
                            // Removal success is listed under the family name, with the parameter
                            // name formatted into msg21. The other successes below are listed
                            // under the parameter name.
                            resultService.Add(string.Format(Language.GetItem("msg21"), name), familyName, ResultItemType.Success);
                        }
                        else
                        {
                            WriteFailedResult(action, resultService, removeResult, familyName);
                        }

                        break;

                    case RenameAction renameAction:
                        var renameResult = Rename(parameter, renameAction.Name);
                        if (renameResult.Success)
                        {
                            resultService.Add(Language.GetItem("msg18"), name, ResultItemType.Success);
                        }
                        else
                        {
                            WriteFailedResult(action, resultService, renameResult, familyName);
                        }

                        break;

                    case ChangeGroupAction changeParameterGroupAction:
                        // An expression lambda, so it reaches the Func overload of
                        // InvokeInTransaction when ChangeParameterGroup returns a FamilyParameter.
                        // That value is read back into parameter on success.
                        var changeGroupResult = ChangeGroup(parameter, changeParameterGroupAction.Group);
                        if (changeGroupResult.Success)
                        {
                            resultService.Add(
                                string.Format(Language.GetItem("msg25"), changeParameterGroupAction.Group.DisplayName),
                                name,
                                ResultItemType.Success);
                            parameter = changeGroupResult.FamilyParameter;
                        }
                        else
                        {
                            WriteFailedResult(action, resultService, changeGroupResult, familyName);
                        }

                        break;

                    case ChangeFormulaAction changeFormulaAction:
                        var changeFormulaResult = SetFormula(parameter, changeFormulaAction.Formula);
                        if (changeFormulaResult.Success)
                        {
                            resultService.Add(Language.GetItem("msg22"), name, ResultItemType.Success);
                        }
                        else
                        {
                            WriteFailedResult(action, resultService, changeFormulaResult, familyName);
                        }

                        break;

                    case ClearFormulaAction:
                        // Clearing is SetFormula with an empty string, so it shares msg22 with the
                        // change case.
                        var clearFormulaResult = SetFormula(parameter, string.Empty);
                        if (clearFormulaResult.Success)
                        {
                            resultService.Add(Language.GetItem("msg22"), name, ResultItemType.Success);
                        }
                        else
                        {
                            WriteFailedResult(action, resultService, clearFormulaResult, familyName);
                        }

                        break;

                    case MakeInstanceAction:
                        var changeTypeResult = SetIsInstanceOrType(parameter, InstanceOrType.Instance);
                        if (changeTypeResult.Success)
                        {
                            resultService.Add(Language.GetItem("msg23"), name, ResultItemType.Success);
                        }
                        else
                        {
                            WriteFailedResult(action, resultService, changeTypeResult, familyName);
                        }

                        break;

                    case MakeTypeAction:
                        var changeInstanceResult = SetIsInstanceOrType(parameter, InstanceOrType.Type);
                        if (changeInstanceResult.Success)
                        {
                            resultService.Add(Language.GetItem("msg24"), name, ResultItemType.Success);
                        }
                        else
                        {
                            WriteFailedResult(action, resultService, changeInstanceResult, familyName);
                        }

                        break;

                    case ReplaceSharedWithFamilyParameterAction replaceSharedWithFamilyParameterAction:
                        var replaceSharedWithFamilyResult = ReplaceSharedParameterWithFamily(parameter);
                        if (replaceSharedWithFamilyResult.Success)
                        {
                            resultService.Add(Language.GetItem("msg36"), name, ResultItemType.Success);
                            // The replace, regroup and lock operations return a new FamilyParameter. Later
                            // actions in the same list must use that object and not the one that
                            // was replaced.
                            parameter = replaceSharedWithFamilyResult.FamilyParameter;
                        }
                        else
                        {
                            WriteFailedResult(action, resultService, replaceSharedWithFamilyResult, familyName);
                        }

                        break;

                    case ReplaceParameterWithSharedParameterAction replaceParameterWithSharedParameterAction:
                        // Needs spfContext to look up the shared definition by name and GUID text.
                        // On success the report shows the old and new names joined by an arrow.
                        var replaceWithSharedResult = ReplaceParameterWithSharedParameter(
                            parameter,
                            spfContext,
                            replaceParameterWithSharedParameterAction.ParameterName,
                            replaceParameterWithSharedParameterAction.ParameterGuid);
                        if (replaceWithSharedResult.Success)
                        {
                            resultService.Add(Language.GetItem("msg43"), name + " -> " + replaceParameterWithSharedParameterAction.ParameterName, ResultItemType.Success);
                            parameter = replaceWithSharedResult.FamilyParameter;
                        }
                        else
                        {
                            WriteFailedResult(action, resultService, replaceWithSharedResult, familyName);
                        }

                        break;

                    case LockAction:
                        // SetParameterIsLocked returns the object it was given, so this
                        // reassignment leaves parameter pointing at the same object.
                        var lockResult = SetParameterIsLocked(parameter, true);
                        if (lockResult.Success)
                        {
                            resultService.Add(Language.GetItem("msg40"), name, ResultItemType.Success);
                            parameter = lockResult.FamilyParameter;
                        }
                        else
                        {
                            WriteFailedResult(action, resultService, lockResult, familyName);
                        }

                        break;

                    case UnlockAction:
                        var unlockResult = SetParameterIsLocked(parameter, false);
                        if (unlockResult.Success)
                        {
                            resultService.Add(Language.GetItem("msg41"), name, ResultItemType.Success);
                            parameter = unlockResult.FamilyParameter;
                        }
                        else
                        {
                            WriteFailedResult(action, resultService, unlockResult, familyName);
                        }

                        break;

                    default:
                        resultService.Add($"{Language.GetItem("msg20")} {action.GetType()}", name, ResultItemType.Error);
                        break;
                }
            }
        }
        catch (Exception exception)
        {
            // Reported under the family name, with err8 formatted with the parameter name. Any
            // action after the failing point is not run.
            resultService.Add(
                string.Format(Language.GetItem("err8"), name) + ". " + Language.GetCommonItem("error") + ": " + exception.Message,
                familyName,
                ResultItemType.Error);
        }
    }

    /// <summary>
    /// Deletes the element with the parameter's Id from _doc, so it works only with the project
    /// constructor.
    /// </summary>
    private ExecutionResult Remove(EditProjectParameter parameter) => InvokeInTransaction(() =>
    {
        _doc.Delete(parameter.Id);
    });

    private ExecutionResult Remove(FamilyParameter familyParameter) => InvokeInTransaction(() =>
    {
        _familyManagerService.RemoveParameter(familyParameter);
    });

    private ExecutionResult Rename(EditProjectParameter parameter, string name) => InvokeInTransaction(() =>
    {
        // Renames by setting Name on the element fetched by the parameter's Id.
        _doc.GetElement(parameter.Id).Name = name;
    });

    private ExecutionResult Rename(FamilyParameter parameter, string name) => InvokeInTransaction(() =>
    {
        _familyManagerService.RenameParameter(parameter, name);
    });

    /// <summary>
    /// Runs ChangeParameterGroup in a transaction; the Func overload is chosen when that method
    /// returns a FamilyParameter, which Execute then uses for later actions.
    /// </summary>
    private ExecutionResult ChangeGroup(FamilyParameter parameter, ParameterGroupModel group) => InvokeInTransaction(
        () => _familyManagerService.ChangeParameterGroup(parameter, group));

    private ExecutionResult SetFormula(FamilyParameter parameter, string formula) => InvokeInTransaction(() =>
    {
        _familyManagerService.SetFormula(parameter, formula);
    });

    /// <summary>
    /// Changes the vary-between-groups flag on the parameter's InternalDefinition within _doc.
    /// </summary>
    private ExecutionResult ChangeVaryAcrossGroup(EditProjectParameter parameter, bool varyAcrossGroup) => InvokeInTransaction(
        () => { parameter.InternalDefinition.SetAllowVaryBetweenGroups(_doc, varyAcrossGroup); });

    private ExecutionResult SetIsInstanceOrType(FamilyParameter parameter, InstanceOrType instanceOrType) => InvokeInTransaction(
        () => { _familyManagerService.SetIsInstanceOrType(parameter, instanceOrType); });

    /// <summary>
    /// As with ChangeGroup, the value returned by ReplaceParameter is what Execute adopts as the
    /// parameter for later actions.
    /// </summary>
    private ExecutionResult ReplaceSharedParameterWithFamily(FamilyParameter parameter) => InvokeInTransaction(
        () => _familyManagerService.ReplaceParameter(parameter));

    private ExecutionResult ReplaceParameterWithSharedParameter(FamilyParameter parameter, SpfContext spfContext, string parameterName, string parameterGuid) => InvokeInTransaction(
        () =>
        {
            // Text that Guid.TryParse rejects, such as null or "abc", becomes Guid.Empty, leaving
            // the match to GetStatusBySpf together with the name.
            var guid = Guid.TryParse(parameterGuid, out var g) ? g : Guid.Empty;
            var listResult = spfContext.GetStatusBySpf(parameterName, guid, out SpfDefinition definition);
            // Only StatusBySpf.Found proceeds, and the replacement then uses the found external
            // definition and the current SPF file name. Every other status is thrown with its
            // message, which rolls the transaction back and yields a failed result.
            if (listResult == StatusBySpf.Found)
                return _familyManagerService.ReplaceParameter(parameter, definition.ExternalDefinition, spfContext.CurrentSpf.Filename);

            throw new Exception(listResult.GetMessage());
        });

    private ExecutionResult SetParameterIsLocked(FamilyParameter parameter, bool isLocked) => InvokeInTransaction(
        () => { _familyManagerService.SetIsLocked(parameter, isLocked); return parameter; });

    /// <summary>
    /// Applies all definition-level changes by rebuilding the binding and re-inserting it into the
    /// document's binding map. It snapshots current values, works out the new instance or type kind
    /// and category set, re-inserts with or without a new group, reports what changed, and then
    /// writes the snapshot back. Everything runs in one transaction, so any thrown exception rolls
    /// back every step together.
    /// </summary>
    private ExecutionResult ChangeDefinition(EditProjectParameter parameter, List<BaseEditAction> actions, ResultService resultService) => InvokeInTransaction(() =>
    {
        var bindingMap = _doc.ParameterBindings;
        var internalDefinition = parameter.InternalDefinition;
        // Only element bindings can be rebuilt here, and any other binding aborts the whole change
        // with err5.
        if (!(parameter.Binding is ElementBinding binding))
            throw new Exception(Language.GetItem("err5"));

        var isInstance = binding is InstanceBinding;

        // Two copies of the bound categories: cats is edited by the add and remove steps, and
        // existingCats keeps the original set as a fallback when the edits would leave nothing.
        var cats = new CategorySet();
        var existingCats = new CategorySet();
        foreach (var cat in binding.Categories.OfType<Category>())
        {
            cats.Insert(cat);
            existingCats.Insert(cat);
        }

        var ids = cats.OfType<Category>().Select(c => c.Id).ToList();
        var filter = new ElementMulticategoryFilter(ids);
        FilteredElementCollector col;
        // Instance bindings hold values on placed elements and type bindings hold them on element
        // types, so the collector follows the current binding kind.
        if (isInstance)
            col = new FilteredElementCollector(_doc).WherePasses(filter).WhereElementIsNotElementType();
        else
            col = new FilteredElementCollector(_doc).WherePasses(filter).WhereElementIsElementType();
        // Snapshot taken before ReInsert. Elements are skipped when their parameter is missing,
        // read-only or has no value, or when GetParameterValue gives null. For example, a wall
        // with a value and a door whose parameter is read-only yield one pair.
        var values = col.Select(element =>
            {
                var p = element.get_Parameter(internalDefinition);
                if (p is null || p.IsReadOnly || !p.HasValue)
                    return null;

                return new
                {
                    Element = element,
                    Value = p.GetParameterValue()
                };
            })
            .Where(pair => !(pair?.Value is null))
            .ToArray();

        // Instance or type ?
        var instanceOrType = isInstance; // По умолчанию: исходный тип привязки
        // If both kinds are requested, MakeInstanceAction wins because it is checked first.
        if (actions.OfType<MakeInstanceAction>().Any())
            instanceOrType = true;
        else if (actions.OfType<MakeTypeAction>().Any())
            instanceOrType = false;

        // Add categories
        var addedCategoryNames = new List<string>();
        // Only the first AddCategoriesAction is used. Insert returns false for a category that is
        // already bound, so with Walls and Doors bound, adding Doors and Windows reports only
        // Windows.
        var addCategsAction = actions.OfType<AddCategoriesAction>().FirstOrDefault();
        if (addCategsAction != null)
        {
            foreach (var category in addCategsAction.Categories.Select(c => _doc.Settings.Categories[c]))
            {
                if (cats.Insert(category))
                    addedCategoryNames.Add(category.Name);
            }
        }

        // Remove categories
        var removedCategoryNames = new List<string>();
        // Erase returns how many entries were removed, so only categories that were actually bound
        // are reported. Removing an unbound category adds no name.
        var removeCategsAction = actions.OfType<RemoveCategoriesAction>().FirstOrDefault();
        if (removeCategsAction != null)
        {
            foreach (var category in removeCategsAction.Categories.Select(c => _doc.Settings.Categories[c]))
            {
                if (cats.Erase(category) > 0)
                    removedCategoryNames.Add(category.Name);
            }
        }

        // Example: with only Walls bound, removing Walls empties cats. The error is reported and
        // removedCategoryNames is cleared, so no removal success is written later.
        if (cats.IsEmpty)
        {
            resultService.Add(Language.GetItem("err49"), parameter.Name, ResultItemType.Error);
            removedCategoryNames.Clear();

            // Если остались только действия для удаления категорий - выходим из метода
            if (actions.Count(a => !(a is RemoveCategoriesAction)) == 0)
                return;

            // При добавлении параметра обязательно указание категорий
            binding = instanceOrType ? new InstanceBinding(existingCats) : new TypeBinding(existingCats);
        }
        else
        {
            binding = instanceOrType ? new InstanceBinding(cats) : new TypeBinding(cats);
        }

        // Change parameter group.
        ChangeGroupAction groupAction = null;
        // Only the first ChangeGroupAction counts. When present, ReInsert also moves the parameter
        // to that group, and a false result from either ReInsert call aborts with err6.
        var changeParameterGroup = actions.OfType<ChangeGroupAction>().FirstOrDefault();
        if (changeParameterGroup is not null)
        {
            groupAction = changeParameterGroup;
            if (!bindingMap.ReInsert(internalDefinition, binding, groupAction.Group.ParameterGroup))
                throw new Exception(Language.GetItem("err6"));
        }
        else
        {
            if (!bindingMap.ReInsert(internalDefinition, binding))
                throw new Exception(Language.GetItem("err6"));
        }

        // Success messages are written only after ReInsert returned true, and each reported action
        // is passed to parameter.RemoveAction.
        if (actions.OfType<MakeInstanceAction>().Any())
        {
            resultService.Add(Language.GetItem("msg23"), parameter.Name, ResultItemType.Success);
            parameter.RemoveAction<MakeInstanceAction>();
        }

        if (actions.OfType<MakeTypeAction>().Any())
        {
            resultService.Add(Language.GetItem("msg24"), parameter.Name, ResultItemType.Success);
            parameter.RemoveAction<MakeTypeAction>();
        }

        if (groupAction != null)
        {
            resultService.Add(
                string.Format(Language.GetItem("msg25"), groupAction.Group.DisplayName),
                parameter.Name,
                ResultItemType.Success);
            parameter.RemoveAction<ChangeGroupAction>();
        }

        if (addedCategoryNames.Any())
        {
            resultService.Add(
                $"{Language.GetItem("msg37")} {string.Join(", ", addedCategoryNames)}",
                parameter.Name,
                ResultItemType.Success);
            parameter.RemoveAction<AddCategoriesAction>();
        }

        if (removedCategoryNames.Any())
        {
            resultService.Add(
                $"{Language.GetItem("msg38")} {string.Join(", ", removedCategoryNames)}",
                parameter.Name,
                ResultItemType.Success);
            parameter.RemoveAction<RemoveCategoriesAction>();
        }

        // Восстановление значений параметра
        if (isInstance)
        {
            // isInstance holds the old kind and instanceOrType the new one. Instance to instance
            // writes values back to the same elements, and instance to type has no branch, so
            // nothing is written for that change.
            if (instanceOrType)
            {
                foreach (var pair in values)
                {
                    var p = pair.Element.get_Parameter(internalDefinition);
                    p?.SetParameterValue(pair.Value);
                }
            }
        }
        else
        {
            if (instanceOrType)
            {
                // Type to instance: each value taken from a type is written to every placed
                // element whose GetTypeId equals that type's Id. All non-type elements are scanned
                // once per stored type.
                foreach (var pair in values)
                {
                    foreach (var ei in from Element e
                            in new FilteredElementCollector(_doc).WhereElementIsNotElementType()
                        where e.GetTypeId() == pair.Element.Id
                        select e)
                    {
                        var p = ei.get_Parameter(internalDefinition);
                        p?.SetParameterValue(pair.Value);
                    }
                }
            }
            else
            {
                // Type to type writes each value back to the same element type it came from.
                foreach (var pair in values)
                {
                    var p = pair.Element.get_Parameter(internalDefinition);

                    // Установка значения параметра для пересозданного с правильным типом параметра
                    p?.SetParameterValue(pair.Value);
                }
            }
        }
    });

    /// <summary>
    /// Runs action inside a Revit transaction on GetDocument's document. Success becomes true only
    /// after Commit. Any exception, including one from Start or Commit, is stored instead, and
    /// disposing the uncommitted transaction rolls its changes back. Success false therefore always
    /// comes with a non-null Exception. GetDocument is called before the try, so its exception
    /// reaches the catch in Execute.
    /// </summary>
    private ExecutionResult InvokeInTransaction(Action action)
    {
        var doc = GetDocument();
        var result = new ExecutionResult();
        try
        {
            using (var transaction = new Transaction(doc, string.IsNullOrEmpty(_transactionName) ? "Execute action" : _transactionName))
            {
                transaction.Start();
                action.Invoke();
                transaction.Commit();
            }

            result.Success = true;
        }
        catch (Exception exception)
        {
            result.Exception = exception;
        }

        return result;
    }

    /// <summary>
    /// Same as the Action overload, but it keeps the lambda's returned FamilyParameter in the
    /// result. That value stays null when the action fails.
    /// </summary>
    private ExecutionResult InvokeInTransaction(Func<FamilyParameter> action)
    {
        var doc = GetDocument();
        var result = new ExecutionResult();
        try
        {
            using (var transaction = new Transaction(doc, string.IsNullOrEmpty(_transactionName) ? "Execute action" : _transactionName))
            {
                transaction.Start();
                result.FamilyParameter = action.Invoke();
                transaction.Commit();
            }

            result.Success = true;
        }
        catch (Exception exception)
        {
            result.Exception = exception;
        }

        return result;
    }

    /// <summary>
    /// Prefers _doc, then the family service's Document. Each constructor sets only one of them, so
    /// the order only selects whichever exists.
    /// </summary>
    private Document GetDocument()
    {
        if (_doc != null)
            return _doc;
        if (_familyManagerService != null)
            return _familyManagerService.Document;

        throw new Exception("No Document or FamilyManagerService");
    }

    /// <summary>
    /// Called only when Success is false, which guarantees result.Exception is set. item chooses
    /// the row the error is listed under: the parameter name for projects and the family name for
    /// families.
    /// </summary>
    private void WriteFailedResult(BaseEditAction action, ResultService resultService, ExecutionResult result, string item)
    {
        var message = $"{action.Title}: {Language.GetItem("err27")}. {Language.GetCommonItem("error")}: {result.Exception.Message}";
        resultService.Add(message, item, ResultItemType.Error);
    }

    /// <summary>
    /// Outcome of one transaction: Success is set only after a commit, Exception only on failure,
    /// and FamilyParameter only by the Func overload.
    /// </summary>
    private class ExecutionResult
    {
        public bool Success { get; set; }

        public Exception Exception { get; set; }

        public FamilyParameter FamilyParameter { get; set; }
    }
}

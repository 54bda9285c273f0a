/*
 * Writes a formula's text value into a Revit parameter, or checks the parameter against it, and
 * reports the outcome as a ProcessResultType. The public Set overloads choose the path. In check
 * mode, or when the expression is check-only, Check compares the current value with the formula
 * value using the expression's condition operator. Otherwise SetInternal converts the text
 * according to the parameter's storage type and writes it, or skips or refuses it. Every write
 * goes through InvokeInTransaction, and one reference cache lives as long as the instance and is
 * shared by all element-reference writes.
 */
namespace belviRex.Services;

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Autodesk.Revit.DB;
using Enums;
using Expression.Core.Expression;
using Formula;
using JetBrains.Annotations;
using RenbeRia;
using Models;
using Models.Wrappers;

internal class SetParameterService
{
    /// <summary>
    /// Set from the constructor's checkState argument. When true, both Set overloads go to Check
    /// and nothing is written; when false, InvokeInTransaction may open a transaction per write.
    /// </summary>
    private readonly bool _directlySetToRevit;
    /// <summary>
    /// Passed to every SetReference call of this instance, so lookups made by one write can be
    /// reused by later ones until it is cleared.
    /// </summary>
    private readonly ReferenceCache _referenceCache;

    /// <summary>Инициализация класса <see cref="SetParameterService"/></summary>
    /// <param name="checkState">Если <c>true</c> - только проверка условий. Параметры не записываются</param>
    public SetParameterService(bool checkState)
    {
        _directlySetToRevit = checkState;
        _referenceCache = new ReferenceCache();
    }

    /// <summary>
    /// Instance-parameter entry point. Either the service-wide check mode or the expression's own
    /// IsCheckOnly flag is enough to make this a comparison instead of a write.
    /// </summary>
    public ProcessResultType Set(
        ParameterWrapper parameter,
        string valueToSet,
        Expression expression,
        ElementWrapperLight element)
    {
        return _directlySetToRevit || expression.IsCheckOnly
            ? Check(parameter, valueToSet, expression)
            : SetInternal(parameter, valueToSet, expression, element);
    }

    /// <summary>
    /// Subelement counterpart of the overload above, with the same routing rule. The subelement
    /// write path takes no element argument.
    /// </summary>
    public ProcessResultType Set(SubelementParameterWrapper parameter, string valueToSet, Expression expression)
    {
        return _directlySetToRevit || expression.IsCheckOnly
            ? Check(parameter, valueToSet, expression)
            : SetInternal(parameter, valueToSet, expression);
    }

    /// <summary>
    /// The checks run in a fixed order. Level references come first, then optional dissociation
    /// from a global parameter, then circuit naming. Only after those does the read-only guard
    /// apply, and after it the switch on storage type. The result is Set only when control falls
    /// out of the switch.
    /// </summary>
    private ProcessResultType SetInternal(
        ParameterWrapper parameter,
        string valueToSet,
        Expression expression,
        ElementWrapperLight element)
    {
        return InvokeInTransaction(() =>
        {
            // The reference level is written through SetReference before the read-only and
            // storage-type logic, so neither of those applies to it.
            if (parameter.BuiltInParameter == BuiltInParameter.RBS_ELEM_OBJECTS_LEVEL_PARAM)
            {
                var resultReference = parameter.SetReference(valueToSet, _referenceCache);
                // The cache is emptied only after a level was actually set; skipped or failed
                // outcomes leave it as it was.
                if (resultReference == ProcessResultType.Set)
                    _referenceCache.Clear();

                return resultReference;
            }

            // Dissociation happens before the value is written, and even if the write later turns
            // out to be skipped or refused.
            if (expression.Diassociate)
                parameter.DissociateFromGlobalParameter();

            // Circuit naming never writes an empty value, whatever WriteEmpty says.
            if (CircuitNamingService.IsCircuitNamingParameter(parameter))
                return string.IsNullOrEmpty(valueToSet)
                    ? ProcessResultType.SkipEmptyByFormulaOption
                    : parameter.SetCircuitNaming(valueToSet);

            // Insulation and lining parameters bypass the read-only guard because they are written
            // through InsulationService in the String branch.
            if (parameter.IsReadOnly && !InsulationService.IsInsulationOrLiningParameter(parameter))
                return ProcessResultType.ReadOnlyParameter;

            switch (parameter.StorageType)
            {
                case StorageType.Integer:
                    // The workset parameter has integer storage but receives a workset name, so it
                    // is handed to SetWorkset before any integer parsing.
                    if (parameter.BuiltInParameter == BuiltInParameter.ELEM_PARTITION_PARAM)
                    {
                        return SetWorkset(parameter, valueToSet);
                    }

                    // An empty value writes 0 only when the expression allows empty writes. Unlike
                    // the other cases, it does not first check whether the parameter already holds
                    // 0.
                    if (string.IsNullOrEmpty(valueToSet))
                    {
                        if (!expression.WriteEmpty)
                            return ProcessResultType.SkipEmptyByFormulaOption;

                        if (!parameter.Set(0))
                            return ProcessResultType.RevitNotSet;
                    }
                    else if (valueToSet.ToUpper().Equals(Utils.No.ToUpper())
                             || valueToSet.ToUpper().Equals("FALSE")
                             || valueToSet.Equals("FALSE_VALUE"))
                    {
                        if (parameter.GetIntegerValue() == 0)
                            return ProcessResultType.SkipSameValue;

                        if (!parameter.Set(0))
                            return ProcessResultType.RevitNotSet;
                    }
                    else if (valueToSet.ToUpper().Equals(Utils.Yes.ToUpper())
                             || valueToSet.ToUpper().Equals("TRUE")
                             || valueToSet.Equals("TRUE_VALUE"))
                    {
                        if (parameter.GetIntegerValue() == 1)
                            return ProcessResultType.SkipSameValue;

                        if (!parameter.Set(1))
                            return ProcessResultType.RevitNotSet;
                    }
                    else
                    {
                        // Any other text must parse as a whole integer: "5" writes 5, but "1.5" or
                        // "abc" returns ValueNotInteger without writing.
                        if (int.TryParse(valueToSet, out var intVal))
                        {
                            // For a parameter with no value, a 0 is written directly instead of
                            // going through the same-value comparison, so the unset parameter
                            // receives an explicit 0.
                            if (!parameter.HasValue && intVal == 0)
                                return parameter.Set(intVal) ? ProcessResultType.Set : ProcessResultType.RevitNotSet;

                            if (parameter.GetIntegerValue() == intVal)
                                return ProcessResultType.SkipSameValue;

                            if (!parameter.Set(intVal))
                                return ProcessResultType.RevitNotSet;
                        }
                        else
                        {
                            return ProcessResultType.ValueNotInteger;
                        }
                    }

                    break;
                case StorageType.Double:
                    // Same-value detection compares the parameter's Value text with the input
                    // exactly, so "12.5" against a stored "12,5" is not treated as the same.
                    if (parameter.HasValue && parameter.Value == valueToSet)
                        return ProcessResultType.SkipSameValue;

                    if (string.IsNullOrEmpty(valueToSet))
                    {
                        if (!expression.WriteEmpty)
                            return ProcessResultType.SkipEmptyByFormulaOption;

                        if (!parameter.Set(0d))
                            return ProcessResultType.RevitNotSet;
                    }
                    else if (!parameter.SetValueString(valueToSet) && !parameter.SetValueString(valueToSet.Replace(',', '.')))
                    {
                        return ProcessResultType.RevitNotSet;
                    }

                    break;
                case StorageType.String:
                    // For loss-method parameters the input is mapped to a server GUID, and that
                    // GUID is stored instead of the text. If the mapping yields null or an empty
                    // string, control falls through to the ordinary string handling.
                    if (LossMethodsService.IsLossMethodParameter(parameter)
                        && LossMethodsService.GetServerGuid(parameter, valueToSet) is { } serverGuid
                        && !string.IsNullOrEmpty(serverGuid))
                    {
                        if (parameter.Value == serverGuid)
                            return ProcessResultType.SkipSameValue;

                        if (!parameter.Set(serverGuid))
                            return ProcessResultType.RevitNotSet;
                    }
                    else
                    {
                        // Insulation and lining values are written by InsulationService, which
                        // also receives the element. Its result is returned directly, so the
                        // empty-value option below is not consulted for them.
                        if (InsulationService.IsInsulationOrLiningParameter(parameter))
                        {
                            if (parameter.Value == valueToSet)
                                return ProcessResultType.SkipSameValue;

                            return InsulationService.SetInsulation(parameter, valueToSet, element);
                        }

                        // The same-value skip comes before the empty check, so an empty input on
                        // an equally empty parameter reports SkipSameValue even when WriteEmpty is
                        // off.
                        if (parameter.Value == valueToSet)
                            return ProcessResultType.SkipSameValue;

                        if (string.IsNullOrEmpty(valueToSet) && !expression.WriteEmpty)
                            return ProcessResultType.SkipEmptyByFormulaOption;

                        if (!parameter.Set(valueToSet))
                            return ProcessResultType.RevitNotSet;
                    }

                    break;
                case StorageType.ElementId:
                    // An empty reference clears the parameter's reference only when empty writes
                    // are allowed; a non-empty one is resolved by SetReference through the shared
                    // cache.
                    if (string.IsNullOrEmpty(valueToSet))
                    {
                        return expression.WriteEmpty
                            ? parameter.ClearReference()
                            : ProcessResultType.SkipEmptyByFormulaOption;
                    }

                    return parameter.SetReference(valueToSet, _referenceCache);
                case StorageType.None:
                    return ProcessResultType.UndefinedParameterType;
                default:
                    // Any storage type not listed above ends here with an exception instead of a
                    // result code.
                    throw new ArgumentOutOfRangeException();
            }

            return ProcessResultType.Set;
        });
    }

    /// <summary>Проверка для параметров экземпляров элементов</summary>
    /// <param name="parameter">Параметр</param>
    /// <param name="valueToSet">Значение для присвоения</param>
    /// <param name="expression">Формула/алгоритм</param>
    /// <returns>Результат работы по проверке</returns>
    [SuppressMessage("ReSharper", "CognitiveComplexity")]
    [SuppressMessage("ReSharper", "ConvertIfStatementToReturnStatement")]
    private ProcessResultType Check(ParameterWrapper parameter, string valueToSet, Expression expression)
    {
        // In check mode with an assign operator, CheckSuccess means the current value already is
        // the formula's value. CheckFailed means it differs.
        var conditionOperator = expression.ConditionOperator;

        // The level is compared both by its display string and by its raw value, and a match on
        // either counts as success.
        if (parameter.BuiltInParameter == BuiltInParameter.RBS_ELEM_OBJECTS_LEVEL_PARAM)
        {
            if (IsAssignOperator(conditionOperator))
            {
                return parameter.AsValueString == valueToSet || parameter.Value == valueToSet
                    ? ProcessResultType.CheckSuccess
                    : ProcessResultType.CheckFailed;
            }

            return GetConditionResult(
                new[] { parameter.AsValueString, parameter.Value },
                valueToSet,
                conditionOperator,
                expression);
        }

        // The workset parameter is compared by its Value text, mirroring SetWorkset, which
        // compares and writes by workset name.
        if (parameter.StorageType == StorageType.Integer
            && parameter.BuiltInParameter == BuiltInParameter.ELEM_PARTITION_PARAM)
        {
            var currentValue = parameter.Value;
            if (IsAssignOperator(conditionOperator))
            {
                return currentValue == valueToSet
                    ? ProcessResultType.CheckSuccess
                    : ProcessResultType.CheckFailed;
            }

            return GetConditionResult(
                new[] { currentValue },
                valueToSet,
                conditionOperator,
                expression);
        }

        // Circuit naming is compared only through its display string.
        if (CircuitNamingService.IsCircuitNamingParameter(parameter))
        {
            var currentValue = parameter.AsValueString;
            if (IsAssignOperator(conditionOperator))
            {
                return currentValue == valueToSet
                    ? ProcessResultType.CheckSuccess
                    : ProcessResultType.CheckFailed;
            }

            return GetConditionResult(
                new[] { currentValue },
                valueToSet,
                conditionOperator,
                expression);
        }

        // получим имя типоразмера
        if (parameter.GetFamilyTypeName() is { } typeName)
        {
            // When a family type name is available, the formula value may equal either the
            // parameter's display string or that type name.
            var currentValue = parameter.AsValueString;

            if (IsAssignOperator(conditionOperator))
            {
                return currentValue == valueToSet || typeName == valueToSet
                    ? ProcessResultType.CheckSuccess
                    : ProcessResultType.CheckFailed;
            }

            return GetConditionResult(
                new[] { currentValue, typeName },
                valueToSet,
                conditionOperator,
                expression);
        }

        // Every other instance parameter is handled by the comparison shared with subelements,
        // with its empty-reference flag.
        return CheckInternal(parameter, valueToSet, expression, parameter.IsEmptyReference);
    }

    /// <summary>
    /// This follows the same rules as the instance-parameter write, without the level, workset,
    /// circuit-naming, loss-method, insulation and read-only handling. It also differs in two ways:
    /// an integer 0 on an unset parameter gets no special case, and doubles are parsed to a number
    /// instead of being passed to SetValueString.
    /// </summary>
    private ProcessResultType SetInternal(
        SubelementParameterWrapper parameter,
        string valueToSet,
        Expression expression)
    {
        return InvokeInTransaction(() =>
        {
            switch (parameter.StorageType)
            {
                case StorageType.Integer:
                    if (string.IsNullOrEmpty(valueToSet))
                    {
                        if (!expression.WriteEmpty)
                            return ProcessResultType.SkipEmptyByFormulaOption;

                        if (!parameter.Set(0))
                            return ProcessResultType.RevitNotSet;
                    }
                    else if (valueToSet.ToUpper().Equals(Utils.No.ToUpper())
                             || valueToSet.ToUpper().Equals("FALSE")
                             || valueToSet.Equals("FALSE_VALUE"))
                    {
                        if (parameter.GetIntegerValue() == 0)
                            return ProcessResultType.SkipSameValue;

                        if (!parameter.Set(0))
                            return ProcessResultType.RevitNotSet;
                    }
                    else if (valueToSet.ToUpper().Equals(Utils.Yes.ToUpper())
                             || valueToSet.ToUpper().Equals("TRUE")
                             || valueToSet.Equals("TRUE_VALUE"))
                    {
                        if (parameter.GetIntegerValue() == 1)
                            return ProcessResultType.SkipSameValue;

                        if (!parameter.Set(1))
                            return ProcessResultType.RevitNotSet;
                    }
                    else
                    {
                        if (int.TryParse(valueToSet, out var intVal))
                        {
                            if (parameter.GetIntegerValue() == intVal)
                                return ProcessResultType.SkipSameValue;

                            if (!parameter.Set(intVal))
                                return ProcessResultType.RevitNotSet;
                        }
                        else
                        {
                            return ProcessResultType.ValueNotInteger;
                        }
                    }

                    break;
                case StorageType.Double:
                    if (parameter.Value == valueToSet)
                        return ProcessResultType.SkipSameValue;

                    if (string.IsNullOrEmpty(valueToSet))
                    {
                        if (!expression.WriteEmpty)
                            return ProcessResultType.SkipEmptyByFormulaOption;

                        if (!parameter.Set(0d))
                            return ProcessResultType.RevitNotSet;
                    }
                    else if (!global::Expression.Core.Expression.Utils.TryToDouble(valueToSet, out var dbl)
                             || !parameter.Set(dbl))
                    {
                        return ProcessResultType.RevitNotSet;
                    }

                    break;
                case StorageType.String:
                    // The same-value skip precedes the empty-value option, as in the
                    // instance-parameter write.
                    if (parameter.Value == valueToSet)
                        return ProcessResultType.SkipSameValue;

                    if (string.IsNullOrEmpty(valueToSet) && !expression.WriteEmpty)
                        return ProcessResultType.SkipEmptyByFormulaOption;

                    if (!parameter.Set(valueToSet))
                        return ProcessResultType.RevitNotSet;

                    break;
                case StorageType.ElementId:
                    if (string.IsNullOrEmpty(valueToSet))
                    {
                        return expression.WriteEmpty
                            ? parameter.ClearReference()
                            : ProcessResultType.SkipEmptyByFormulaOption;
                    }

                    return parameter.SetReference(valueToSet, _referenceCache);
                case StorageType.None:
                    return ProcessResultType.UndefinedParameterType;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return ProcessResultType.Set;
        });
    }

    /// <summary>Проверка для параметров экземпляров подэлементов</summary>
    /// <param name="parameter">Параметр</param>
    /// <param name="valueToSet">Значение для присвоения</param>
    /// <param name="expression">Формула/алгоритм</param>
    /// <returns>Результат работы по проверке</returns>
    private ProcessResultType Check(SubelementParameterWrapper parameter, string valueToSet, Expression expression) =>
        CheckInternal(parameter, valueToSet, expression, parameter.IsEmptyReference);

    /// <summary>
    /// Comparison shared by both parameter kinds. Operators other than assignment go to
    /// GetConditionResult with every textual form of the current value. Assignment is decided per
    /// storage type.
    /// </summary>
    private ProcessResultType CheckInternal(
        IParameter parameter,
        string valueToSet,
        Expression expression,
        bool isEmptyReference)
    {
        var conditionOperator = expression.ConditionOperator;

        // A parameter without storage type cannot be compared, so the check returns
        // UndefinedParameterType instead of success or failure.
        if (parameter.StorageType == StorageType.None)
        {
            return ProcessResultType.UndefinedParameterType;
        }

        // An empty reference paired with an empty formula value counts as a match for assignment.
        // Any other operator is evaluated on two empty strings.
        if (isEmptyReference && string.IsNullOrEmpty(valueToSet))
        {
            return IsAssignOperator(conditionOperator)
                ? ProcessResultType.CheckSuccess
                : GetConditionResult(new[] { string.Empty }, string.Empty, conditionOperator, expression);
        }

        if (!IsAssignOperator(conditionOperator))
            return GetConditionResult(GetValuesToCompare(parameter), valueToSet, conditionOperator, expression);

        switch (parameter.StorageType)
        {
            case StorageType.Integer:
                // The valueToSet null guard keeps ToUpper from being called on null. The
                // letter-case rules match the write path: "no" or "False" passes when the stored
                // integer is 0.
                if (valueToSet != null && (valueToSet.ToUpper().Equals(Utils.No.ToUpper()) || valueToSet.ToUpper().Equals("FALSE")
                                                                    || valueToSet.Equals("FALSE_VALUE")))
                {
                    return parameter.GetIntegerValue() == 0
                        ? ProcessResultType.CheckSuccess
                        : ProcessResultType.CheckFailed;
                }

                if (valueToSet != null && (valueToSet.ToUpper().Equals(Utils.Yes.ToUpper()) || valueToSet.ToUpper().Equals("TRUE")
                                                                     || valueToSet.Equals("TRUE_VALUE")))
                {
                    return parameter.GetIntegerValue() == 1
                        ? ProcessResultType.CheckSuccess
                        : ProcessResultType.CheckFailed;
                }

                // Falls back to an exact text comparison of the integer, so "5" matches a stored 5
                // but "05" or "5.0" does not.
                return parameter.GetIntegerValue().ToString() == valueToSet
                    ? ProcessResultType.CheckSuccess
                    : ProcessResultType.CheckFailed;
            case StorageType.Double:
                // Doubles match on either the display string or the raw value, with comma and dot
                // treated alike. For example, "12,5" matches "12.5".
                return SameAsString(parameter.AsValueString, valueToSet, true)
                       || SameAsString(parameter.Value, valueToSet, true)
                    ? ProcessResultType.CheckSuccess
                    : ProcessResultType.CheckFailed;
            case StorageType.String:
                // Strings match on the display string or the raw value, with no separator
                // normalization.
                return SameAsString(parameter.AsValueString, valueToSet, false)
                       || SameAsString(parameter.Value, valueToSet, false)
                    ? ProcessResultType.CheckSuccess
                    : ProcessResultType.CheckFailed;
            case StorageType.ElementId:
                // References match only on their display string.
                return SameAsString(parameter.AsValueString, valueToSet, false)
                    ? ProcessResultType.CheckSuccess
                    : ProcessResultType.CheckFailed;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// A missing or empty operator counts as assignment, the same as "=".
    /// </summary>
    private static bool IsAssignOperator([CanBeNull] string conditionOperator) =>
        string.IsNullOrEmpty(conditionOperator) || conditionOperator == "=";

    /// <summary>
    /// Two nulls are equal, and null never equals a non-null value. With normalization on, every
    /// comma on both sides becomes a dot before the exact comparison.
    /// </summary>
    private static bool SameAsString(string currentValue, string valueToSet, bool normalizeSeparator)
    {
        if (currentValue == null)
            return valueToSet == null;
        if (valueToSet == null)
            return false;
        return normalizeSeparator
            ? currentValue.Replace(',', '.') == valueToSet.Replace(',', '.')
            : currentValue == valueToSet;
    }

    /// <summary>
    /// The list holds up to three forms of the current value: the integer text for integer storage,
    /// the display string and the raw value, with nulls and duplicates removed. For example, a
    /// parameter holding 1 whose display string is "Yes" and whose Value is "1" yields ["1",
    /// "Yes"].
    /// </summary>
    private static List<string> GetValuesToCompare(IParameter parameter)
    {
        var values = new List<string>();
        if (parameter.StorageType == StorageType.Integer)
        {
            if (parameter.GetIntegerValue() is { } intValue)
                values.Add(intValue.ToString());
        }

        values.Add(parameter.AsValueString);
        values.Add(parameter.Value);

        return values.Where(v => v != null).Distinct().ToList();
    }

    private static ProcessResultType GetConditionResult(
        IEnumerable<string> valuesToCompare,
        string valueToSet,
        string conditionOperator,
        Expression expression)
    {
        // Nulls and duplicates are removed again because callers also pass arrays built directly.
        // If nothing remains, one empty string is compared, so the operator is still evaluated
        // instead of ending on an empty set.
        var distinctList = valuesToCompare.Where(v => v != null).Distinct().ToList();
        if (distinctList.Count == 0)
            distinctList.Add(string.Empty);

        // For operators the library marks as negative, every form of the current value must
        // satisfy the condition. For all others, one form is enough. With candidates ["1", "Yes"],
        // a positive condition that holds for "Yes" alone succeeds.
        return (global::Expression.Core.Expression.Utils.IsNegativeConditionOperator(conditionOperator)
                ? distinctList.All(v => ConditionIsMet(v, conditionOperator, valueToSet, expression))
                : distinctList.Any(v => ConditionIsMet(v, conditionOperator, valueToSet, expression)))
            ? ProcessResultType.CheckSuccess
            : ProcessResultType.CheckFailed;
    }

    /// <summary>
    /// Delegates to the expression library's evaluator with the expression's Options.
    /// </summary>
    private static bool ConditionIsMet(
        string currentValue,
        string conditionOperator,
        string valueToSet,
        Expression expression) =>
        global::Expression.Core.Expression.Utils.ConditionIsMet(
            currentValue,
            conditionOperator,
            valueToSet,
            expression.Options,
            false);

    /// <summary>Присвоение рабочего набора</summary>
    /// <param name="parameter">Параметр</param>
    /// <param name="valueToSet">Значение для присвоения</param>
    /// <returns>Результат работы присвоения</returns>
    private ProcessResultType SetWorkset(ParameterWrapper parameter, string valueToSet)
    {
        // Compares the parameter's Value text with the requested workset name before any lookup in
        // the document.
        if (parameter.Value == valueToSet)
            return ProcessResultType.SkipSameValue;

        // Searches only user worksets of the active document, by exact name, and takes the first
        // match.
        if (new FilteredWorksetCollector(RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Document)
                .OfKind(WorksetKind.UserWorkset)
                .FirstOrDefault(w => w.Name == valueToSet) is not { } workset)
        {
            return ProcessResultType.WorksetNotFound;
        }

        // The parameter stores the workset's integer id, not its name.
        if (!parameter.Set(workset.Id.IntegerValue))
            return ProcessResultType.RevitNotSet;

        return ProcessResultType.Set;
    }

    /// <summary>Выполнение действия внутри транзакции</summary>
    /// <param name="action">Действие</param>
    /// <returns>Результат выполнения действия</returns>
    private ProcessResultType InvokeInTransaction(Func<ProcessResultType> action)
    {
        // A dedicated transaction is opened only outside check mode and when the configuration
        // asks to commit after each parameter. In every other case the action runs without a
        // transaction being opened here.
        if (!_directlySetToRevit &&
            Interop.CurrentConfiguration.CommitAfter == CommitAfter.SetToParameter)
        {
            ProcessResultType result;
            using (var tr = new Transaction(RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Document, "Set parameter"))
            {
                tr.Start();
                // If the action throws, Commit is skipped and the transaction is disposed
                // uncommitted by the using block.
                result = action.Invoke();
                tr.Commit();
            }

            return result;
        }

        return action.Invoke();
    }
}

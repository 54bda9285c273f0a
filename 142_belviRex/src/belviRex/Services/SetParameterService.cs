/*
 * Writes a text value into a Revit parameter or, in check mode, compares the parameter's current
 * value with it, and reports the outcome as a ProcessResultType. The two public Set overloads send
 * the call to Check when the service was built in check state or the expression is check-only.
 * Otherwise they send it to SetInternal, which runs inside InvokeInTransaction. Writing branches
 * on storage type, after the type, workset, circuit naming, loss method and insulation special
 * cases are handled. Checking uses plain equality for the assign operator and otherwise evaluates
 * the expression's condition operator against each available text form of the current value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using belviRex.Enums;
using belviRex.Models.Wrappers;
using RenbeRia;

namespace belviRex.Services
{
    using ExpressionUtils = global::Expression.Core.Expression.Utils;
    using Formula;

    internal class SetParameterService
    {
        /// <summary>
        /// Set once in the constructor. When true, every Set call only compares, and
        /// InvokeInTransaction never opens its own transaction.
        /// </summary>
        private bool isCheckState;

        public SetParameterService(bool checkState)
        {
            isCheckState = checkState;
        }

        /// <summary>
        /// Entry point for element parameters. The element argument is used only by the insulation
        /// branch of SetInternal and is not passed when checking.
        /// </summary>
        public ProcessResultType Set(ParameterWrapper parameter, string valueToSet, Expression expression, ElementWrapperLight element)
        {
            return isCheckState || expression.IsCheckOnly
                ? Check(parameter, valueToSet, expression)
                : SetInternal(parameter, valueToSet, expression, element);
        }

        /// <summary>
        /// Entry point for subelement parameters. Their SetInternal has no type, workset, circuit,
        /// loss method or insulation handling, so no element is needed.
        /// </summary>
        public ProcessResultType Set(SubelementParameterWrapper parameter, string valueToSet, Expression expression)
        {
            return isCheckState || expression.IsCheckOnly
                ? Check(parameter, valueToSet, expression)
                : SetInternal(parameter, valueToSet, expression);
        }

        private ProcessResultType SetInternal(ParameterWrapper parameter, string valueToSet, Expression expression, ElementWrapperLight element) => InvokeInTransaction(() =>
        {
            // The type parameter is handled before dissociation and the read-only test, so the raw
            // text goes straight to SetReference.
            if (parameter.BuiltInParameter == BuiltInParameter.ELEM_TYPE_PARAM)
                return parameter.SetReference(valueToSet);

            // This runs before the read-only test and every same-value comparison, so the
            // dissociation is kept even when a later branch skips or fails.
            if (expression.Diassociate)
                parameter.DissociateFromGlobalParameter();

            // An empty value is skipped here whatever WriteEmpty says. Any other value is handed
            // to SetCircuitNaming and its result is returned as is.
            if (CircuitNamingService.IsCircuitNamingParameter(parameter))
            {
                return string.IsNullOrEmpty(valueToSet)
                    ? ProcessResultType.SkipEmptyByFormulaOption
                    : parameter.SetCircuitNaming(valueToSet);
            }

            // Read-only parameters are refused unless they are insulation or lining parameters,
            // which are written later through InsulationService.SetInsulation.
            if (parameter.IsReadOnly && !InsulationService.IsInsulationOrLiningParameter(parameter))
                return ProcessResultType.ReadOnlyParameter;

            switch (parameter.StorageType)
            {
                case StorageType.Integer:
                    // The workset parameter is stored as an integer but is matched by workset name
                    // in SetWorkset.
                    if (parameter.BuiltInParameter == BuiltInParameter.ELEM_PARTITION_PARAM)
                    {
                        return SetWorkset(parameter, valueToSet);
                    }

                    // An empty value writes 0 only when WriteEmpty is set, with no same-value
                    // test, so a parameter that already holds 0 is still written and reported as
                    // Set.
                    if (string.IsNullOrEmpty(valueToSet))
                    {
                        if (!expression.WriteEmpty)
                            return ProcessResultType.SkipEmptyByFormulaOption;
                        if (!parameter.Set(0))
                            return ProcessResultType.RevitNotSet;
                    }
                    else if (valueToSet.ToUpper().Equals(Utils.No.ToUpper()) || valueToSet.ToUpper().Equals("FALSE") ||
                             valueToSet.Equals("FALSE_VALUE"))
                    {
                        // Reached for Utils.No or FALSE in any letter case, or exactly
                        // FALSE_VALUE. For example, "false" writes 0 unless the current integer is
                        // already 0.
                        if (parameter.GetIntegerValue() == 0)
                            return ProcessResultType.SkipSameValue;
                        if (!parameter.Set(0))
                            return ProcessResultType.RevitNotSet;
                    }
                    else if (valueToSet.ToUpper().Equals(Utils.Yes.ToUpper()) || valueToSet.ToUpper().Equals("TRUE") ||
                             valueToSet.Equals("TRUE_VALUE"))
                    {
                        // The mirror case for Utils.Yes, TRUE or TRUE_VALUE, which writes 1.
                        if (parameter.GetIntegerValue() == 1)
                            return ProcessResultType.SkipSameValue;
                        if (!parameter.Set(1))
                            return ProcessResultType.RevitNotSet;
                    }
                    else if (int.TryParse(valueToSet, out var i))
                    {
                        // An unset parameter that receives 0 is written directly, bypassing the
                        // same-value comparison below.
                        if (!parameter.HasValue && i == 0)
                            return parameter.Set(i) ? ProcessResultType.Set : ProcessResultType.RevitNotSet;

                        if (parameter.GetIntegerValue() == i)
                            return ProcessResultType.SkipSameValue;
                        if (!parameter.Set(i))
                            return ProcessResultType.RevitNotSet;
                    }
                    else
                    {
                        // Text that is neither a yes/no word nor a whole number, such as "abc" or
                        // "1.5", is reported without writing.
                        return ProcessResultType.ValueNotInteger;
                    }

                    break;
                case StorageType.Double:
                    // This comparison is textual, so "2,5" against a stored "2.5" is not seen as
                    // the same and goes on to be written.
                    if (parameter.HasValue && parameter.Value == valueToSet)
                        return ProcessResultType.SkipSameValue;

                    if (string.IsNullOrEmpty(valueToSet))
                    {
                        if (!expression.WriteEmpty)
                            return ProcessResultType.SkipEmptyByFormulaOption;
                        if (!parameter.Set(0d))
                            return ProcessResultType.RevitNotSet;
                    }
                    else
                    {
                        // The text is tried first as given and then with commas turned into dots,
                        // so "2,5" is retried as "2.5". RevitNotSet is returned only when both
                        // attempts fail.
                        if (!parameter.SetValueString(valueToSet) && !parameter.SetValueString(valueToSet.Replace(',', '.')))
                            return ProcessResultType.RevitNotSet;
                    }

                    break;
                case StorageType.String:
                    // Loss-method parameters store the GUID that GetServerGuid resolves from the
                    // given text. When it yields null or empty, the value falls through to plain
                    // string handling.
                    if (LossMethodsService.IsLossMethodParameter(parameter)
                        && LossMethodsService.GetServerGuid(parameter, valueToSet) is string serverGuid
                        && !string.IsNullOrEmpty(serverGuid))
                    {
                        if (parameter.Value == serverGuid)
                            return ProcessResultType.SkipSameValue;
                        if (!parameter.Set(serverGuid))
                            return ProcessResultType.RevitNotSet;
                    }
                    else
                    {
                        // Insulation and lining values are compared with Value first. The write
                        // itself, and its result, come from SetInsulation with the element.
                        if (InsulationService.IsInsulationOrLiningParameter(parameter))
                        {
                            if (parameter.Value == valueToSet)
                                return ProcessResultType.SkipSameValue;

                            return InsulationService.SetInsulation(parameter, valueToSet, element);
                        }

                        // Here the same-value test comes before the empty test, so an empty input
                        // on a parameter whose Value is already empty gives SkipSameValue even
                        // when WriteEmpty is false.
                        if (parameter.Value == valueToSet)
                            return ProcessResultType.SkipSameValue;
                        if (string.IsNullOrEmpty(valueToSet) && !expression.WriteEmpty)
                            return ProcessResultType.SkipEmptyByFormulaOption;
                        if (!parameter.Set(valueToSet))
                            return ProcessResultType.RevitNotSet;
                    }

                    break;
                case StorageType.ElementId:
                    // Element id parameters are resolved from the text by SetReference, and its
                    // result is returned unchanged.
                    return parameter.SetReference(valueToSet);
                case StorageType.None:
                    return ProcessResultType.UndefinedParameterType;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Only the integer, double and string branches that break out of the switch reach this
            // line.
            return ProcessResultType.Set;
        });

        /// <summary>
        /// Mirrors the special cases of the element SetInternal for the type, workset and circuit
        /// naming parameters. All other parameters go to CheckInternal.
        /// </summary>
        private ProcessResultType Check(ParameterWrapper parameter, string valueToSet, Expression expression)
        {
            var conditionOperator = expression.ConditionOperator;

            if (parameter.BuiltInParameter == BuiltInParameter.ELEM_TYPE_PARAM)
            {
                if (IsAssignOperator(conditionOperator))
                {
                    // With the assign operator, the type counts as the same when either its
                    // display string or its Value equals the input.
                    return parameter.AsValueString == valueToSet || parameter.Value == valueToSet
                        ? ProcessResultType.SkipSameValue
                        : ProcessResultType.SkipDifferentValue;
                }

                return GetConditionResult(new[] { parameter.AsValueString, parameter.Value }, valueToSet, conditionOperator, expression);
            }

            if (parameter.StorageType == StorageType.Integer && parameter.BuiltInParameter == BuiltInParameter.ELEM_PARTITION_PARAM)
            {
                // The workset is compared through Value, not by looking up a workset by name as
                // SetWorkset does.
                var current = parameter.Value;
                if (IsAssignOperator(conditionOperator))
                {
                    return current == valueToSet ? ProcessResultType.SkipSameValue : ProcessResultType.SkipDifferentValue;
                }

                return GetConditionResult(new[] { current }, valueToSet, conditionOperator, expression);
            }

            if (CircuitNamingService.IsCircuitNamingParameter(parameter))
            {
                // Circuit naming is compared through the display string only.
                var circuitNaming = parameter.AsValueString;
                if (IsAssignOperator(conditionOperator))
                {
                    return circuitNaming == valueToSet ? ProcessResultType.SkipSameValue : ProcessResultType.SkipDifferentValue;
                }

                return GetConditionResult(new[] { circuitNaming }, valueToSet, conditionOperator, expression);
            }

            return CheckInternal(parameter, valueToSet, expression);
        }

        /// <summary>
        /// Same flow as the element version without its special cases. Integers have no
        /// unset-parameter shortcut, and doubles are parsed with ExpressionUtils.TryToDouble
        /// instead of set as a value string.
        /// </summary>
        private ProcessResultType SetInternal(SubelementParameterWrapper parameter, string valueToSet, Expression expression) => InvokeInTransaction(() =>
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
                    else if (valueToSet.ToUpper().Equals(Utils.No.ToUpper()) || valueToSet.ToUpper().Equals("FALSE") ||
                             valueToSet.Equals("FALSE_VALUE"))
                    {
                        if (parameter.GetIntegerValue() == 0)
                            return ProcessResultType.SkipSameValue;
                        if (!parameter.Set(0))
                            return ProcessResultType.RevitNotSet;
                    }
                    else if (valueToSet.ToUpper().Equals(Utils.Yes.ToUpper()) || valueToSet.ToUpper().Equals("TRUE") ||
                             valueToSet.Equals("TRUE_VALUE"))
                    {
                        if (parameter.GetIntegerValue() == 1)
                            return ProcessResultType.SkipSameValue;
                        if (!parameter.Set(1))
                            return ProcessResultType.RevitNotSet;
                    }
                    else if (int.TryParse(valueToSet, out var i))
                    {
                        if (parameter.GetIntegerValue() == i)
                            return ProcessResultType.SkipSameValue;
                        if (!parameter.Set(i))
                            return ProcessResultType.RevitNotSet;
                    }
                    else
                    {
                        return ProcessResultType.ValueNotInteger;
                    }

                    break;
                case StorageType.Double:
                    // Unlike the element version, this compares Value even when the parameter has
                    // no value.
                    if (parameter.Value == valueToSet)
                        return ProcessResultType.SkipSameValue;

                    if (string.IsNullOrEmpty(valueToSet))
                    {
                        if (!expression.WriteEmpty)
                            return ProcessResultType.SkipEmptyByFormulaOption;
                        if (!parameter.Set(0d))
                            return ProcessResultType.RevitNotSet;
                    }
                    else
                    {
                        // A parse failure and a refused write both give RevitNotSet, so the caller
                        // cannot tell them apart.
                        if (!ExpressionUtils.TryToDouble(valueToSet, out var d) || !parameter.Set(d))
                        {
                            return ProcessResultType.RevitNotSet;
                        }
                    }

                    break;
                case StorageType.String:
                    if (parameter.Value == valueToSet)
                        return ProcessResultType.SkipSameValue;
                    if (string.IsNullOrEmpty(valueToSet) && !expression.WriteEmpty)
                        return ProcessResultType.SkipEmptyByFormulaOption;
                    if (!parameter.Set(valueToSet))
                        return ProcessResultType.RevitNotSet;
                    break;
                case StorageType.ElementId:
                    return parameter.SetReference(valueToSet);
                case StorageType.None:
                    return ProcessResultType.UndefinedParameterType;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return ProcessResultType.Set;
        });

        private ProcessResultType Check(SubelementParameterWrapper parameter, string valueToSet, Expression expression)
        {
            return CheckInternal(parameter, valueToSet, expression);
        }

        /// <summary>
        /// Undefined storage is reported before the operator is looked at. Any operator other than
        /// assign is evaluated against every text form of the current value, and assign compares
        /// per storage type.
        /// </summary>
        private ProcessResultType CheckInternal(IParameter parameter, string valueToSet, Expression expression)
        {
            var conditionOperator = expression.ConditionOperator;

            if (parameter.StorageType == StorageType.None)
                return ProcessResultType.UndefinedParameterType;

            if (!IsAssignOperator(conditionOperator))
                return GetConditionResult(GetValuesToCompare(parameter), valueToSet, conditionOperator, expression);

            ProcessResultType result;
            switch (parameter.StorageType)
            {
                case StorageType.Integer:
                    // Null input is guarded before ToUpper and reaches the last branch. There, a
                    // null value never equals the integer's text, so it gives SkipDifferentValue.
                    if (valueToSet != null &&
                        (valueToSet.ToUpper().Equals(Utils.No.ToUpper()) ||
                         valueToSet.ToUpper().Equals("FALSE") ||
                         valueToSet.Equals("FALSE_VALUE")))
                    {
                        result = parameter.GetIntegerValue() == 0
                            ? ProcessResultType.SkipSameValue
                            : ProcessResultType.SkipDifferentValue;
                    }
                    else if (valueToSet != null &&
                             (valueToSet.ToUpper().Equals(Utils.Yes.ToUpper()) ||
                              valueToSet.ToUpper().Equals("TRUE") ||
                              valueToSet.Equals("TRUE_VALUE")))
                    {
                        result = parameter.GetIntegerValue() == 1
                            ? ProcessResultType.SkipSameValue
                            : ProcessResultType.SkipDifferentValue;
                    }
                    else
                    {
                        // This is a text comparison, so a stored 5 matches "5" but not "05". An
                        // integer with no value turns into "", which matches an empty input.
                        result = parameter.GetIntegerValue().ToString() == valueToSet
                            ? ProcessResultType.SkipSameValue
                            : ProcessResultType.SkipDifferentValue;
                    }

                    break;
                case StorageType.Double:
                    // Both the display string and Value are compared after commas become dots, so
                    // "2,5" matches a stored "2.5".
                    result = SameAsString(parameter.AsValueString, valueToSet, true) || SameAsString(parameter.Value, valueToSet, true)
                        ? ProcessResultType.SkipSameValue
                        : ProcessResultType.SkipDifferentValue;
                    break;
                case StorageType.String:
                    result = SameAsString(parameter.AsValueString, valueToSet, false) || SameAsString(parameter.Value, valueToSet, false)
                        ? ProcessResultType.SkipSameValue
                        : ProcessResultType.SkipDifferentValue;
                    break;
                case StorageType.ElementId:
                    // Element ids are compared only with their display string.
                    result = SameAsString(parameter.AsValueString, valueToSet, false)
                        ? ProcessResultType.SkipSameValue
                        : ProcessResultType.SkipDifferentValue;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return result;
        }

        /// <summary>
        /// Null, empty or "=" count as a plain assignment. Any other text is treated as a condition
        /// operator.
        /// </summary>
        private static bool IsAssignOperator(string conditionOperator) =>
            string.IsNullOrEmpty(conditionOperator) || conditionOperator == "=";

        /// <summary>
        /// Two nulls are equal, and null against any text is unequal. With normalizeSeparator,
        /// commas become dots on both sides before the ordinal comparison.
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
        /// Collects the integer's text (only when it has a value), the display string and the raw
        /// Value, drops nulls and collapses duplicates. For example, integer 3 shown as "3" with
        /// Value "3" becomes just ["3"].
        /// </summary>
        private static List<string> GetValuesToCompare(IParameter parameter)
        {
            var result = new List<string>();

            if (parameter.StorageType == StorageType.Integer)
            {
                var integer = parameter.GetIntegerValue();
                if (integer.HasValue)
                    result.Add(integer.Value.ToString());
            }

            result.Add(parameter.AsValueString);
            result.Add(parameter.Value);

            return result.Where(v => v != null).Distinct().ToList();
        }

        private static ProcessResultType GetConditionResult(
            IEnumerable<string> valuesToCompare,
            string valueToSet,
            string conditionOperator,
            Expression expression)
        {
            // An empty list is replaced by a single empty string, so the condition is still
            // evaluated against empty text instead of nothing.
            var values = valuesToCompare.Where(v => v != null).Distinct().ToList();
            if (values.Count == 0)
                values.Add(string.Empty);

            // A negative operator must hold for every form, while any other operator needs only
            // one. For instance, with forms ["1", "Yes"], a negative operator has to pass for
            // both.
            var isMet = ExpressionUtils.IsNegativeConditionOperator(conditionOperator)
                ? values.All(v => ConditionIsMet(v, conditionOperator, valueToSet, expression))
                : values.Any(v => ConditionIsMet(v, conditionOperator, valueToSet, expression));

            return isMet ? ProcessResultType.SkipSameValue : ProcessResultType.SkipDifferentValue;
        }

        private static bool ConditionIsMet(string currentValue, string conditionOperator, string valueToSet, Expression expression) =>
            ExpressionUtils.ConditionIsMet(
                currentValue,
                conditionOperator,
                valueToSet,
                expression.Options,
                false);

        /// <summary>
        /// The current Value is compared with the requested name first. Otherwise the first user
        /// workset in the active document whose name matches exactly supplies the integer id that
        /// is written.
        /// </summary>
        private ProcessResultType SetWorkset(ParameterWrapper parameter, string valueToSet)
        {
            if (parameter.Value == valueToSet)
                return ProcessResultType.SkipSameValue;

            var ws = new FilteredWorksetCollector(ModPlus.UiApplication.ActiveUIDocument.Document)
                .OfKind(WorksetKind.UserWorkset)
                .FirstOrDefault(w => w.Name == valueToSet);
            if (ws is null)
                return ProcessResultType.WorksetNotFound;

            if (!parameter.Set(ws.Id.IntegerValue))
                return ProcessResultType.RevitNotSet;

            return ProcessResultType.Set;
        }

        /// <summary>
        /// A transaction named "Set parameter" is opened and committed around each write only
        /// outside check state and when the configuration commits after every parameter. Otherwise
        /// the action runs in whatever context the caller provides. The commit happens whatever
        /// result the action returns, skip results included. An exception thrown by the action
        /// never reaches Commit.
        /// </summary>
        private ProcessResultType InvokeInTransaction(Func<ProcessResultType> action)
        {
            if (!isCheckState && Interop.CurrentConfiguration.CommitAfter == CommitAfter.SetToParameter)
            {
                ProcessResultType result;
                using (var transaction = new Transaction(ModPlus.UiApplication.ActiveUIDocument.Document, "Set parameter"))
                {
                    transaction.Start();
                    result = action.Invoke();
                    transaction.Commit();
                }

                return result;
            }

            return action.Invoke();
        }
    }
}

// Stand-in of the Revit API for running the add-ins here: rules on parameter values, used by parameter filters
// and by view filters.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class ParameterValueProvider
    {
        public ParameterValueProvider(ElementId parameter) => Parameter = parameter;

        public ElementId Parameter { get; set; }

        internal Parameter Of(Element element) => element.ParameterById(Parameter);
    }

    public abstract class FilterRule : IDisposable
    {
        /// <summary>Whether the element's parameter value meets the rule.</summary>
        internal abstract bool ElementPasses(Element element);

        public virtual ElementId GetRuleParameter() => ElementId.InvalidElementId;

        /// <summary>
        /// Dispose does nothing in this stub, whereas in Revit it releases the rule's native
        /// object.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public abstract class FilterValueRule : FilterRule
    {
        private protected FilterValueRule(ParameterValueProvider provider) => Provider = provider;

        private protected ParameterValueProvider Provider { get; }

        public override ElementId GetRuleParameter() => Provider.Parameter;
    }

    public abstract class FilterStringRuleEvaluator
    {
        internal abstract bool Evaluate(string value, string ruleValue, bool caseSensitive);
    }

    public class FilterStringEquals : FilterStringRuleEvaluator
    {
        internal override bool Evaluate(string value, string ruleValue, bool caseSensitive) =>
            string.Equals(value, ruleValue, caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
    }

    public class FilterStringContains : FilterStringRuleEvaluator
    {
        internal override bool Evaluate(string value, string ruleValue, bool caseSensitive) =>
            value.IndexOf(ruleValue, caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase) >= 0;
    }

    public class FilterStringBeginsWith : FilterStringRuleEvaluator
    {
        internal override bool Evaluate(string value, string ruleValue, bool caseSensitive) =>
            value.StartsWith(ruleValue, caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
    }

    public class FilterStringEndsWith : FilterStringRuleEvaluator
    {
        internal override bool Evaluate(string value, string ruleValue, bool caseSensitive) =>
            value.EndsWith(ruleValue, caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
    }

    public class FilterStringGreater : FilterStringRuleEvaluator
    {
        internal override bool Evaluate(string value, string ruleValue, bool caseSensitive) =>
            string.Compare(value, ruleValue, caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase) > 0;
    }

    public class FilterStringLess : FilterStringRuleEvaluator
    {
        internal override bool Evaluate(string value, string ruleValue, bool caseSensitive) =>
            string.Compare(value, ruleValue, caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase) < 0;
    }

    public abstract class FilterNumericRuleEvaluator
    {
        /// <summary>Compares the value with the rule's value (the sign of value - ruleValue, within epsilon).</summary>
        internal abstract bool Evaluate(int comparison);
    }

    public class FilterNumericEquals : FilterNumericRuleEvaluator
    {
        internal override bool Evaluate(int comparison) => comparison == 0;
    }

    public class FilterNumericGreater : FilterNumericRuleEvaluator
    {
        internal override bool Evaluate(int comparison) => comparison > 0;
    }

    public class FilterNumericGreaterOrEqual : FilterNumericRuleEvaluator
    {
        internal override bool Evaluate(int comparison) => comparison >= 0;
    }

    public class FilterNumericLess : FilterNumericRuleEvaluator
    {
        internal override bool Evaluate(int comparison) => comparison < 0;
    }

    public class FilterNumericLessOrEqual : FilterNumericRuleEvaluator
    {
        internal override bool Evaluate(int comparison) => comparison <= 0;
    }

    public class FilterStringRule : FilterValueRule
    {
        private readonly FilterStringRuleEvaluator _evaluator;

        public FilterStringRule(ParameterValueProvider valueProvider, FilterStringRuleEvaluator evaluator, string ruleString)
            : this(valueProvider, evaluator, ruleString, false)
        {
        }

        public FilterStringRule(ParameterValueProvider valueProvider, FilterStringRuleEvaluator evaluator, string ruleString, bool caseSensitive)
            : base(valueProvider)
        {
            _evaluator = evaluator;
            RuleString = ruleString ?? string.Empty;
            CaseSensitive = caseSensitive;
        }

        public string RuleString { get; }

        internal bool CaseSensitive { get; }

        public FilterStringRuleEvaluator GetEvaluator() => _evaluator;

        internal override bool ElementPasses(Element element)
        {
            var p = Provider.Of(element);
            if (p == null)
                return false;
            var value = p.StorageType == StorageType.String ? p.AsString() : p.AsValueString();
            return _evaluator.Evaluate(value ?? string.Empty, RuleString, CaseSensitive);
        }
    }

    public abstract class FilterNumericValueRule : FilterValueRule
    {
        private readonly FilterNumericRuleEvaluator _evaluator;

        private protected FilterNumericValueRule(ParameterValueProvider provider, FilterNumericRuleEvaluator evaluator) : base(provider) =>
            _evaluator = evaluator;

        public FilterNumericRuleEvaluator GetEvaluator() => _evaluator;

        private protected bool Evaluate(int comparison) => _evaluator.Evaluate(comparison);
    }

    public class FilterDoubleRule : FilterNumericValueRule
    {
        public FilterDoubleRule(ParameterValueProvider valueProvider, FilterNumericRuleEvaluator evaluator, double ruleValue, double epsilon)
            : base(valueProvider, evaluator)
        {
            RuleValue = ruleValue;
            Epsilon = epsilon;
        }

        public double RuleValue { get; }

        public double Epsilon { get; }

        internal override bool ElementPasses(Element element)
        {
            var p = Provider.Of(element);
            if (p == null || !p.HasValue || p.StorageType != StorageType.Double)
                return false;
            var d = p.AsDouble() - RuleValue;
            return Evaluate(Math.Abs(d) <= Epsilon ? 0 : Math.Sign(d));
        }
    }

    public class FilterIntegerRule : FilterNumericValueRule
    {
        public FilterIntegerRule(ParameterValueProvider valueProvider, FilterNumericRuleEvaluator evaluator, int ruleValue)
            : base(valueProvider, evaluator) => RuleValue = ruleValue;

        public int RuleValue { get; }

        internal override bool ElementPasses(Element element)
        {
            var p = Provider.Of(element);
            return p != null && p.HasValue && p.StorageType == StorageType.Integer && Evaluate(p.AsInteger().CompareTo(RuleValue));
        }
    }

    public class FilterElementIdRule : FilterNumericValueRule
    {
        public FilterElementIdRule(ParameterValueProvider valueProvider, FilterNumericRuleEvaluator evaluator, ElementId ruleValue)
            : base(valueProvider, evaluator) => RuleValue = ruleValue;

        public ElementId RuleValue { get; }

        internal override bool ElementPasses(Element element)
        {
            var p = Provider.Of(element);
            return p != null && p.StorageType == StorageType.ElementId && Evaluate(p.AsElementId().CompareTo(RuleValue));
        }
    }

    public class FilterInverseRule : FilterRule
    {
        private readonly FilterRule _inner;

        public FilterInverseRule(FilterRule innerRule) => _inner = innerRule;

        public FilterRule GetInnerRule() => _inner;

        public override ElementId GetRuleParameter() => _inner.GetRuleParameter();

        internal override bool ElementPasses(Element element) => !_inner.ElementPasses(element);
    }

    public class FilterCategoryRule : FilterRule
    {
        private readonly List<ElementId> _categories;

        public FilterCategoryRule(ICollection<ElementId> categories) => _categories = categories.ToList();

        public ICollection<ElementId> GetCategories() => _categories.ToList();

        internal override bool ElementPasses(Element element) => element.Category != null && _categories.Contains(element.Category.Id);
    }

    public class HasValueFilterRule : FilterRule
    {
        private readonly ElementId _parameter;

        public HasValueFilterRule(ElementId parameter) => _parameter = parameter;

        public override ElementId GetRuleParameter() => _parameter;

        internal override bool ElementPasses(Element element) => element.ParameterById(_parameter)?.HasValue == true;
    }

    public class HasNoValueFilterRule : FilterRule
    {
        private readonly ElementId _parameter;

        public HasNoValueFilterRule(ElementId parameter) => _parameter = parameter;

        public override ElementId GetRuleParameter() => _parameter;

        internal override bool ElementPasses(Element element) =>
            element.ParameterById(_parameter) is { } p && !p.HasValue;
    }

    public static class ParameterFilterRuleFactory
    {
        private static ParameterValueProvider P(ElementId parameter) => new ParameterValueProvider(parameter);

        public static FilterRule CreateEqualsRule(ElementId parameter, string value) => CreateEqualsRule(parameter, value, false);

        public static FilterRule CreateEqualsRule(ElementId parameter, string value, bool caseSensitive) =>
            new FilterStringRule(P(parameter), new FilterStringEquals(), value, caseSensitive);

        public static FilterRule CreateEqualsRule(ElementId parameter, double value, double epsilon) =>
            new FilterDoubleRule(P(parameter), new FilterNumericEquals(), value, epsilon);

        public static FilterRule CreateEqualsRule(ElementId parameter, int value) =>
            new FilterIntegerRule(P(parameter), new FilterNumericEquals(), value);

        public static FilterRule CreateEqualsRule(ElementId parameter, ElementId value) =>
            new FilterElementIdRule(P(parameter), new FilterNumericEquals(), value);

        public static FilterRule CreateNotEqualsRule(ElementId parameter, string value) => CreateNotEqualsRule(parameter, value, false);

        public static FilterRule CreateNotEqualsRule(ElementId parameter, string value, bool caseSensitive) =>
            new FilterInverseRule(CreateEqualsRule(parameter, value, caseSensitive));

        public static FilterRule CreateNotEqualsRule(ElementId parameter, double value, double epsilon) =>
            new FilterInverseRule(CreateEqualsRule(parameter, value, epsilon));

        public static FilterRule CreateNotEqualsRule(ElementId parameter, int value) =>
            new FilterInverseRule(CreateEqualsRule(parameter, value));

        public static FilterRule CreateNotEqualsRule(ElementId parameter, ElementId value) =>
            new FilterInverseRule(CreateEqualsRule(parameter, value));

        public static FilterRule CreateGreaterRule(ElementId parameter, string value) => CreateGreaterRule(parameter, value, false);

        public static FilterRule CreateGreaterRule(ElementId parameter, string value, bool caseSensitive) =>
            new FilterStringRule(P(parameter), new FilterStringGreater(), value, caseSensitive);

        public static FilterRule CreateGreaterRule(ElementId parameter, double value, double epsilon) =>
            new FilterDoubleRule(P(parameter), new FilterNumericGreater(), value, epsilon);

        public static FilterRule CreateGreaterRule(ElementId parameter, int value) =>
            new FilterIntegerRule(P(parameter), new FilterNumericGreater(), value);

        public static FilterRule CreateGreaterRule(ElementId parameter, ElementId value) =>
            new FilterElementIdRule(P(parameter), new FilterNumericGreater(), value);

        public static FilterRule CreateGreaterOrEqualRule(ElementId parameter, string value) => CreateGreaterOrEqualRule(parameter, value, false);

        /// <summary>
        /// For strings, this stub builds an inverted less-than rule, so code that inspects the
        /// result gets a FilterInverseRule. Revit instead builds a FilterStringRule with its own
        /// greater-or-equal evaluator.
        /// </summary>
        public static FilterRule CreateGreaterOrEqualRule(ElementId parameter, string value, bool caseSensitive) =>
            new FilterInverseRule(new FilterStringRule(P(parameter), new FilterStringLess(), value, caseSensitive));

        public static FilterRule CreateGreaterOrEqualRule(ElementId parameter, double value, double epsilon) =>
            new FilterDoubleRule(P(parameter), new FilterNumericGreaterOrEqual(), value, epsilon);

        public static FilterRule CreateGreaterOrEqualRule(ElementId parameter, int value) =>
            new FilterIntegerRule(P(parameter), new FilterNumericGreaterOrEqual(), value);

        public static FilterRule CreateGreaterOrEqualRule(ElementId parameter, ElementId value) =>
            new FilterElementIdRule(P(parameter), new FilterNumericGreaterOrEqual(), value);

        public static FilterRule CreateLessRule(ElementId parameter, string value) => CreateLessRule(parameter, value, false);

        public static FilterRule CreateLessRule(ElementId parameter, string value, bool caseSensitive) =>
            new FilterStringRule(P(parameter), new FilterStringLess(), value, caseSensitive);

        public static FilterRule CreateLessRule(ElementId parameter, double value, double epsilon) =>
            new FilterDoubleRule(P(parameter), new FilterNumericLess(), value, epsilon);

        public static FilterRule CreateLessRule(ElementId parameter, int value) =>
            new FilterIntegerRule(P(parameter), new FilterNumericLess(), value);

        public static FilterRule CreateLessRule(ElementId parameter, ElementId value) =>
            new FilterElementIdRule(P(parameter), new FilterNumericLess(), value);

        public static FilterRule CreateLessOrEqualRule(ElementId parameter, string value) => CreateLessOrEqualRule(parameter, value, false);

        /// <summary>
        /// As with greater-or-equal above, this stub gives an inverted greater-than rule where
        /// Revit gives a FilterStringRule with a less-or-equal evaluator.
        /// </summary>
        public static FilterRule CreateLessOrEqualRule(ElementId parameter, string value, bool caseSensitive) =>
            new FilterInverseRule(new FilterStringRule(P(parameter), new FilterStringGreater(), value, caseSensitive));

        public static FilterRule CreateLessOrEqualRule(ElementId parameter, double value, double epsilon) =>
            new FilterDoubleRule(P(parameter), new FilterNumericLessOrEqual(), value, epsilon);

        public static FilterRule CreateLessOrEqualRule(ElementId parameter, int value) =>
            new FilterIntegerRule(P(parameter), new FilterNumericLessOrEqual(), value);

        public static FilterRule CreateLessOrEqualRule(ElementId parameter, ElementId value) =>
            new FilterElementIdRule(P(parameter), new FilterNumericLessOrEqual(), value);

        public static FilterRule CreateContainsRule(ElementId parameter, string value) => CreateContainsRule(parameter, value, false);

        public static FilterRule CreateContainsRule(ElementId parameter, string value, bool caseSensitive) =>
            new FilterStringRule(P(parameter), new FilterStringContains(), value, caseSensitive);

        public static FilterRule CreateNotContainsRule(ElementId parameter, string value) => CreateNotContainsRule(parameter, value, false);

        public static FilterRule CreateNotContainsRule(ElementId parameter, string value, bool caseSensitive) =>
            new FilterInverseRule(CreateContainsRule(parameter, value, caseSensitive));
    }
}

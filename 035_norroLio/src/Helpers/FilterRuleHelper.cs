/*
 * Renders a parameter filter's rule tree as readable text and lists its individual rules.
 * ToExpression starts Build, which recurses through AND and OR logical filters, joins the rules of
 * each ElementParameterFilter with AND, and formats every rule through ToDisplayString and its
 * operator, name and value helpers. Double values are converted to display units by
 * TryGetUnitTypeId, which samples an element of the filter's categories and keeps the unit in a
 * static cache emptied whenever a different document is passed. CollectRules flattens the same
 * tree into a plain rule sequence without formatting.
 */
using Autodesk.Revit.DB;
using ModPlusAPI;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace norroLio.Helpers
{
    public static class FilterRuleHelper
    {
        /// <summary>
        /// Cache of unit type per parameter id, shared by every filter of the most recently used
        /// document; the first resolved unit wins for that id.
        /// </summary>
        private static readonly Dictionary<long, ForgeTypeId> UnitTypeCache = new Dictionary<long, ForgeTypeId>();

        /// <summary>
        /// Document the cache entries belong to; TryGetUnitTypeId compares it by reference to
        /// decide when to clear the cache.
        /// </summary>
        private static Document _unitCacheDocument;

        public static IEnumerable<FilterRule> CollectRules(ParameterFilterElement pfe)
        {
            ElementFilter filter = pfe.GetElementFilter();
            return CollectRules(filter);
        }

        /// <summary>
        /// Walks the filter tree depth-first and yields rules lazily; filter kinds other than
        /// parameter and logical filters contribute no rules, so such a filter gives an empty
        /// sequence.
        /// </summary>
        internal static IEnumerable<FilterRule> CollectRules(ElementFilter f)
        {
            if (f is ElementParameterFilter epf)
            {
                foreach (FilterRule rule in epf.GetRules())
                    yield return rule;
            }
            else if (f is ElementLogicalFilter lf)
            {
                foreach (ElementFilter sub in lf.GetFilters())
                foreach (FilterRule rule in CollectRules(sub))
                    yield return rule;
            }
        }

        public static string ToExpression(ParameterFilterElement pfe)
        {
            string expr = Build(pfe.GetElementFilter(), pfe.Document, pfe);
            // Build wraps every group in parentheses, so the outermost pair is removed: "(A = 1
            // AND B > 2)" becomes "A = 1 AND B > 2". A bare class name from Build's default case
            // has no parentheses and is returned as is.
            if (expr.Length >= 2 && expr[0] == '(' && expr[expr.Length - 1] == ')')
                expr = expr.Substring(1, expr.Length - 2);
            return expr;
        }

        private static string ToDisplayString(FilterRule rule, Document doc, ParameterFilterElement pfe)
        {
            // NOT case
            if (rule is FilterInverseRule inv)
            {
                FilterRule inner = inv.GetInnerRule();
                string innerStr = ToDisplayString(inner, doc, pfe);
                // An inverted rule is shown by rewriting the inner operator: Mark = "x" becomes
                // Mark <> "x", and a contains test written with ~ becomes !~; any other inner text
                // is wrapped in NOT(...).
                if (innerStr.Contains("=")) return innerStr.Replace("=", "<>");
                if (innerStr.Contains("~")) return innerStr.Replace("~", "!~");
                return "NOT(" + innerStr + ")";
            }

            ElementId pid = rule.GetRuleParameter();
            string param = GetParamName(doc, pid);

            switch (rule)
            {
                case FilterStringRule sr:
                    // The string value is put in double quotes without escaping, so a quote inside
                    // the value prints as is.
                    return param + " " + StringOp(sr.GetEvaluator()) + " \"" + sr.RuleString + "\"";
                case FilterDoubleRule dr:
                    // Only double values need unit conversion; integer values print directly, and
                    // element id values are resolved to an element name when possible.
                    return param + " " + NumericOp(dr.GetEvaluator()) + " " + FormatDoubleValue(doc, pid, dr.RuleValue, pfe);
                case FilterIntegerRule ir:
                    return param + " " + NumericOp(ir.GetEvaluator()) + " " + ir.RuleValue;

                case FilterElementIdRule eidr:
                    return param + " " + NumericOp(eidr.GetEvaluator()) + " " + ResolveId(doc, eidr.RuleValue);

                case FilterCategoryRule cr:
                    // Only the first category of the rule is shown, as its name or, if the id is
                    // not a category, as its number; a rule with no categories gives an empty
                    // string.
                    return cr.GetCategories()
                        .Select(id => Category.GetCategory(doc, id)?.Name ?? GetIdValue(id).ToString())
                        .FirstOrDefault() ?? "";

                case HasNoValueFilterRule _:
                    return param + " has no value";
                case HasValueFilterRule _:
                    return param + " has value";

                default:
                    // Unrecognised rule kinds fall back to the parameter name with the rule's
                    // class name in parentheses.
                    return param + " (" + rule.GetType().Name + ")";
            }
        }

        // ---------- Helper methods ----------
        private static string StringOp(FilterStringRuleEvaluator ev)
        {
            switch (ev)
            {
                case FilterStringBeginsWith _: return "begins with";
                case FilterStringEndsWith _: return "ends with";
                case FilterStringContains _: return "~";
                case FilterStringEquals _: return "=";
                // Evaluators without a symbol here are shown by their class name; NumericOp below
                // follows the same fallback.
                default: return ev.GetType().Name;
            }
        }

        private static string NumericOp(FilterNumericRuleEvaluator ev)
        {
            switch (ev)
            {
                case FilterNumericEquals _: return "=";
                case FilterNumericGreater _: return ">";
                case FilterNumericGreaterOrEqual _: return ">=";
                case FilterNumericLess _: return "<";
                case FilterNumericLessOrEqual _: return "<=";
                default: return ev.GetType().Name;
            }
        }

        private static string ResolveId(Document doc, ElementId id)
        {
            // Checked first so the invalid id gets a fixed label instead of a document lookup.
            if (id == ElementId.InvalidElementId) return "InvalidElementId";
            Element el = doc.GetElement(id);
            return el != null ? el.Name : GetIdValue(id).ToString();
        }

        private static string GetParamName(Document doc, ElementId pid)
        {
            // An id below -1 is treated as a BuiltInParameter and labelled by LabelUtils; -1 and
            // positive ids go to the ParameterElement lookup, and an id such as 123 with no
            // element found is shown as "(Id 123)".
            long intVal = GetIdValue(pid);
            // if ID < -1 it's BuiltInParameter
            if (intVal < -1)
                return LabelUtils.GetLabelFor((BuiltInParameter)intVal);
            // else parameter
            ParameterElement pe = doc.GetElement(pid) as ParameterElement;
            if (pe != null)
                return pe.Name;
            return string.Format("(Id {0})", intVal);
        }

        private static long GetIdValue(ElementId id)
        {
            // Every id-to-number conversion in this class goes through here, so display text and
            // cache keys use the same value.
            return id.IntegerValue;
        }


        private static string Build(ElementFilter f, Document doc, ParameterFilterElement pfe)
        {
            switch (f)
            {
                case LogicalAndFilter and:
                    // Logical filters nest, so each recursion adds one parenthesised group; any
                    // other filter type is rendered only by its class name.
                    return Group(and.GetFilters(), "AND", doc, pfe);
                case LogicalOrFilter or:
                    return Group(or.GetFilters(), "OR", doc, pfe);
                case ElementParameterFilter epf:
                    return Group(epf.GetRules(), "AND", doc, pfe);
                default:
                    return f.GetType().Name;
            }
        }
        
        private static string Group(IEnumerable<FilterRule> rules, string op, Document doc, ParameterFilterElement pfe) => "(" + string.Join(" " + op + " ", rules.Select(r => ToDisplayString(r, doc, pfe))) + ")";

        private static string Group(IEnumerable<ElementFilter> list, string op, Document doc, ParameterFilterElement pfe)
            => "(" + string.Join(" " + op + " ", list.Select(sub => Build(sub, doc, pfe))) + ")";
        
        #region Double formatting functions
        
        private static string FormatDoubleValue(
            Document doc, ElementId pid, double internalValue, ParameterFilterElement pfe)
        {
            if (TryGetUnitTypeId(doc, pid, pfe, out ForgeTypeId unit))
            {
                // An internal length of 1.0 (feet) with a millimetre unit converts to 304.8; the
                // result is rounded to five decimals and printed in the current culture.
                double converted = UnitUtils.ConvertFromInternalUnits(internalValue, unit);
                return Math.Round(converted, 5).ToString(CultureInfo.CurrentCulture);
            }

            // Without a unit the raw internal value is printed with six significant digits,
            // followed by the localized text stored under key t71.
            return internalValue.ToString("G6", CultureInfo.CurrentCulture) + " - " + Language.GetItem("t71");
        }
        
        private static bool TryGetUnitTypeId(Document doc, ElementId pid, ParameterFilterElement pfe, out ForgeTypeId unitTypeId)
        {
            long intVal = GetIdValue(pid);

            // The cache is keyed only by parameter id, so switching documents clears it to keep
            // one model's units from being reused for another.
            if (!ReferenceEquals(_unitCacheDocument, doc))
            {
                UnitTypeCache.Clear();
                _unitCacheDocument = doc;
            }

            if (UnitTypeCache.TryGetValue(intVal, out unitTypeId))
                return true;
            // Each category of the filter is tried in order until one has an instance carrying the
            // parameter with Double storage; categories with no instances are skipped.
            bool isBuiltIn = intVal < -1;
            
            foreach (ElementId cat in pfe.GetCategories())
            {
                Element sample = new FilteredElementCollector(doc).OfCategoryId(cat).WhereElementIsNotElementType().FirstOrDefault();
                if (sample == null) continue;
                
                Parameter p = null;
                if (isBuiltIn)
                {
                    BuiltInParameter bip = (BuiltInParameter)intVal;
                    p = sample.get_Parameter(bip);
                }
                else if (doc.GetElement(pid) is ParameterElement projectParam)
                {
                    // Non-built-in parameters are found on the sample by the ParameterElement's
                    // name; if the id is not a ParameterElement, p stays null and the category is
                    // skipped.
                    p = sample.LookupParameter(projectParam.Name);
                }

                if (p == null || p.StorageType != StorageType.Double)
                    continue;
                unitTypeId = p.GetUnitTypeId();
                // Only successful lookups are cached; a miss returns false and is searched again
                // on the next call.
                UnitTypeCache[intVal] = unitTypeId;
                return true;
            }

            return false;
        }

        #endregion
    }
}

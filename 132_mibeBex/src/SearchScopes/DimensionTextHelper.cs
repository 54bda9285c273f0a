/*
 * Presents a dimension's five text fields as name/value pairs, maps those names to localized
 * labels, and writes a value back to a named field. Prefix and suffix values read here combine the
 * dimension's own text with its type's text, while writes set only the dimension's own property,
 * so a value read and written back unchanged can differ from what was stored.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using ModPlusAPI;

namespace mibeBex.SearchScopes
{
    internal static class DimensionTextHelper
    {
        internal static IEnumerable<(string Name, string Value)> GetTextFields(Dimension dim)
        {
            yield return ("Prefix", GetPrefix(dim));
            yield return ("Suffix", GetSuffix(dim));
            yield return ("Above", dim.Above);
            yield return ("Below", dim.Below);
            // A null override is read as an empty string, so every pair has a non-null value from
            // this entry.
            yield return ("ValueOverride", dim.ValueOverride ?? "");
        }

        internal static string GetLocalizedFieldName(string fieldName) => fieldName switch
        {
            "Prefix" => Language.GetCommonItem("prefix"),
            "Suffix" => Language.GetCommonItem("suffix"),
            "Above" => Language.GetItem("dimensionAbove"),
            "Below" => Language.GetItem("dimensionBelow"),
            "ValueOverride" => Language.GetItem("dimensionValueOverride"),
            _ => fieldName
        };

        internal static void SetDimensionField(Dimension dim, string fieldName, string value)
        {
            switch (fieldName)
            {
                case "Prefix":
                    dim.Prefix = value;
                    return;
                case "Suffix":
                    dim.Suffix = value;
                    return;
                case "Above":
                    dim.Above = value;
                    return;
                case "Below":
                    dim.Below = value;
                    return;
                case "ValueOverride":
                    // An empty value is written as null, which matches how the read side turns
                    // null into empty.
                    dim.ValueOverride = !string.IsNullOrEmpty(value) ? value : null;
                    return;
                default:
                    // Unknown field names are ignored without any error.
                    return;
            }
        }

        /// <summary>
        /// Example: a dimension prefix of "A" and a type prefix of "B" give "A B ", with a trailing
        /// space after each part.
        /// </summary>
        private static string GetPrefix(this Dimension dimension)
        {
            var prefix = string.IsNullOrEmpty(dimension.Prefix)
                ? string.Empty
                : dimension.Prefix + " ";
            if (!string.IsNullOrEmpty(dimension.DimensionType.Prefix))
                prefix += dimension.DimensionType.Prefix + " ";

            return prefix;
        }

        /// <summary>
        /// Works like the prefix, but with leading spaces: a suffix of "A" and a type suffix of "B"
        /// give " A B".
        /// </summary>
        private static string GetSuffix(this Dimension dimension)
        {
            var suffix = string.IsNullOrEmpty(dimension.Suffix)
                ? string.Empty
                : " " + dimension.Suffix;
            if (!string.IsNullOrEmpty(dimension.DimensionType.Suffix))
                suffix += " " + dimension.DimensionType.Suffix;
            return suffix;
        }
    }
}

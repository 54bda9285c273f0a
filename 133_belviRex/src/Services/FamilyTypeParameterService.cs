/*
 * Turns a text value into an element id for a Revit parameter whose data type is a built-in
 * category, and assigns it. Set first tries an element found through ReferenceCache. If that
 * fails, it lists the family's allowed types and matches the value against "Family : Type" full
 * names, falling back to the type name alone. Type-name matches from more than one family are
 * rejected as ambiguous. TrySet tries each candidate in turn, and the first that succeeds is
 * remembered in the cache. GetFamily is the gate: it gives null for parameters that are not
 * category-typed and for elements that are neither instances nor symbols.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using belviRex.Enums;

namespace belviRex.Services
{
    /// <summary>
    /// Read and set of the family type parameter
    /// </summary>
    internal static class FamilyTypeParameterService
    {
        private static bool HasFullName(Element element, string value)
        {
            var typeName = GetTypeName(element, out var familyName);
            // Case is ignored, so family "Door" with type "900" matches "door : 900". For elements
            // in the default branch the family name is empty, so the full name becomes " : Name".
            return string.Equals($"{familyName} : {typeName}", value, StringComparison.OrdinalIgnoreCase);
        }

        private static bool HasTypeName(Element element, string value) =>
            string.Equals(GetTypeName(element, out _), value, StringComparison.OrdinalIgnoreCase);

        public static string GetTypeName(Parameter parameter)
        {
            // GetFamily works as a guard: the stored element id is resolved only when the
            // parameter is a category-typed reference on an instance or symbol.
            var element = GetFamily(parameter) == null
                ? null
                : parameter.Element.Document.GetElement(parameter.AsElementId());

            return element == null
                ? null
                : GetTypeName(element, out _);
        }

        /// <summary>
        /// Gets the family for instance or the family symbol
        /// </summary>
        public static Family GetFamily(Parameter parameter)
        {
            // A data type that is not a category id means the parameter cannot hold a family type,
            // so no family is returned.
            if (!Category.IsBuiltInCategory(parameter.Definition.GetDataType()))
                return null;

            return parameter.Element switch
            {
                FamilyInstance fi => fi.Symbol?.Family,
                FamilySymbol fs => fs.Family,
                _ => null
            };
        }

        public static ProcessResultType? Set(Parameter parameter, Family family, string value, ReferenceCache cache)
        {
            var document = parameter.Element.Document;
            // The key holds both the family id and the parameter id, so each parameter of each
            // family gets its own cache entries.
            var key = $"familyType|{family.Id}|{parameter.Id}";

            // попытка взять его из кеша
            var cached = cache.Find(document, key, value, e => HasFullName(e, value) || HasTypeName(e, value));

            // If the cached element can no longer be set, the code falls through to the full
            // search instead of reporting a failure.
            if (cached != null)
            {
                var cachedResult = TrySet(parameter, cached);
                if (cachedResult.HasValue)
                    return cachedResult.Value;
            }

            var allowedTypes = GetAllowedTypes(document, family, parameter);
            // A null list means Revit rejected the parameter in GetFamilyTypeParameterValues, and
            // the caller gets null rather than a result type.
            if (allowedTypes is null)
                return null;

            // быстрый метод - имя совпадает с полным форматом "Семейство : Тип"
            var fullNameMatches = allowedTypes.Where(e => HasFullName(e, value)).ToList();

            // если ничего не совпало - берем только тип
            if (fullNameMatches.Count == 0)
            {
                var typeNameMatches = allowedTypes.Where(e => HasTypeName(e, value)).ToList();
                // Example: "900" matches type "900" in families "Door A" and "Door B", giving two
                // distinct family names, so the result is AmbiguousFamilyType. Names that differ
                // only in case count as one family.
                if (typeNameMatches.Select(e =>
                    {
                        GetTypeName(e, out var familyName);
                        return familyName;
                    }).Distinct(StringComparer.OrdinalIgnoreCase).Count() > 1)
                    return ProcessResultType.AmbiguousFamilyType;

                fullNameMatches = typeNameMatches;
            }

            if (fullNameMatches.Count == 0)
                return ProcessResultType.ReferenceNotFound;

            // A null from TrySet means Set returned false or threw, so the next candidate is
            // tried.
            foreach (var element in fullNameMatches)
            {
                var result = TrySet(parameter, element.Id);
                if (result == null)
                    continue;

                // SkipSameValue is also non-null, so a value that was already present is cached as
                // well.
                cache.Remember(key, value, element.Id);
                return result;
            }

            // Reached when every matching candidate failed to set.
            return ProcessResultType.RevitNotSet;
        }

        private static ProcessResultType? TrySet(Parameter parameter, ElementId id)
        {
            // An equal id returns early without calling Set, so the parameter is left untouched.
            if (parameter.AsElementId() == id)
                return ProcessResultType.SkipSameValue;

            try
            {
                // A false return and any exception both map to null, which tells the caller to try
                // another element.
                return parameter.Set(id)
                    ? ProcessResultType.Set
                    : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Список типоразмеров для параметра семейства
        /// </summary>
        private static List<Element> GetAllowedTypes(Document document, Family family, Parameter parameter)
        {
            try
            {
                // Ids that no longer resolve to an element are dropped from the list.
                var individuals = family.GetFamilyTypeParameterValues(parameter.Id);
                return individuals
                    .Select(document.GetElement)
                    .Where(e => e != null)
                    .ToList();
            }
            catch (Autodesk.Revit.Exceptions.ArgumentException)
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the type name and the family name for the current element
        /// </summary>
        private static string GetTypeName(Element element, out string familyName)
        {
            switch (element)
            {
                // Nested references supply their own family and type names.
                case NestedFamilyTypeReference nestedFamily:
                    familyName = nestedFamily.FamilyName;
                    return nestedFamily.TypeName;
                case ElementType et:
                    familyName = et.FamilyName;
                    return et.Name;
                default:
                    // Elements here have no family name, so only HasTypeName can match them.
                    familyName = string.Empty;
                    return element.Name;
            }
        }
    }
}

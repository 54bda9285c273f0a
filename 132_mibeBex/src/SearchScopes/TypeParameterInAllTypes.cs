/*
 * Searches parameter values on element types that have a category and pass the settings' element
 * filter, yielding one result item per reported parameter, with ReplaceInParameter as the edit
 * callback. The settings switch between two modes: with SearchEmptyValues set, only parameters
 * holding a null or empty string are reported; otherwise each parameter's string value is tested
 * against the criteria. In both modes the parameters are narrowed by GetAllowableParameters, by
 * the configured parameter identifier and by IsNameParameter. Nothing is yielded when the element
 * filter is empty.
 */
namespace mibeBex.SearchScopes
{
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using ModPlusAPI;
    using SearchResultItems;

    /// <summary>
    /// Search value in parameter of family types in revit family document or project
    /// </summary>
    [RequiresParameterSettings]
    public class TypeParameterInAllTypes : ParameterSearchScope
    {
        /// <summary>
        /// Тип поиска
        /// </summary>
        public override string Name => nameof(TypeParameterInAllTypes);

        /// <inheritdoc />
        public override string DisplayName => Language.GetItem("typeParameterInAllTypes");

        /// <inheritdoc />
        /// <param name="uiApplication">The UIApplication from execution command method</param>
        /// <param name="searchSettings">Search criteria</param>
        public override IEnumerable<SearchResultItem> Search(
            Autodesk.Revit.UI.UIApplication uiApplication,
            SearchSettings searchSettings)
        {
            if (searchSettings.ElementApplyFilter.IsEmpty())
            {
                yield break;
            }

            // This runs once per search, before the type loop. Because Search is an iterator, it
            // runs only when enumeration starts, not when Search is called.
            ClearProcessedTypeParameters();

            var types = GetCollector(uiApplication, searchSettings, false)
                .WhereElementIsElementType()
                .OfClass(typeof(ElementType))
                .OfType<ElementType>().Where(t => t.Category != null)
                .Where(searchSettings.ElementApplyFilter.IsMatch);

            foreach (var elementType in types)
            {
                // In empty-value mode the displayed value is the localized empty-value text and a
                // fixed marker string is passed as the result; the continue below keeps these
                // types out of the value comparison.
                if (searchSettings.SearchEmptyValues)
                {
                    foreach (var parameter in GetAllowableParameters(elementType, true)
                        .Where(p => IsMatchParameter(p, searchSettings.ParameterIdentifier))
                        .Where(p => !IsNameParameter(p))
                        .Where(p => string.IsNullOrEmpty(p.AsString())))
                    {
                        yield return new ParameterSearchResultItem(
                            elementType,
                            Language.GetItem("emptyValue"),
                            "|~S~||~E~|",
                            $"{DisplayName}. " + Language.GetItem("h17") + $" \"{parameter.Definition.Name}\"",
                            parameter,
                            false,
                            elementType.Id,
                            ReplaceInParameter);
                    }

                    continue;
                }

                foreach (var parameter in GetAllowableParameters(elementType, true)
                    .Where(p => IsMatchParameter(p, searchSettings.ParameterIdentifier))
                    .Where(p => !IsNameParameter(p)))
                {
                    // AsString is read again for the item's value. A parameter whose string does
                    // not satisfy the criteria gives an empty result and is skipped.
                    string result = IsMatchSearchCriteria(parameter.AsString(), searchSettings);
                    if (string.IsNullOrEmpty(result))
                    {
                        continue;
                    }

                    yield return new ParameterSearchResultItem(
                        elementType,
                        parameter.AsString(),
                        result,
                        $"{DisplayName}. " + Language.GetItem("h17") + $" \"{parameter.Definition.Name}\"",
                        parameter,
                        false,
                        elementType.Id,
                        ReplaceInParameter);
                }
            }
        }

        /// <summary>
        /// Returns true only for built-in parameters whose id is SYMBOL_NAME_PARAM or
        /// ALL_MODEL_TYPE_NAME; any parameter whose definition is not an InternalDefinition returns
        /// false.
        /// </summary>
        private static bool IsNameParameter(Parameter parameter)
        {
            return
                parameter.Definition is InternalDefinition definition
                && (definition.BuiltInParameter == BuiltInParameter.SYMBOL_NAME_PARAM
                || definition.BuiltInParameter == BuiltInParameter.ALL_MODEL_TYPE_NAME);
        }
    }
}

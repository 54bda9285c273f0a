/*
 * Finds type parameters over the collector built with false as its third argument, attaching each
 * hit to an instance that uses the type. The search is deferred until enumeration. It stops
 * without results when the element filter is empty. Then it either lists matching parameters whose
 * string value is null or empty, or lists those accepted by IsMatchSearchCriteria, depending on
 * SearchEmptyValues. Each branch filters instances, resolves their type, and searches that type's
 * allowable parameters.
 */
namespace mibeBex.SearchScopes
{
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using ModPlusAPI;
    using SearchResultItems;

    /// <summary>
    /// Область поиска - Параметры типа в проекте
    /// </summary>
    [RequiresParameterSettings]
    public class TypeParameterInProject : ParameterSearchScope
    {
        /// <inheritdoc />
        public override string Name => "TypeParameterInProject";

        /// <inheritdoc />
        public override string DisplayName => Language.GetItem("ss22");

        /// <inheritdoc />
        public override IEnumerable<SearchResultItem> Search(UIApplication uiApplication, SearchSettings searchSettings)
        {
            // Returning nothing here prevents a blank filter from matching the whole collected
            // set.
            if (searchSettings.ElementApplyFilter.IsEmpty())
                yield break;
            
            if (searchSettings.SearchEmptyValues)
            {
                // The false flag is what separates this scope from TypeParameterInCurrentView,
                // which passes true.
                var elemsCollector = SearchScope.GetCollector(uiApplication, searchSettings, false);

                foreach (var element in elemsCollector
                    .WhereElementIsNotElementType()
                    .Where(e => searchSettings.ElementApplyFilter.IsMatch(e)))
                {
                    // When no type is found, elementType is null and the type id later falls back
                    // to ElementId.InvalidElementId.
                    var elementType = element.Document.GetElement(element.GetTypeId());
                    // The type, not the instance, is searched, so instances sharing one type each
                    // produce a duplicate-looking result for the same parameter.
                    foreach (var parameter in GetAllowableParameters(elementType, true)
                        .Where(p => IsMatchParameter(p, searchSettings.ParameterIdentifier))
                        .Where(p => string.IsNullOrEmpty(p.AsString())))
                    {
                        var locationInfo =
                            $"{DisplayName}. {Language.GetItem("h17")} \"{parameter.Definition.Name}\"";
                        
                        // Empty-value results store the localized placeholder text and a fixed
                        // string where a match string would go.
                        yield return new ParameterSearchResultItem(
                            element,
                            Language.GetItem("emptyValue"),
                            "|~S~||~E~|",
                            locationInfo,
                            parameter,
                            false,
                            elementType?.Id ?? ElementId.InvalidElementId,
                            ReplaceInParameter);
                    }
                }
            }
            else
            {
                var elementsCollector = SearchScope.GetCollector(uiApplication, searchSettings, false);

                foreach (var element in elementsCollector
                    .WhereElementIsNotElementType()
                    .Where(e => searchSettings.ElementApplyFilter.IsMatch(e)))
                {
                    var elementType = element.Document.GetElement(element.GetTypeId());
                    foreach (var parameter in GetAllowableParameters(elementType, true)
                        .Where(p => IsMatchParameter(p, searchSettings.ParameterIdentifier)))
                    {
                        // The parameter value is read a second time below for the result; an empty
                        // return here filters out non-matches.
                        var searchResult = SearchScope.IsMatchSearchCriteria(parameter.AsString(), searchSettings);
                        if (string.IsNullOrEmpty(searchResult))
                            continue;

                        var locationInfo =
                            $"{DisplayName}. {Language.GetItem("h17")} \"{parameter.Definition.Name}\"";
                        
                        yield return new ParameterSearchResultItem(
                            element,
                            parameter.AsString(),
                            searchResult,
                            locationInfo,
                            parameter,
                            false,
                            elementType?.Id ?? ElementId.InvalidElementId,
                            ReplaceInParameter);
                    }
                }
            }
        }
    }
}

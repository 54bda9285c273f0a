/*
 * Reports type parameters that match the search, one result per instance, with the value read from
 * the instance's type. Search is a lazy iterator, so the filter check and the collector only run
 * once the caller starts enumerating. Results need a non-empty element filter. With
 * SearchEmptyValues set, it reports matching parameters whose text is null or empty; otherwise it
 * reports those whose text IsMatchSearchCriteria accepts. Both branches walk only non-type
 * elements, fetch each element's type and hand that type to GetAllowableParameters, so instance
 * parameters are never examined.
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
    /// Область поиска - Параметры типа в текущем виде
    /// </summary>
    [RequiresParameterSettings]
    public class TypeParameterInCurrentView : ParameterSearchScope
    {
        /// <inheritdoc />
        public override string Name => "TypeParameterInCurrentView";

        /// <inheritdoc />
        public override string DisplayName => Language.GetItem("ss21");

        /// <inheritdoc />
        public override IEnumerable<SearchResultItem> Search(UIApplication uiApplication, SearchSettings searchSettings)
        {
            // An empty filter ends the sequence at once with zero results, so the scope never
            // scans every element unfiltered.
            if (searchSettings.ElementApplyFilter.IsEmpty())
                yield break;
            
            if (searchSettings.SearchEmptyValues)
            {
                // Passing true to GetCollector is the one difference from TypeParameterInProject,
                // which passes false; the rest of the search is identical.
                var elemsCollector = SearchScope.GetCollector(uiApplication, searchSettings, true);

                foreach (var element in elemsCollector
                    .WhereElementIsNotElementType()
                    .Where(e => searchSettings.ElementApplyFilter.IsMatch(e)))
                {
                    // The lookup goes through the element's own document; the ?. used below shows
                    // elementType may be null, in which case the result carries
                    // ElementId.InvalidElementId as its type id.
                    var elementType = element.Document.GetElement(element.GetTypeId());
                    // Because the loop runs per instance, a type shared by three matching
                    // instances yields three results for the same type parameter.
                    foreach (var parameter in GetAllowableParameters(elementType, true)
                        .Where(p => IsMatchParameter(p, searchSettings.ParameterIdentifier))
                        .Where(p => string.IsNullOrEmpty(p.AsString())))
                    {
                        var locationInfo =
                            $"{DisplayName}. {Language.GetItem("h17")} \"{parameter.Definition.Name}\"";
                        
                        // The localized empty-value text stands in for the found value, and the
                        // fixed string takes the place of the match string that
                        // IsMatchSearchCriteria supplies in the other branch.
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
                var elementsCollector = SearchScope.GetCollector(uiApplication, searchSettings, true);

                foreach (var element in elementsCollector
                    .WhereElementIsNotElementType()
                    .Where(e => searchSettings.ElementApplyFilter.IsMatch(e)))
                {
                    var elementType = element.Document.GetElement(element.GetTypeId());
                    foreach (var parameter in GetAllowableParameters(elementType, true)
                        .Where(p => IsMatchParameter(p, searchSettings.ParameterIdentifier)))
                    {
                        // A null or empty result from IsMatchSearchCriteria means the text did not
                        // match, so the parameter is skipped; a non-empty result is stored with
                        // the item.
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

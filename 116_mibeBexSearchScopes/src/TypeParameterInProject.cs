/*
 * Does the same type-parameter search as the current-view scope, but calls
 * SearchScope.GetCollector with false as its third argument. Only non-type elements that the
 * element filter matches are kept. Each element's type is fetched, and that type's allowable
 * parameters are narrowed to the chosen parameter identifier. Empty-value mode reports parameters
 * whose string value is null or empty. Otherwise each value must pass IsMatchSearchCriteria.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using mibeBex.SearchResultItems;

namespace mibeBex.SearchScopes;

/// <summary>
/// Параметры типов в проекте
/// </summary>
[RequiresParameterSettings]
public class TypeParameterInProject : ParameterSearchScope
{
    /// <inheritdoc />
    public override string Name => "TypeParameterInProject";

    /// <inheritdoc />
    public override string DisplayName => ModPlusAPI.Language.GetItem("ss22");

    /// <inheritdoc />
    public override IEnumerable<SearchResultItem> Search(UIApplication uiApplication, SearchSettings searchSettings)
    {
        // Nothing is searched when the element filter is empty.
        if (searchSettings.ElementApplyFilter.IsEmpty())
            yield break;

        if (searchSettings.SearchEmptyValues)
        {
            // Passing false here is the only difference from the current-view scope.
            var elements = SearchScope
                .GetCollector(uiApplication, searchSettings, false).WhereElementIsNotElementType()
                .Where(searchSettings.ElementApplyFilter.IsMatch);

            foreach (var element in elements)
            {
                // If the element has no resolvable type, the result item gets InvalidElementId as
                // its type id.
                var type = element.Document.GetElement(element.GetTypeId());
                var parameters = GetAllowableParameters(type, true)
                    .Where(p => IsMatchParameter(p, searchSettings.ParameterIdentifier))
                    .Where(p => string.IsNullOrEmpty(p.AsString()));
                foreach (var parameter in parameters)
                {
                    var ownerInfo = $"{DisplayName}. {ModPlusAPI.Language.GetItem("h17")} \"{parameter.Definition.Name}\"";
                    // Uses the localized empty-value label and a fixed marker in place of an
                    // identifier, because no search text was matched.
                    yield return new ParameterSearchResultItem(
                        element,
                        ModPlusAPI.Language.GetItem("emptyValue"),
                        "|~S~||~E~|",
                        ownerInfo,
                        parameter,
                        false,
                        type?.Id ?? ElementId.InvalidElementId,
                        ReplaceInParameter);
                }
            }
        }
        else
        {
            var elements = SearchScope
                .GetCollector(uiApplication, searchSettings, false).WhereElementIsNotElementType()
                .Where(searchSettings.ElementApplyFilter.IsMatch);

            foreach (var element in elements)
            {
                var type = element.Document.GetElement(element.GetTypeId());
                var parameters = GetAllowableParameters(type, true)
                    .Where(p => IsMatchParameter(p, searchSettings.ParameterIdentifier));
                foreach (var parameter in parameters)
                {
                    var value = parameter.AsString();
                    // A null or empty identifier means no match, and the parameter is skipped.
                    var ident = IsMatchSearchCriteria(value, searchSettings);

                    if (string.IsNullOrEmpty(ident))
                        continue;

                    var ownerInfo = $"{DisplayName}. {ModPlusAPI.Language.GetItem("h17")} \"{parameter.Definition.Name}\"";
                    // Carries the original value, the identifier and ReplaceInParameter into the
                    // result item.
                    yield return new ParameterSearchResultItem(
                        element,
                        value,
                        ident,
                        ownerInfo,
                        parameter,
                        false,
                        type?.Id ?? ElementId.InvalidElementId,
                        ReplaceInParameter);
                }
            }
        }
    }
}

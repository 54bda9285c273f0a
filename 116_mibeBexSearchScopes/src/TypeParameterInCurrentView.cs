/*
 * Searches the type parameters of instance elements and yields one result item for each matching
 * parameter. Search first requires a non-empty element filter. It then collects non-type elements
 * with SearchScope.GetCollector, passing true as the third argument, and keeps those the filter
 * matches. For each element it looks up the type and scans that type's allowable parameters that
 * match the chosen parameter identifier. Results are yielded lazily, so collection and lookups run
 * only as the caller enumerates.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using mibeBex.SearchResultItems;

namespace mibeBex.SearchScopes;

/// <summary>
/// Параметры типов в текущем виде
/// </summary>
[RequiresParameterSettings]
public class TypeParameterInCurrentView : ParameterSearchScope
{
    /// <inheritdoc />
    public override string Name => "TypeParameterInCurrentView";

    /// <inheritdoc />
    public override string DisplayName => ModPlusAPI.Language.GetItem("ss21");

    /// <inheritdoc />
    public override IEnumerable<SearchResultItem> Search(UIApplication uiApplication, SearchSettings searchSettings)
    {
        // An empty element filter ends the sequence with no results, before any collector is
        // built.
        if (searchSettings.ElementApplyFilter.IsEmpty())
            yield break;

        // Both branches collect elements and look up types the same way; they differ only in how a
        // parameter qualifies and which value and identifier the result carries.
        if (searchSettings.SearchEmptyValues)
        {
            var elements = SearchScope
                .GetCollector(uiApplication, searchSettings, true).WhereElementIsNotElementType()
                .Where(searchSettings.ElementApplyFilter.IsMatch);

            foreach (var element in elements)
            {
                // Parameters are read from the element's type rather than the instance; the
                // reported type id falls back to InvalidElementId when this lookup gives null.
                var type = element.Document.GetElement(element.GetTypeId());
                // A null string counts as empty here, the same as "".
                var parameters = GetAllowableParameters(type, true)
                    .Where(p => IsMatchParameter(p, searchSettings.ParameterIdentifier))
                    .Where(p => string.IsNullOrEmpty(p.AsString()));
                foreach (var parameter in parameters)
                {
                    var ownerInfo = $"{DisplayName}. {ModPlusAPI.Language.GetItem("h17")} \"{parameter.Definition.Name}\"";
                    // The localized empty-value text stands in as the value, and a fixed marker
                    // string is passed in place of a match identifier.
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
                .GetCollector(uiApplication, searchSettings, true).WhereElementIsNotElementType()
                .Where(searchSettings.ElementApplyFilter.IsMatch);

            foreach (var element in elements)
            {
                var type = element.Document.GetElement(element.GetTypeId());
                var parameters = GetAllowableParameters(type, true)
                    .Where(p => IsMatchParameter(p, searchSettings.ParameterIdentifier));
                foreach (var parameter in parameters)
                {
                    var value = parameter.AsString();
                    // IsMatchSearchCriteria returns the match identifier; a null or empty result
                    // means the value fails the search settings, so the parameter is skipped.
                    var ident = IsMatchSearchCriteria(value, searchSettings);

                    if (string.IsNullOrEmpty(ident))
                        continue;

                    var ownerInfo = $"{DisplayName}. {ModPlusAPI.Language.GetItem("h17")} \"{parameter.Definition.Name}\"";
                    // The found value and identifier go into the result together with
                    // ReplaceInParameter, which handles later replacement.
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

/*
 * Finds materials whose names meet the search criteria and yields an item for each one that can
 * rename it. The collector is narrowed to the Material class, and the name serves as both the
 * shown value and the matched text.
 */
namespace mibeBex.SearchScopes;

using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ModPlusAPI;
using SearchResultItems;

/// <summary>
/// Material names in the project
/// </summary>
public class MaterialName : SearchScope
{
    /// <inheritdoc />
    public override string Name => nameof(MaterialName);

    /// <inheritdoc />
    public override string DisplayName => Language.GetItem("ss23");

    /// <inheritdoc />
    public override IEnumerable<SearchResultItem> Search(UIApplication uiApplication, SearchSettings searchSettings)
    {
        foreach (var element in SearchScope.GetCollector(uiApplication, searchSettings)
                     .OfClass(typeof(Material))
                     .OfType<Material>())
        {
            string searchResult = SearchScope.IsMatchSearchCriteria(element.Name, searchSettings);
            if (string.IsNullOrEmpty(searchResult))
                continue;

            yield return new ElementSearchResultItem(
                element,
                element.Name,
                searchResult,
                DisplayName,
                (el, newValue) =>
                {
                    // An invalid name throws before assignment, so the material keeps its old
                    // name.
                    RevitNameValidator.ThrowIfInvalid(newValue);
                    el.Name = newValue;
                });
        }
    }
}

/*
 * Finds model text elements whose text meets the search criteria and yields an item for each one
 * that can replace that text. Its collector call passes true as a third argument, which
 * ModelTextInProject does not.
 */
namespace mibeBex.SearchScopes;

using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ModPlusAPI;
using SearchResultItems;

/// <summary>
/// Модельный текст в текущем виде
/// </summary>
public class ModelTextInCurrentView : SearchScope
{
    /// <inheritdoc/>
    public override string Name => nameof(ModelTextInCurrentView);

    /// <inheritdoc/>
    public override string DisplayName => Language.GetItem("ss12");

    /// <inheritdoc/>
    public override IEnumerable<SearchResultItem> Search(UIApplication uiApplication, SearchSettings searchSettings)
    {
        // Type elements are excluded, and OfType drops anything in the category that is not a
        // ModelText.
        foreach (var modelText in SearchScope.GetCollector(uiApplication, searchSettings, true)
                     .WhereElementIsNotElementType()
                     .OfCategory(BuiltInCategory.OST_ModelText)
                     .OfType<ModelText>())
        {
            string searchResult = SearchScope.IsMatchSearchCriteria(modelText.Text, searchSettings);
            if (string.IsNullOrEmpty(searchResult))
                continue;

            // The element Id is shown rather than the text. The callback casts its element back to
            // ModelText, so it relies on receiving the item's own element.
            yield return new ElementSearchResultItem(
                modelText,
                $"Id: {modelText.Id}",
                searchResult,
                DisplayName,
                (element, newValue) => ((ModelText)element).Text = newValue);
        }
    }
}

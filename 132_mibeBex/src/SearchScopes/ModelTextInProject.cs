/*
 * Searches model text elements across the collector without the extra flag that
 * ModelTextInCurrentView passes. It matches each element's Text against the criteria and yields an
 * item that writes new text back.
 */
namespace mibeBex.SearchScopes;

using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ModPlusAPI;
using SearchResultItems;

/// <summary>
/// Модельный текст в проекте
/// </summary>
public class ModelTextInProject : SearchScope
{
    /// <inheritdoc/>
    public override string Name => nameof(ModelTextInProject);

    /// <inheritdoc/>
    public override string DisplayName => Language.GetItem("ss13");

    /// <inheritdoc/>
    public override IEnumerable<SearchResultItem> Search(UIApplication uiApplication, SearchSettings searchSettings)
    {
        // Only instances in the model text category that are ModelText objects are kept.
        foreach (var modelText in SearchScope.GetCollector(uiApplication, searchSettings)
                     .WhereElementIsNotElementType()
                     .OfCategory(BuiltInCategory.OST_ModelText)
                     .OfType<ModelText>())
        {
            string searchResult = SearchScope.IsMatchSearchCriteria(modelText.Text, searchSettings);
            if (string.IsNullOrEmpty(searchResult))
                continue;

            // The shown label is the Id, for example "Id: " followed by the element's id, while
            // the matched text is Text.
            yield return new ElementSearchResultItem(
                modelText,
                $"Id: {modelText.Id}",
                searchResult,
                DisplayName,
                (element, newValue) => ((ModelText)element).Text = newValue);
        }
    }
}

/*
 * Mirrors the plain view name search but keeps only view templates. Sheets are excluded, each
 * template whose name matches yields an item listed by its title, and the item's action validates
 * the new name and assigns it to the template.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
// ReSharper disable AnonymousMethodArgumentIsNeverUsed.Local
// ReSharper disable AnnotateNotNullParameter
namespace mibeBex.SearchScopes
{
    /// <summary>
    /// Имя шаблона вида
    /// </summary>
    public class ViewTemplateName : SearchScope
    {
        /// <inheritdoc />
        public override string Name => "ViewTemplateName";
        /// <inheritdoc />
        public override string DisplayName => ModPlusAPI.Language.GetItem("ss3");

        /// <inheritdoc />
        public override IEnumerable<SearchResultItem> Search(UIApplication uiApplication, SearchSettings searchSettings)
        {
            foreach (var view in 
                     SearchScope.GetCollector(uiApplication, searchSettings)
                         .OfCategory(BuiltInCategory.OST_Views)
                         .WherePasses(new ElementClassFilter(typeof(ViewSheet), true))
                         .OfType<View>()
                         .Where(v => v.IsTemplate))
            {
                // Matching uses Name while the list shows Title, so the displayed text can differ
                // from the text that matched.
                var searchResultValue = SearchScope.IsMatchSearchCriteria(view.Name, searchSettings);
                if (string.IsNullOrEmpty(searchResultValue))
                    continue;
                yield return new SearchResultItems.ElementSearchResultItem(
                    view,
                    view.Title,
                    searchResultValue,
                    DisplayName,
                    (element, newValue) =>
                    {
                        RevitNameValidator.ThrowIfInvalid(newValue);
                        element.Name = newValue;
                    });
            }
        }
    }
}

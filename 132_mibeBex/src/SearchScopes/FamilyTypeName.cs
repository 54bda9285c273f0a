/*
 * Searches family type (FamilySymbol) names across the document and yields a renamable result for
 * each match. BuildName labels each hit with its category and family, so types with the same name
 * in different families stay distinguishable. The setter validates the new name before assigning
 * it.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ModPlusAPI;

namespace mibeBex.SearchScopes
{
    /// <inheritdoc/>
    public class FamilyTypeName : SearchScope
    {
        /// <inheritdoc/>
        public override string Name => "FamilyTypeName";

        /// <inheritdoc/>
        public override string DisplayName => Language.GetItem("ss9");

        /// <inheritdoc />
        public override IEnumerable<SearchResultItem> Search(UIApplication uiApplication, SearchSettings searchSettings)
        {
            // WhereElementIsElementType together with OfClass(FamilySymbol) limits the search to
            // family types. System types such as wall types are not FamilySymbol and are not
            // collected.
            foreach (var familySymbol in GetCollector(uiApplication, searchSettings, false)
                         .WhereElementIsElementType()
                         .OfClass(typeof(FamilySymbol))
                         .OfType<FamilySymbol>())
            {
                var result = IsMatchSearchCriteria(familySymbol.Name, searchSettings);
                if (string.IsNullOrEmpty(result))
                    continue;

                yield return new SearchResultItems.ElementSearchResultItem(
                    familySymbol,
                    BuildName(familySymbol),
                    result,
                    DisplayName,
                    (element, newValue) =>
                    {
                        RevitNameValidator.ThrowIfInvalid(newValue);
                        element.Name = newValue;
                    });
            }
        }

        /// <summary>
        /// A type without a category is labelled "Family - Type". Otherwise the category leads, for
        /// example "Doors - Single-Flush - 900 x 2100".
        /// </summary>
        private string BuildName(ElementType elementType)
        {
            var categoryName = elementType.Category?.Name ?? string.Empty;
            return string.IsNullOrEmpty(categoryName)
                ? $"{elementType.FamilyName} - {elementType.Name}"
                : $"{categoryName} - {elementType.FamilyName} - {elementType.Name}";
        }
    }
}

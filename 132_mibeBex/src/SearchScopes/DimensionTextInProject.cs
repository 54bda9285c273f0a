/*
 * Follows the same pipeline as the active-view variant, but over every dimension in the document.
 * Each non-empty text field that matches the search settings becomes its own result, with a setter
 * lambda that writes a replacement into that field. Enumeration is lazy, so nothing is read until
 * the caller iterates.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ModPlusAPI;

namespace mibeBex.SearchScopes
{
    /// <inheritdoc/>
    public class DimensionTextInProject : SearchScope
    {
        /// <inheritdoc/>
        public override string Name => "DimensionTextInProject";

        /// <inheritdoc/>
        public override string DisplayName => Language.GetItem("dimensionTextInProject");

        /// <inheritdoc />
        public override IEnumerable<SearchResultItem> Search(UIApplication uiApplication, SearchSettings searchSettings)
        {
            // isByView false widens the collector to the whole document. OfType then keeps only
            // Dimension instances.
            var dimensions = GetCollector(uiApplication, searchSettings, isByView: false)
                .WhereElementIsNotElementType()
                .OfCategory(BuiltInCategory.OST_Dimensions)
                .OfType<Dimension>();

            foreach (var dim in dimensions)
            {
                var fields = DimensionTextHelper.GetTextFields(dim);

                foreach (var (fieldName, fieldValue) in fields)
                {
                    if (string.IsNullOrEmpty(fieldValue))
                        continue;

                    var result = IsMatchSearchCriteria(fieldValue, searchSettings);
                    if (string.IsNullOrEmpty(result))
                        continue;

                    // The label pairs the localized field name with the field's current text, for
                    // example "[<field>]: 1200".
                    var displayName = $"[{DimensionTextHelper.GetLocalizedFieldName(fieldName)}]: {fieldValue}";

                    yield return new SearchResultItems.DimensionSearchResultItem(
                        dim,
                        displayName,
                        result,
                        DisplayName,
                        (d, val) => DimensionTextHelper.SetDimensionField(d, fieldName, val));
                }
            }
        }
    }
}

/*
 * Yields one editable result for each non-empty dimension text field that matches the search
 * settings, limited to the dimensions the collector returns for the active view. Results are
 * produced lazily, so the model is read only while the caller enumerates them. Each result carries
 * a setter lambda that writes a replacement back into the same field of the same dimension.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ModPlusAPI;

namespace mibeBex.SearchScopes
{
    /// <inheritdoc/>
    public class DimensionTextInCurrentView : SearchScope
    {
        /// <inheritdoc/>
        public override string Name => "DimensionTextInCurrentView";

        /// <inheritdoc/>
        public override string DisplayName => Language.GetItem("dimensionTextInCurrentView");

        /// <inheritdoc />
        public override IEnumerable<SearchResultItem> Search(UIApplication uiApplication, SearchSettings searchSettings)
        {
            // OfType keeps only Dimension instances from whatever the dimensions category filter
            // returns.
            var dimensions = GetCollector(uiApplication, searchSettings, isByView: true)
                .WhereElementIsNotElementType()
                .OfCategory(BuiltInCategory.OST_Dimensions)
                .OfType<Dimension>();

            foreach (var dim in dimensions)
            {
                var fields = DimensionTextHelper.GetTextFields(dim);

                // One dimension can yield several results, one per matching field. The
                // deconstructed fieldName is a fresh variable on each pass, so each setter lambda
                // writes its own field.
                foreach (var (fieldName, fieldValue) in fields)
                {
                    if (string.IsNullOrEmpty(fieldValue))
                        continue;

                    var result = IsMatchSearchCriteria(fieldValue, searchSettings);
                    if (string.IsNullOrEmpty(result))
                        continue;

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

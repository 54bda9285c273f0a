/*
 * Yields a renamable result for each fill pattern element in the document whose name matches the
 * search settings, labelled by its plain name. The setter validates the new name before assigning
 * it, so a rejected name leaves the pattern unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ModPlusAPI;

namespace mibeBex.SearchScopes
{
    /// <inheritdoc/>
    public class FillPatternName : SearchScope
    {
        /// <inheritdoc/>
        public override string Name => "FillPatternName";

        /// <inheritdoc/>
        public override string DisplayName => Language.GetItem("fillPatternName");

        /// <inheritdoc />
        public override IEnumerable<SearchResultItem> Search(UIApplication uiApplication, SearchSettings searchSettings)
        {
            // OfClass filters inside the collector, and OfType then gives typed FillPatternElement
            // instances.
            foreach (var fillPattern in GetCollector(uiApplication, searchSettings, false)
                         .OfClass(typeof(FillPatternElement))
                         .OfType<FillPatternElement>())
            {
                var result = IsMatchSearchCriteria(fillPattern.Name, searchSettings);
                if (string.IsNullOrEmpty(result))
                    continue;

                yield return new SearchResultItems.ElementSearchResultItem(
                    fillPattern,
                    fillPattern.Name,
                    result,
                    DisplayName,
                    (element, newValue) =>
                    {
                        // If validation throws, the assignment below never runs.
                        RevitNameValidator.ThrowIfInvalid(newValue);
                        element.Name = newValue;
                    });
            }
        }
    }
}

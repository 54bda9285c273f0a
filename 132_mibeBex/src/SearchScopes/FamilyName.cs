/*
 * Yields a renamable result for each loadable family in the document whose name matches the search
 * settings. Each result shows the bare family name and renames the family through a setter that
 * validates the new name first.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ModPlusAPI;

namespace mibeBex.SearchScopes
{
    /// <inheritdoc/>
    public class FamilyName : SearchScope
    {
        /// <inheritdoc/>
        public override string Name => "FamilyName";

        /// <inheritdoc/>
        public override string DisplayName => Language.GetItem("ss6");

        /// <inheritdoc />
        public override IEnumerable<SearchResultItem> Search(UIApplication uiApplication, SearchSettings searchSettings)
        {
            foreach (var family in GetCollector(uiApplication, searchSettings, isByView: false)
                         .OfClass(typeof(Family))
                         .OfType<Family>()
                         .Where(f => f.IsInPlace == false))
            {
                var result = IsMatchSearchCriteria(family.Name, searchSettings);
                if (string.IsNullOrEmpty(result))
                    continue;

                yield return new SearchResultItems.ElementSearchResultItem(
                    family,
                    family.Name,
                    result,
                    DisplayName,
                    (element, newValue) =>
                    {
                        // If validation throws, Name is never assigned and the family keeps its
                        // old name.
                        RevitNameValidator.ThrowIfInvalid(newValue);
                        element.Name = newValue;
                    });
            }
        }
    }
}

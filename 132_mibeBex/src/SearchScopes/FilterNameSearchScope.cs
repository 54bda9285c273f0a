/*
 * Finds view filters (ParameterFilterElement) whose names match the search settings and yields a
 * result for each one, skipping unnamed filters. Renaming goes through ReplaceFilterName, which
 * ignores empty or unchanged names and validates any other name before assigning it.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ModPlusAPI;

namespace mibeBex.SearchScopes
{
    /// <inheritdoc/>
    public class FilterNameSearchScope : SearchScope
    {
        /// <inheritdoc/>
        public override string Name => "FilterNameSearchScope";

        /// <inheritdoc/>
        public override string DisplayName => Language.GetItem("ss29");

        /// <inheritdoc />
        public override IEnumerable<SearchResultItem> Search(UIApplication uiApplication, SearchSettings searchSettings)
        {
            // Cast cannot meet a foreign type here, because OfClass already restricts the
            // collector to ParameterFilterElement.
            var collector = GetCollector(uiApplication, searchSettings, isByView: false)
                .OfClass(typeof(ParameterFilterElement))
                .Cast<ParameterFilterElement>();

            foreach (var filterElement in collector)
            {
                if (string.IsNullOrEmpty(filterElement.Name))
                    continue;

                var searchResult = IsMatchSearchCriteria(filterElement.Name, searchSettings);
                // Only a null result skips the filter here.
                if (searchResult == null)
                    continue;

                yield return new SearchResultItems.FilterNameSearchResultItem(
                    filterElement,
                    filterElement.Name,
                    searchResult,
                    DisplayName,
                    filterElement,
                    ReplaceFilterName);
            }
        }

        /// <summary>
        /// Empty input returns early, and so does a name equal to the current one. A no-op edit
        /// therefore never reaches the validator or touches the element.
        /// </summary>
        private static void ReplaceFilterName(ParameterFilterElement filterElement, string newName)
        {
            if (!string.IsNullOrEmpty(newName) && filterElement.Name != newName)
            {
                RevitNameValidator.ThrowIfInvalid(newName);
                filterElement.Name = newName;
            }
        }
    }
}

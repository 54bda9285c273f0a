/*
 * Matches the Name of every non-type element in the document against the search settings and
 * yields a renamable result for each hit. The optional element filter from the settings narrows
 * the candidates first. Each result is labelled by BuildDisplayName, and its setter validates the
 * new name before assigning it.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using mibeBex.SearchResultItems;
using ModPlusAPI;

namespace mibeBex.SearchScopes
{
    /// <inheritdoc/>
    [RequiresParameterSettings]
    public class ElementSystemName : ParameterSearchScope
    {
        /// <inheritdoc/>
        public override string Name => "ElementSystemName";

        /// <inheritdoc/>
        public override string DisplayName => Language.GetItem("elementSystemName");

        /// <inheritdoc />
        public override IEnumerable<SearchResultItem> Search(UIApplication uiApplication, SearchSettings searchSettings)
        {
            // ToElements materializes the list, so the optional filter below can replace it with a
            // filtered copy.
            var elements = GetCollector(uiApplication, searchSettings, isByView: false)
                .WhereElementIsNotElementType()
                .ToElements();

            // The filter is applied only when it is set and not empty; otherwise every collected
            // element is tested.
            if (searchSettings.ElementApplyFilter is { } && !searchSettings.ElementApplyFilter.IsEmpty())
                elements = elements.Where(searchSettings.ElementApplyFilter.IsMatch).ToList();

            foreach (var elem in elements)
            {
                if (string.IsNullOrEmpty(elem.Name))
                    continue;

                var result = IsMatchSearchCriteria(elem.Name, searchSettings);
                if (string.IsNullOrEmpty(result))
                    continue;

                yield return new ElementSearchResultItem(
                    elem,
                    BuildDisplayName(elem),
                    result,
                    DisplayName,
                    (element, newValue) =>
                    {
                        // Validation runs before the assignment, so if it throws, the element
                        // keeps its old name.
                        RevitNameValidator.ThrowIfInvalid(newValue);
                        element.Name = newValue;
                    });
            }
        }

        private string BuildDisplayName(Element element)
        {
            // Elements without a category fall back to a localized placeholder. A wall might read
            // "Walls - Basic Wall (Id: 12345)".
            var categoryName = element.Category?.Name ?? Language.GetItem("unknownCategory");
            return $"{categoryName} - {element.Name} (Id: {element.Id})";
        }
    }
}

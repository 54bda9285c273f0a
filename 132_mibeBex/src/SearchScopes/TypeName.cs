/*
 * Matches the names of element types that are not FamilySymbol against the search settings and
 * yields a renamable result item for each hit. Each item is labelled by BuildName. Its callback
 * validates the new name through RevitNameValidator before assigning it, so the name is only
 * assigned after that check returns.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using ModPlusAPI;
using mibeBex.SearchResultItems;

namespace mibeBex.SearchScopes
{
    /// <summary>
    /// Search type name
    /// </summary>
    public class TypeName : SearchScope
    {
        /// <inheritdoc />
        public override string Name => "TypeName";

        /// <inheritdoc />
        public override string DisplayName => Language.GetItem("ss7");

        /// <inheritdoc />
        public override IEnumerable<SearchResultItem> Search(
            Autodesk.Revit.UI.UIApplication uiApplication,
            SearchSettings searchSettings)
        {
            // FamilySymbol instances are dropped by the final Where, so only the remaining
            // ElementType kinds are searched by name.
            var types =
                GetCollector(uiApplication, searchSettings, false)
                    .WhereElementIsElementType()
                    .OfClass(typeof(ElementType))
                    .OfType<ElementType>()
                    .Where(t => !(t is FamilySymbol));

            foreach (var elementType in types)
            {
                string result = IsMatchSearchCriteria(elementType.Name, searchSettings);
                if (string.IsNullOrEmpty(result))
                {
                    continue;
                }

                yield return new ElementSearchResultItem(
                    elementType,
                    BuildName(elementType),
                    result,
                    DisplayName,
                    (element, newValue) =>
                    {
                        RevitNameValidator.ThrowIfInvalid(newValue);
                        element.Name = newValue;
                    });
            }
        }

        private string BuildName(ElementType elementType)
        {
            string category = elementType.Category?.Name ?? string.Empty;

            // A type with no category gets a two-part label. For category "Walls", family "Basic
            // Wall" and type "Generic", the label is "Walls - Basic Wall - Generic".
            return string.IsNullOrEmpty(category) ?
                $"{elementType.FamilyName} - {elementType.Name}" :
                $"{category} - {elementType.FamilyName} - {elementType.Name}";
        }
    }
}

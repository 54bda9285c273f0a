/*
 * A search scope over assembly types. It collects element types of the assemblies category with
 * class AssemblyType and yields an ElementSearchResultItem for each one whose name meets the
 * search criteria. Each item carries a rename action that checks the new name before assigning it
 * to the element.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ModPlusAPI;
using mibeBex.SearchResultItems;

namespace mibeBex.SearchScopes
{
    public class AssemblyName : SearchScope
    {
        public override string Name => "AssemblyName";

        public override string DisplayName => Language.GetItem("ss8");

        public override IEnumerable<SearchResultItem> Search(UIApplication uiApplication, SearchSettings searchSettings)
        {
            var collector = GetCollector(uiApplication, searchSettings, false);

            var types = collector.WhereElementIsElementType()
                .OfCategory(BuiltInCategory.OST_Assemblies)
                .OfClass(typeof(AssemblyType));

            // The results are yielded lazily, so the collector is only walked as the caller
            // enumerates.
            foreach (var assemblyType in types.OfType<AssemblyType>())
            {
                var searchResultValue = IsMatchSearchCriteria(assemblyType.Name, searchSettings);
                // A null or empty result from IsMatchSearchCriteria means no match, so the type is
                // skipped.
                if (string.IsNullOrEmpty(searchResultValue))
                    continue;
                yield return new ElementSearchResultItem(assemblyType,
                    assemblyType.Name,
                    searchResultValue,
                    DisplayName,
                    (element, newValue) =>
                    {
                        // Throws before the assignment when the name contains a prohibited
                        // character, so the element keeps its old name.
                        RevitNameValidator.ThrowIfInvalid(newValue);
                        element.Name = newValue;
                    });
            }
        }
    }
}

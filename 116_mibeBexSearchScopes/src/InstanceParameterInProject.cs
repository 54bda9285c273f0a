/*
 * Finds string parameters on non-type elements, limited to elements that pass the element filter
 * and to parameters matching the configured parameter identifier, and yields one editable result
 * per hit. Results write back through the inherited ReplaceInParameter with the instance flag set,
 * so each replacement calls Set on that parameter directly.
 */
using System.Collections.Generic;
using System.Linq;
using ModPlusAPI;
using mibeBex.SearchResultItems;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;

namespace mibeBex.SearchScopes
{
	[RequiresParameterSettings]
	public class InstanceParameterInProject : ParameterSearchScope
	{
		public override string Name => "InstanceParameterInProject";
		public override string DisplayName => Language.GetItem("ss20");

		public override IEnumerable<SearchResultItem> Search(UIApplication uiApplication, SearchSettings searchSettings)
		{
			// When the element filter is empty, the iterator ends before collecting anything, so
			// this scope returns no results.
			if (searchSettings.ElementApplyFilter.IsEmpty())
				yield break;

			// Empty-value mode ignores the search criteria and keeps only parameters whose string
			// value is null or empty.
			if (searchSettings.SearchEmptyValues)
			{
				foreach (Element element in SearchScope.GetCollector(uiApplication, searchSettings, false)
					.WhereElementIsNotElementType()
					.Where(searchSettings.ElementApplyFilter.IsMatch))
					foreach (Parameter parameter in GetAllowableParameters(element, true)
						.Where(p => IsMatchParameter(p, searchSettings.ParameterIdentifier))
						.Where(p => string.IsNullOrEmpty(p.AsString())))
                    {
                        var displayName = $"{this.DisplayName}. {Language.GetItem("h16")} \"{parameter.Definition.Name}\"";
                        // Passing true with an invalid type id sends ReplaceInParameter down its
                        // instance branch, which skips the per-type bookkeeping.
                        yield return new ParameterSearchResultItem(element, Language.GetItem("emptyValue"), "|~S~||~E~|"/*add some signs that line is empty*/, displayName, parameter, true, ElementId.InvalidElementId, ReplaceInParameter);
					}
			}
			else
			{
				foreach (Element element in SearchScope.GetCollector(uiApplication, searchSettings, false)
					.WhereElementIsNotElementType()
					.Where(searchSettings.ElementApplyFilter.IsMatch))
					foreach (Parameter parameter in GetAllowableParameters(element, true)
						.Where(p => IsMatchParameter(p, searchSettings.ParameterIdentifier)))
                    {
                        // An empty result means the value failed the criteria.
                        var result = SearchScope.IsMatchSearchCriteria(parameter.AsString(), searchSettings);
                        if (string.IsNullOrEmpty(result))
                            continue;

                        var displayName = $"{this.DisplayName}. {Language.GetItem("h16")} \"{parameter.Definition.Name}\"";
                        yield return new ParameterSearchResultItem(element, parameter.AsString(), result, displayName, parameter, true, ElementId.InvalidElementId, ReplaceInParameter);
					}
			}
		}
	}
}

/*
 * Matches material names in the collected elements against the search criteria and yields a result
 * for each match. The result's replace action renames that material.
 */
using System.Collections.Generic;
using System.Linq;
using ModPlusAPI;
using mibeBex.SearchResultItems;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;

namespace mibeBex.SearchScopes
{
	public class MaterialName : SearchScope
	{
		public override string Name => "MaterialName";
		public override string DisplayName => Language.GetItem("ss23");

		public override IEnumerable<SearchResultItem> Search(UIApplication uiApplication, SearchSettings searchSettings)
		{
			foreach (Material material in SearchScope.GetCollector(uiApplication, searchSettings, false).OfClass(typeof(Material)).OfType<Material>())
			{
				var result = SearchScope.IsMatchSearchCriteria(material.Name, searchSettings);
				if (string.IsNullOrEmpty(result))
					continue;
				yield return new ElementSearchResultItem(
					material,
					material.Name,
					result,
					this.DisplayName,
					(element, newValue) =>
					{
						// Validation runs before assignment, so a rejected name throws and the
						// material keeps its old name.
						RevitNameValidator.ThrowIfInvalid(newValue);
						element.Name = newValue;
					});
			}
		}
	}
}

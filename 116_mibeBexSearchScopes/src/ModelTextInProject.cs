/*
 * Yields a result for each generic-model ModelText whose text meets the search criteria; the
 * replace action assigns the new value to its Text.
 */
using System.Collections.Generic;
using System.Linq;
using ModPlusAPI;
using mibeBex.SearchResultItems;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;

namespace mibeBex.SearchScopes
{
	public class ModelTextInProject : SearchScope
	{
		public override string Name => "ModelTextInProject";
		public override string DisplayName => Language.GetItem("ss13");

		public override IEnumerable<SearchResultItem> Search(UIApplication uiApplication, SearchSettings searchSettings)
		{
			// Non-type elements are narrowed to the generic model category, then OfType keeps only
			// ModelText instances.
			foreach (ModelText modelText in SearchScope.GetCollector(uiApplication, searchSettings, false)
				.WhereElementIsNotElementType()
				.OfCategory(BuiltInCategory.OST_GenericModel)
				.OfType<ModelText>())
			{
				var result = SearchScope.IsMatchSearchCriteria(modelText.Text, searchSettings);
				if (string.IsNullOrEmpty(result))
					continue;
				// The value shown is the Id string, for example "Id: 12345" for an element with Id
				// 12345.
				yield return new ElementSearchResultItem(modelText, $"Id: {modelText.Id}", result, this.DisplayName, (element, newValue) => (element as ModelText).Text = newValue);
			}
		}
	}
}

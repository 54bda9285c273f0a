/*
 * Yields a result for each generic-model ModelText element whose text meets the search criteria,
 * with a replace action that overwrites that text.
 */
using System.Collections.Generic;
using System.Linq;
using ModPlusAPI;
using mibeBex.SearchResultItems;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;

namespace mibeBex.SearchScopes
{
	public class ModelTextInCurrentView : SearchScope
	{
		public override string Name => "ModelTextInCurrentView";
		public override string DisplayName => Language.GetItem("ss12");
		public override IEnumerable<SearchResultItem> Search(UIApplication uiApplication, SearchSettings searchSettings)
		{
			// Passing true to GetCollector is the only difference from ModelTextInProject, which
			// passes false.
			foreach (ModelText modelText in SearchScope.GetCollector(uiApplication, searchSettings, true)
				.WhereElementIsNotElementType()
				.OfCategory(BuiltInCategory.OST_GenericModel)
				.OfType<ModelText>())
			{
				var result = SearchScope.IsMatchSearchCriteria(modelText.Text, searchSettings);
				if (string.IsNullOrEmpty(result))
					continue;
				// The item's value shows the element Id instead of the text, and the setter casts
				// the element back to ModelText.
				yield return new ElementSearchResultItem(modelText, $"Id: {modelText.Id}", result, this.DisplayName, (element, newValue) => (element as ModelText).Text = newValue);
			}
		}
	}
}

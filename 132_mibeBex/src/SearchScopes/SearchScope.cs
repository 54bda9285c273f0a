/*
 * Base for every search scope. Each subclass supplies a Name key, a display name and a Search
 * method that yields result items. The selection state is stored in the user config under section
 * "mibeBex", keyed by Name, so it survives between sessions and depends on Name being unique.
 * GetCollector gives subclasses their element set, and IsMatchSearchCriteria hands matching to a
 * strategy built from the settings.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ModPlusAPI;
using ModPlusAPI.Mvvm;
using SearchAndReplaceCore.ReplacementStrategies;

namespace mibeBex.SearchScopes
{
    public abstract class SearchScope : ObservableObject
    {
        public abstract string Name { get; }

        public abstract string DisplayName { get; }

        public bool IsSelected
        {
            // A missing or unparsable stored value reads as false.
            get => bool.TryParse(UserConfigFile.GetValue("mibeBex", Name), out var b) && b;
            set
            {
                // The value is saved first, then a change notification is raised so that bound UI
                // re-reads IsSelected.
                UserConfigFile.SetValue("mibeBex", Name, value.ToString(), true);
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        public abstract IEnumerable<SearchResultItem> Search(UIApplication uiApplication, SearchSettings searchSettings);

        protected static FilteredElementCollector GetCollector(UIApplication uiApplication, SearchSettings searchSettings, bool isByView = false)
        {
            var doc = uiApplication.ActiveUIDocument.Document;

            if (searchSettings.SearchInSelectedElements)
            {
                // InvalidElementId is seeded so the id set handed to the collector is never empty,
                // even when nothing is selected.
                var selectedElements = new HashSet<ElementId> { ElementId.InvalidElementId };
                foreach (var elementId in uiApplication.ActiveUIDocument.Selection.GetElementIds())
                {
                    var element = doc.GetElement(elementId);
                    if (element != null)
                    {
                        // The family of a selected instance and the type of any selected element
                        // join the set, so scopes that search families or types also find them.
                        // Selecting one door instance adds its id, its type id and its family id.
                        if (element is FamilyInstance familyInstance)
                            selectedElements.Add(familyInstance.Symbol.Family.Id);

                        var typeId = element.GetTypeId();
                        // An element with no type returns InvalidElementId here, which the set
                        // already holds.
                        if (typeId != null)
                            selectedElements.Add(typeId);
                    }

                    selectedElements.Add(elementId);
                }

                return new FilteredElementCollector(doc, selectedElements);
            }

            // With isByView, only elements in the active graphical view are collected; otherwise
            // the whole document is used.
            return isByView ?
                new FilteredElementCollector(doc, uiApplication.ActiveUIDocument.ActiveGraphicalView.Id) :
                new FilteredElementCollector(doc);
        }

        protected static string IsMatchSearchCriteria(string value, SearchSettings searchSettings)
        {
            return IsMatchSearchCriteria(value, searchSettings, out _);
        }

        protected static string IsMatchSearchCriteria(string value, SearchSettings searchSettings, out List<Match> matches)
        {
            // A new strategy is created on every call, that is, for each value tested.
            var strategy = FindAndReplacementStrategyFactory.CreateStrategy(searchSettings);
            return strategy.IsMatch(value, searchSettings, out matches);
        }
    }
}

/*
 * Searches user workset names in a workshared document and yields one item per match, optionally
 * limited to worksets that hold the selected elements. Each item keeps the document and the
 * workset's integer id rather than the Workset object. ReplaceWorksetName uses that id to look the
 * workset up again, check it, and rename it through the workset table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ModPlusAPI;
// ReSharper disable AnonymousMethodArgumentIsNeverUsed.Local
namespace mibeBex.SearchScopes
{
    /// <summary>
    /// Workset name
    /// </summary>
    public class WorksetName : SearchScope
    {
        /// <inheritdoc />
        public override string Name => "WorksetName";
        /// <inheritdoc />
        public override string DisplayName => Language.GetItem("worksetName");

        /// <inheritdoc />
        public override IEnumerable<SearchResultItem> Search(UIApplication uiApplication, SearchSettings searchSettings)
        {
            var doc = uiApplication.ActiveUIDocument.Document;
            // A document without worksharing yields nothing. Because the method is an iterator,
            // this check runs on the first enumeration, not when the method is called.
            if (!doc.IsWorkshared)
                yield break;

            HashSet<int>? selectedWorksetIds = null;
            if (searchSettings.SearchInSelectedElements)
            {
                // Selected ids that no longer resolve to an element are dropped, and the set holds
                // each workset id once. With nothing selected the set is empty but not null, so
                // every workset is then skipped.
                selectedWorksetIds = new HashSet<int>(
                    uiApplication.ActiveUIDocument.Selection
                        .GetElementIds()
                        .Select(elementId => doc.GetElement(elementId))
                        .Where(element => element != null)
                        .Select(element => element.WorksetId.IntegerValue));
            }

            using var collector = new FilteredWorksetCollector(doc).OfKind(WorksetKind.UserWorkset);
            foreach (var workset in collector)
            {
                if (selectedWorksetIds != null && !selectedWorksetIds.Contains(workset.Id.IntegerValue))
                    continue;

                var searchResultValue = SearchScope.IsMatchSearchCriteria(workset.Name, searchSettings);
                if (string.IsNullOrEmpty(searchResultValue))
                    continue;

                yield return new SearchResultItems.WorksetSearchResultItem(
                    doc,
                    workset.Id.IntegerValue,
                    workset.Name,
                    searchResultValue,
                    DisplayName,
                    ReplaceWorksetName);
            }
        }

        private static void ReplaceWorksetName(Document doc, int worksetIdValue, string newName)
        {
            // A null or empty new name leaves the workset unchanged without raising an error.
            if (string.IsNullOrEmpty(newName))
                return;

            RevitNameValidator.ThrowIfInvalid(newName);

            var worksetId = new WorksetId(worksetIdValue);
            using var worksetTable = doc.GetWorksetTable();
            var workset = worksetTable.GetWorkset(worksetId);
            if (workset == null || !workset.IsValidObject)
                return;

            // The comparison ignores case, so a case-only change such as Level 1 to LEVEL 1 counts
            // as no change and is skipped.
            if (string.Equals(workset.Name, newName, StringComparison.OrdinalIgnoreCase))
                return;

            // A workset that cannot be edited, or a name already in use, raises
            // InvalidOperationException with a localized message instead of renaming.
            if (!workset.IsEditable)
            {
                throw new InvalidOperationException(
                    string.Format(Language.GetItem("worksetNotEditableMessage"), workset.Name));
            }

            if (!WorksetTable.IsWorksetNameUnique(doc, newName))
            {
                throw new InvalidOperationException(
                    string.Format(Language.GetItem("worksetNameExistsMessage"), newName));
            }

            WorksetTable.RenameWorkset(doc, worksetId, newName);
        }
    }
}

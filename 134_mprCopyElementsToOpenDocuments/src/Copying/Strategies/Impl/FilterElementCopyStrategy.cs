/*
 * Copies view filters into the target document one at a time: CopyBatch sends each item to the
 * base Copy, which reaches CopyInner with the filter. A filter whose name is already in the target
 * goes through CheckNeedReplace with the filters duplicate setting. A duplicate that is kept ends
 * that filter with SkippedException. A duplicate that is replaced is renamed to a GUID, the source
 * filter is copied under its own name, and FilterCopyHelper then puts the new filter id in place
 * of the old one in views.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using mprCopyElementsToOpenDocuments.Helpers;
using mprCopyElementsToOpenDocuments.Models;
using ModPlusAPI;

namespace mprCopyElementsToOpenDocuments.Copying.Strategies.Impl
{
    /// <summary>
    /// Стратегия копирования фильтров. Имя фильтра в документе уникально (без учета регистра): имеющийся фильтр
    /// заменяется копией на всех видах и шаблонах или остается, а копирование пропускается
    /// </summary>
    public class FilterElementCopyStrategy : CopyStrategyBase<FilterElement>
    {
        /// <inheritdoc />
        public override void CopyBatch(
            RevitDocument originalDocument,
            RevitDocument targetDocument,
            IEnumerable<(BrowserItem BrowserItem, Element Element)> elements,
            CopyPasteOptions copyPasteOptions,
            TabSettings settings)
        {
            foreach (var element in elements)
            {
                Copy(originalDocument, targetDocument, element, copyPasteOptions, settings);
            }
        }

        /// <inheritdoc />
        protected override void CopyInner(
            RevitDocument originalDocument,
            RevitDocument targetDocument,
            FilterElement filter,
            CopyPasteOptions copyPasteOptions,
            TabSettings settings)
        {
            // The name match ignores case, so a target filter named "Walls" counts as a duplicate
            // of a source filter named "WALLS".
            var existing = new FilteredElementCollector(targetDocument.Document)
                .OfClass(typeof(FilterElement))
                .FirstOrDefault(f => string.Equals(f.Name, filter.Name, StringComparison.OrdinalIgnoreCase));
            var needReplace = CheckNeedReplace(
                () => existing != null,
                settings.FiltersDuplicateAction,
                string.Format(Language.GetItem("m71"), filter.Name, Environment.NewLine));
            // Keeping the duplicate stops only this filter; the other items in the batch still go
            // through Copy.
            if (existing != null && !needReplace)
                throw new SkippedException();

            // The existing filter frees the name for the copy
            if (existing != null)
                existing.Name = Guid.NewGuid().ToString();

            var newFilterId = FilterCopyHelper.CopyFilter(
                originalDocument.Document, filter.Id, filter.Name, targetDocument.Document, copyPasteOptions);
            // An invalid id means the helper made no copy; the exception message is the filter
            // name.
            if (newFilterId == ElementId.InvalidElementId)
                throw new InvalidOperationException(filter.Name);

            if (existing != null)
            {
                // This runs only when a filter was replaced; the one-entry map sends the old
                // filter's id to the new one.
                FilterCopyHelper.ReplaceFiltersInViews(
                    targetDocument.Document, new Dictionary<ElementId, ElementId> { { existing.Id, newFilterId } });
            }
        }
    }
}

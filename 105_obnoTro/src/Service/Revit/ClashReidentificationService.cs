/*
 * Re-runs element identification for clash results after Revit model changes, then tells each
 * result that its clash objects changed. ReidentifyAll refreshes links and processes every result.
 * ReidentifyAffected processes only results with a clash object that points at a changed element.
 * It matches either by link reference (resolved document plus element id) or by stored unique id
 * plus document path. The DocumentResolver supplies the host document and decides when two
 * documents count as the same.
 */
namespace obnoTro.Service.Revit
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Model;

    public class ClashReidentificationService
    {
        private readonly DocumentResolver _documentResolver;

        public ClashReidentificationService(DocumentResolver documentResolver)
        {
            _documentResolver = documentResolver;
        }

        /// <summary>
        /// UpdateLinks runs once, before any result is processed. A null result list still updates
        /// links but reidentifies nothing.
        /// </summary>
        public void ReidentifyAll(IdentificationService identificationService, IEnumerable<ClashResult> clashResults)
        {
            if (identificationService == null)
                return;

            identificationService.UpdateLinks();
            foreach (var clashResult in clashResults ?? Array.Empty<ClashResult>())
            {
                identificationService.FindElementsInDocument(clashResult);
                clashResult.NotifyClashObjectsChanged();
            }
        }

        public void ReidentifyAffected(
            IdentificationService identificationService,
            IEnumerable<ClashResult> clashResults,
            Document changedDocument,
            IEnumerable<ElementId> changedIds)
        {
            if (identificationService == null || changedDocument == null || changedIds == null)
                return;

            // A HashSet passed by the caller is reused without copying; any other sequence is
            // copied, which collapses duplicates. An empty set stops the method early.
            var changedIdSet = changedIds as HashSet<ElementId> ?? new HashSet<ElementId>(changedIds);
            if (changedIdSet.Count == 0)
                return;

            // Unique ids of the changed elements, compared ignoring case, let references that
            // store only a UniqueId be matched. An id whose element can't be fetched (null, or
            // GetElement throws) adds no unique id. It stays in changedIdSet, so it can still
            // match by raw id through a link reference.
            var changedUniqueIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var id in changedIdSet)
            {
                Element element;
                try
                {
                    element = changedDocument.GetElement(id);
                }
                catch
                {
                    continue;
                }

                if (!string.IsNullOrEmpty(element?.UniqueId))
                    changedUniqueIds.Add(element.UniqueId);
            }

            // A result counts as affected when any of its clash objects matches. Affected results
            // are gathered into a list first, so the query is complete before any result is
            // reidentified.
            var affected = (clashResults ?? Array.Empty<ClashResult>())
                .Where(cr => cr.ClashObjects.Any(co => IsClashObjectAffectedBy(
                    co,
                    changedDocument,
                    changedIdSet,
                    changedUniqueIds)))
                .ToList();

            foreach (var clashResult in affected)
            {
                identificationService.FindElementsInDocument(clashResult);
                clashResult.NotifyClashObjectsChanged();
            }
        }

        /// <summary>
        /// Runs two independent checks, link references first and then found-element references;
        /// the first match returns true.
        /// </summary>
        private bool IsClashObjectAffectedBy(
            ClashObject clashObject,
            Document changedDocument,
            HashSet<ElementId> changedIds,
            HashSet<string> changedUniqueIds)
        {
            foreach (var linkRef in clashObject.LinkElementIds)
            {
                // A null or invalid link instance id resolves to the host document. The resolved
                // document must be the changed document, so an edit in one linked file doesn't
                // flag references into another. The id tested is LinkedElementId when it is valid,
                // otherwise HostElementId.
                var resolvedDocument = _documentResolver.ResolveDocument(linkRef.LinkInstanceId);
                if (resolvedDocument != null &&
                    _documentResolver.IsSameDocument(resolvedDocument, changedDocument) &&
                    changedIds.Contains(linkRef.LinkedElementId != ElementId.InvalidElementId
                        ? linkRef.LinkedElementId
                        : linkRef.HostElementId))
                {
                    return true;
                }
            }

            var changedPath = changedDocument.PathName ?? string.Empty;
            foreach (var foundRef in clashObject.FoundElementRefs ?? new List<FoundElementRef>())
            {
                if (foundRef == null || string.IsNullOrEmpty(foundRef.UniqueId))
                    continue;

                // An empty DocumentPath means the reference belongs to the host document.
                // Otherwise the stored path is compared, ignoring case, with the changed
                // document's path, which is empty when PathName is null.
                var sameDocument = string.IsNullOrEmpty(foundRef.DocumentPath)
                    ? _documentResolver.IsSameDocument(_documentResolver.HostDocument, changedDocument)
                    : string.Equals(foundRef.DocumentPath, changedPath, StringComparison.OrdinalIgnoreCase);

                if (!sameDocument)
                    continue;

                if (changedUniqueIds.Contains(foundRef.UniqueId))
                    return true;
            }

            return false;
        }
    }
}

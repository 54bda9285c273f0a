/*
 * Offers link operations on a document that callers never pass, unlike the handler interface, so
 * the implementation holds it. Bulk actions on many items return a BulkOperationResult, and
 * per-link workset changes return an OperationResult. Adding accepts either plain file paths or
 * LinkAddItem entries, and both forms share one LinkOptions.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using obmeRio.Handlers;
using obmeRio.Models;

namespace obmeRio.Services
{
    public interface ILinkOperationsService
    {
        IEnumerable<LinkItem> CollectLinks();

        BulkOperationResult AddLinks(IEnumerable<string> filePaths, LinkOptions options);

        BulkOperationResult AddLinks(IEnumerable<LinkAddItem> items, LinkOptions options);

        BulkOperationResult DeleteLinks(IEnumerable<LinkItem> items);

        BulkOperationResult LoadLinks(IEnumerable<LinkItem> items);

        BulkOperationResult UnloadLinks(IEnumerable<LinkItem> items);

        BulkOperationResult UnloadLinksLocally(IEnumerable<LinkItem> items);

        BulkOperationResult ReloadLinks(IEnumerable<LinkItem> items);

        /// <summary>
        /// Each update pairs a link with its replacement path.
        /// </summary>
        BulkOperationResult UpdatePaths(IEnumerable<(LinkItem Item, string NewPath)> updates);

        OperationResult ChangeTypeWorkset(LinkItem item, WorksetId newWorksetId);

        OperationResult ChangeInstanceWorkset(LinkItem item, WorksetId newWorksetId);

        void RefreshLinkWorksetData(LinkItem item);

        IReadOnlyList<LinkWorksetItem> GetLinkWorksets(LinkItem item);

        OperationResult ApplyLinkWorksets(LinkItem item, IReadOnlyCollection<WorksetId> openWorksetIds);
    }
}

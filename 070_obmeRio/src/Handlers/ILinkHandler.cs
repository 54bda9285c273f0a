/*
 * Defines a per-kind link handler for a Revit document: CanHandle decides whether a handler owns a
 * given LinkItem, so a caller can pick the right handler before collecting, adding or changing
 * links. The Try operations report success as a bool, and the workset members read and set which
 * link worksets are open.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using obmeRio.Models;

namespace obmeRio.Handlers
{
    public interface ILinkHandler
    {
        bool CanHandle(LinkItem item);

        IEnumerable<LinkItem> CollectLinks(Document document);

        void Add(Document document, string filePath, LinkOptions options);

        bool TryDelete(Document document, LinkItem item);

        bool TryLoad(Document document, LinkItem item);

        bool TryUnload(Document document, LinkItem item);

        bool TryUnloadLocally(Document document, LinkItem item);
        
        bool TryReload(Document document, LinkItem item);
        
        bool TryUpdatePath(Document document, LinkItem item, string newPath);

        IReadOnlyList<LinkWorksetItem> CollectLinkWorksets(Document document, LinkItem item);

        bool TryApplyLinkWorksets(Document document, LinkItem item, IReadOnlyCollection<WorksetId> openWorksetIds);
    }
}

/*
 * Gives the link handlers a common base that implements ILinkHandler. Subclasses must supply every
 * link operation. The workset features default to doing nothing, with an empty list and false,
 * unless a subclass overrides them. A shared helper reports the one workset common to a set of
 * placed instances.
 */
namespace obmeRio.Handlers
{
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Models;

    public abstract class LinkHandlerBase : ILinkHandler
    {
        public abstract bool CanHandle(LinkItem item);

        public abstract IEnumerable<LinkItem> CollectLinks(Document document);

        public abstract void Add(Document document, string filePath, LinkOptions options);

        public abstract bool TryDelete(Document document, LinkItem item);

        public abstract bool TryLoad(Document document, LinkItem item);

        public abstract bool TryUnload(Document document, LinkItem item);

        public abstract bool TryUnloadLocally(Document document, LinkItem item);

        public abstract bool TryReload(Document document, LinkItem item);

        public abstract bool TryUpdatePath(Document document, LinkItem item, string newPath);

        /// <summary>
        /// The default reports no worksets inside the link, and Array.Empty avoids a new allocation
        /// on each call.
        /// </summary>
        public virtual IReadOnlyList<LinkWorksetItem> CollectLinkWorksets(Document document, LinkItem item)
        {
            return System.Array.Empty<LinkWorksetItem>();
        }

        /// <summary>
        /// Returning false tells the caller that no workset settings were applied.
        /// </summary>
        public virtual bool TryApplyLinkWorksets(Document document, LinkItem item, IReadOnlyCollection<WorksetId> openWorksetIds)
        {
            return false;
        }

        /// <summary>
        /// For instances on worksets 3, 3, 3 it returns 3. For 3, 3, 7 it returns InvalidWorksetId,
        /// and it does the same for no instances. The input is enumerated once into a list.
        /// </summary>
        protected static WorksetId GetCommonInstanceWorksetId(IEnumerable<Instance> instances)
        {
            var instanceList = instances.ToList();
            if (instanceList.Count == 0)
            {
                return WorksetId.InvalidWorksetId;
            }
            var firstId = instanceList.First().WorksetId;
            return instanceList.All(i => Equals(i.WorksetId, firstId)) ? firstId : WorksetId.InvalidWorksetId;
        }
    }
}

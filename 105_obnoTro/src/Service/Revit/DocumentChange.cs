/*
 * Event payload for one Revit document-changed notification: the document, whether it is the host
 * or a linked model, and its added, modified and deleted element ids copied into lists.
 */
namespace obnoTro.Service.Revit
{
    using Autodesk.Revit.DB;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class DocumentChange : EventArgs
    {
        public DocumentChange(
            Document document,
            bool isHostDocument,
            bool isLinkedDocument,
            IEnumerable<ElementId> added,
            IEnumerable<ElementId> modified,
            IEnumerable<ElementId> deleted)
        {
            Document = document;
            IsHostDocument = isHostDocument;
            IsLinkedDocument = isLinkedDocument;
            // Null inputs become empty lists, so consumers can enumerate every list without null
            // checks.
            Added = added?.ToList() ?? new List<ElementId>();
            Modified = modified?.ToList() ?? new List<ElementId>();
            Deleted = deleted?.ToList() ?? new List<ElementId>();
            // Both combined lists are built once, here. ChangedIds holds added ids, then modified
            // ids, then deleted ids; an id present in two inputs appears twice.
            AddedOrModified = Added.Concat(Modified).ToList();
            ChangedIds = Added.Concat(Modified).Concat(Deleted).ToList();
        }

        public Document Document { get; }

        public bool IsHostDocument { get; }

        public bool IsLinkedDocument { get; }

        public IReadOnlyList<ElementId> Added { get; }

        public IReadOnlyList<ElementId> Modified { get; }

        public IReadOnlyList<ElementId> Deleted { get; }

        public IReadOnlyList<ElementId> AddedOrModified { get; }

        public IReadOnlyList<ElementId> ChangedIds { get; }
    }
}

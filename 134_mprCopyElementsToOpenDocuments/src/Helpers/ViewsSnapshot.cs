/*
 * Holds an active view id and a set of open view ids. The constructor stores the given set
 * instance as-is, and the properties are get-only.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace mprCopyElementsToOpenDocuments.Helpers
{
    /// <summary>
    /// Offline snapshot of active and open views.
    /// </summary>
    public sealed class ViewsSnapshot
    {
        public ViewsSnapshot(ElementId activeViewId, HashSet<ElementId> openViewIds)
        {
            ActiveViewId = activeViewId;
            OpenViewIds = openViewIds;
        }

        public ElementId ActiveViewId { get; }

        public HashSet<ElementId> OpenViewIds { get; }
    }
}

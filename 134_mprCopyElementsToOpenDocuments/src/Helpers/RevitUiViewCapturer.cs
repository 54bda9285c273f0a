/*
 * Records which views are open and which one is active, then later reactivates that view and
 * closes any view opened since. Capture should be called before the operation that may open views,
 * and RestoreAndCloseNewViews after it with the returned ViewsSnapshot.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using mprCopyElementsToOpenDocuments.Helpers;

namespace mprCopyElementsToOpenDocuments.Helpers
{
    /// <summary>
    /// Снимает множество открытых видов и закрывает новые после операции (на главном потоке).
    /// </summary>
    public static class RevitUiViewCapturer
    {
        public static ViewsSnapshot Capture(UIDocument uiDoc)
        {
            var views = uiDoc.GetOpenUIViews();
            // If no open views are reported, the set is empty, so on restore every open view
            // counts as new.
            var ids = views?.Select(v => v.ViewId).ToHashSet() ?? new HashSet<ElementId>();
            return new ViewsSnapshot(uiDoc.ActiveView?.Id ?? ElementId.InvalidElementId, ids);
        }

        public static void RestoreAndCloseNewViews(UIDocument uiDoc, ViewsSnapshot snapshot)
        {
            if (uiDoc == null)
            {
                return;
            }

            var doc = uiDoc.Document;
            // A null document also returns here, as does one that is read-only or has an open
            // transaction.
            if (doc is not { IsModifiable: false, IsReadOnly: false })
            {
                return;
            }

            var views = uiDoc.GetOpenUIViews();

            if (uiDoc.ActiveView?.Id != snapshot.ActiveViewId)
            {
                try
                {
                    // Reactivation only happens if the recorded id still resolves to a View.
                    if (doc.GetElement(snapshot.ActiveViewId) is View v)
                    {
                        uiDoc.ActiveView = v;
                    }
                }
                catch
                {
                    // ignore
                }
            }

            if (views == null)
            {
                return;
            }

            foreach (var uiView in views)
            {
                if (snapshot.OpenViewIds.Contains(uiView.ViewId))
                {
                    continue;
                }

                // The view that is active now stays open even if it was not in the snapshot.
                if (uiDoc.ActiveView?.Id != null && uiView.ViewId == uiDoc.ActiveView.Id)
                {
                    continue;
                }

                uiView.Close();
            }
        }
    }
}

/*
 * Tracks graphic overrides applied to elements in the active graphical view of the active Revit
 * document, so that a second toggle or a final restore can put back each element's original
 * overrides. Toggle decides on each call whether to colorize or to reset. Colorizing stores the
 * overrides read before coloring in a cache keyed by document hash code, view id and element id.
 * Resetting writes those saved overrides back and drops the cache entries. RestoreAll walks the
 * whole cache grouped by document, restoring in one transaction per document, then empties it,
 * while Forget drops entries without touching the model.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using System.Linq;
using Autodesk.Revit.UI;
using RenbeRia;
using RenbeRia.Enums;
using RenbeRia.Utils;
using ModPlusAPI;

namespace mprWarningViewer.Services
{
    public class ColorizeService
    {
        private readonly Settings _userSettings;
        /// <summary>
        /// Holds the elements this service has colorized, with their original overrides. The
        /// presence of a key is what IsColorized reports and what Toggle uses to choose between
        /// colorizing and resetting.
        /// </summary>
        private readonly Dictionary<(int DocumentHashCode, ElementId ViewId, ElementId ElementId), OverriddenElementData> _cache =
            new Dictionary<(int DocumentHashCode, ElementId ViewId, ElementId ElementId), OverriddenElementData>();

        public ColorizeService(Settings userSettings)
        {
            _userSettings = userSettings;
        }

        public event EventHandler StateChanged;

        /// <summary>
        /// Returns false when both line and surface colorizing are off, since ColorizeElements
        /// would then change nothing. Otherwise it is true only for a valid active graphical view
        /// that allows graphics overrides.
        /// </summary>
        public bool IsColorizeAvailable
        {
            get
            {
                if (!_userSettings.ColorizeLine && !_userSettings.ColorizeSurface)
                    return false;

                var viewToColorize = GetActiveGraphicalView();
                return viewToColorize != null && viewToColorize.AreGraphicsOverridesAllowed();
            }
        }

        /// <summary>
        /// Looks up the key for the active document and view, so an element colorized in a
        /// different view reports false here.
        /// </summary>
        public bool IsColorized(ElementId elementId)
        {
            if (elementId == null)
                return false;

            var document = GetActiveDocument();
            var viewToColorize = GetActiveGraphicalView();
            if (document == null || viewToColorize == null)
                return false;

            return _cache.ContainsKey(GetKey(document, viewToColorize.Id, elementId));
        }

        public void Toggle(IEnumerable<ElementId> elementIds)
        {
            var document = GetActiveDocument();
            var viewToColorize = GetActiveGraphicalView();
            if (document == null || viewToColorize == null || !viewToColorize.AreGraphicsOverridesAllowed())
                return;

            // Nulls and duplicate ids are dropped first, so each element is handled once per call.
            var elementIdList = elementIds?
                .Where(id => id != null)
                .Distinct()
                .ToList();
            
            if (elementIdList == null || elementIdList.Count == 0)
                return;

            // Only ids without a cache entry are colorized, and the selection is reset only when
            // every id is already cached. Example: with three ids of which two are cached, the one
            // uncached id is colored and the other two stay colored; a second toggle then resets
            // all three.
            var elementsToColorize = elementIdList
                .Where(id => !_cache.ContainsKey(GetKey(document, viewToColorize.Id, id)))
                .ToList();

            if (elementsToColorize.Count == 0)
            {
                ResetElements(document, viewToColorize, elementIdList);
            }
            else
            {
                ColorizeElements(document, viewToColorize, elementsToColorize);
            }

            // Raised after a colorize or reset pass; the early returns above skip it.
            StateChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// RestoreDocument skips invalid or linked documents, but the cache is cleared regardless,
        /// so their entries are dropped without being restored.
        /// </summary>
        public void RestoreAll()
        {
            foreach (var documentGroup in _cache.Values.GroupBy(data => data.Document))
            {
                RestoreDocument(documentGroup.Key, documentGroup);
            }

            _cache.Clear();
        }

        /// <summary>
        /// Removes the element's entries for every view of the document and leaves the view
        /// overrides as they currently are.
        /// </summary>
        public void Forget(Document document, ElementId elementId)
        {
            if (document == null || elementId == null)
                return;

            var documentHashCode = document.GetHashCode();
            var keysToRemove = _cache.Keys
                .Where(key => key.DocumentHashCode == documentHashCode && Equals(key.ElementId, elementId))
                .ToList();

            foreach (var key in keysToRemove)
            {
                _cache.Remove(key);
            }
        }

        /// <summary>
        /// One transaction covers all entries of the document. Entries whose view or element no
        /// longer resolves are skipped, and a failure on one element does not stop the rest. Any
        /// other exception, including from starting or committing the transaction, is swallowed and
        /// nothing is reported.
        /// </summary>
        private static void RestoreDocument(Document document, IEnumerable<OverriddenElementData> data)
        {
            if (document == null || !document.IsValidObject || document.IsLinked)
                return;

            try
            {
                using (var t = new Transaction(document, Language.GetItem("t2")))
                {
                    t.Start();

                    foreach (var x in data)
                    {
                        if (document.GetElement(x.ViewId) is not Autodesk.Revit.DB.View view ||
                            document.GetElement(x.ElementId) == null)
                        {
                            continue;
                        }

                        try
                        {
                            view.SetElementOverrides(x.ElementId, x.OriginOgs);
                        }
                        catch (Exception)
                        {
                            // ignored
                        }
                    }

                    t.Commit();
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// Returns null when there is no UI application or active document, or when the document is
        /// no longer valid; callers treat null as nothing to do.
        /// </summary>
        private static Document GetActiveDocument()
        {
            var document = ModPlus.UiApplication?.ActiveUIDocument?.Document;
            return document is { IsValidObject: true } ? document : null;
        }

        /// <summary>
        /// Reading ActiveGraphicalView can throw, so any exception yields null, as does an invalid
        /// view.
        /// </summary>
        private static Autodesk.Revit.DB.View GetActiveGraphicalView()
        {
            var uiDocument = ModPlus.UiApplication?.ActiveUIDocument;
            if (uiDocument?.Document == null || !uiDocument.Document.IsValidObject)
                return null;

            try
            {
                var view = uiDocument.ActiveGraphicalView;
                return view is { IsValidObject: true } ? view : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The key uses the document's hash code rather than the document itself, so lookups rely
        /// on GetHashCode staying the same for a given Document instance.
        /// </summary>
        private static (int DocumentHashCode, ElementId ViewId, ElementId ElementId) GetKey(
            Document document,
            ElementId viewId,
            ElementId elementId)
        {
            return (document.GetHashCode(), viewId, elementId);
        }

        /// <summary>
        /// Both colors are converted once, before the loop. The original overrides are read before
        /// Colorize changes them. If colorizing throws, no cache entry is written, so that element
        /// is neither reported as colorized nor restored later.
        /// </summary>
        private void ColorizeElements(Document document, Autodesk.Revit.DB.View view, IEnumerable<ElementId> elementIds)
        {
            var colorizeLine = _userSettings.ColorizeLine;
            var colorizeSurface = _userSettings.ColorizeSurface;
            if (!colorizeLine && !colorizeSurface)
                return;

            var lineColor = _userSettings.ColorLine.ToRevitColor();
            var surfaceColor = _userSettings.ColorSurface.ToRevitColor();

            using (var t = new Transaction(document, Language.GetItem("t7")))
            {
                t.Start();

                foreach (var elementId in elementIds)
                {
                    var element = document.GetElement(elementId);
                    if (element is not { IsValidObject: true })
                        continue;

                    var originalOgs = view.GetElementOverrides(elementId);

                    try
                    {
                        if (colorizeLine)
                            element.Colorize(view, ColorizeZone.Edges, lineColor);

                        if (colorizeSurface)
                            element.Colorize(view, ColorizeZone.Surfaces, surfaceColor);
                    }
                    catch (Exception)
                    {
                        continue;
                    }

                    // Assigns through the indexer, so an existing key is overwritten with the
                    // overrides just read.
                    _cache[GetKey(document, view.Id, elementId)] =
                        new OverriddenElementData(document, view.Id, elementId, originalOgs);
                }

                t.Commit();
            }
        }

        /// <summary>
        /// Ids without a cache entry are skipped. Overrides are written back only if the element
        /// still exists, but the entry is removed in every case, including when SetElementOverrides
        /// throws.
        /// </summary>
        private void ResetElements(Document document, Autodesk.Revit.DB.View view, IEnumerable<ElementId> elementIds)
        {
            using (var t = new Transaction(document, Language.GetItem("t2")))
            {
                t.Start();

                foreach (var elementId in elementIds)
                {
                    var key = GetKey(document, view.Id, elementId);
                    if (!_cache.TryGetValue(key, out var overriddenElementData))
                        continue;

                    if (document.GetElement(elementId) != null)
                    {
                        try
                        {
                            view.SetElementOverrides(elementId, overriddenElementData.OriginOgs);
                        }
                        catch (Exception)
                        {
                            // ignored
                        }
                    }

                    _cache.Remove(key);
                }

                t.Commit();
            }
        }
    }
}

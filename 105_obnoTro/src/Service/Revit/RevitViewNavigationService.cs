/*
 * Drives Revit views during clash review. Selecting, localising and isolating are handed to a
 * ViewProcessingService built for the same document. ActivateAndZoom switches to a 3D view and
 * zooms it to fit. Revit applies a requested view change later, not at once, so the zoom after a
 * switch is put off to the next Idling event.
 */
namespace obnoTro.Service.Revit
{
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using Autodesk.Revit.UI.Events;
    using RenbeRia;
    using Model;
    using System;
    using System.Linq;

    public class RevitViewNavigationService
    {
        private readonly Document _doc;
        private readonly ViewProcessingService _viewProcessingService;

        public RevitViewNavigationService(Document doc)
        {
            _doc = doc;
            _viewProcessingService = new ViewProcessingService(doc);
        }

        public void SelectClashElements(ClashObject clashObject)
        {
            _viewProcessingService.SelectClashElements(clashObject);
        }

        public void LocaliseOnView(ClashResult clashResult, View3D view3D)
        {
            _viewProcessingService.LocaliseOnView(clashResult, view3D);
        }

        public void IsolateOnView(ClashResult clashResult, View3D view3D, bool isIsolatedState)
        {
            _viewProcessingService.IsolateOnView(clashResult, view3D, isIsolatedState);
        }

        public void ActivateAndZoom(View3DWrapper view3DWrapper)
        {
            // Nothing happens unless the wrapper supplies both a view and its id. Any exception
            // thrown inside this block is swallowed.
            try
            {
                var uiDoc = ModPlus.UiApplication.ActiveUIDocument;
                var target3D = view3DWrapper?.View3D;
                var targetViewId = view3DWrapper?.View3DId;
                if (target3D == null || targetViewId == null)
                    return;

                // When the target is already the active view, no switch is needed and only the
                // zoom is applied.
                if (uiDoc != null
                    && uiDoc.ActiveGraphicalView?.Id == targetViewId)
                {
                    ApplyZoomToFit(uiDoc, targetViewId);
                    return;
                }

                // The active UI document is used when it is this document, compared by hash code.
                // Otherwise the document is opened and activated by its path.
                var docForInteraction = uiDoc != null
                    && uiDoc.Document.GetHashCode() == _doc.GetHashCode()
                    ? uiDoc
                    : ModPlus.UiApplication.OpenAndActivateDocument(_doc.PathName);

                docForInteraction.RequestViewChange(target3D);

                // The idling handler detaches itself so it runs once. It zooms only if the
                // requested view really became active.
                EventHandler<IdlingEventArgs> onIdle = null!;
                onIdle = (sender, e) =>
                {
                    ModPlus.UiApplication.Idling -= onIdle;

                    var activeUiDoc = ModPlus.UiApplication.ActiveUIDocument;
                    if (activeUiDoc?.ActiveGraphicalView?.Id == targetViewId)
                    {
                        ApplyZoomToFit(activeUiDoc, targetViewId);
                    }
                };

                ModPlus.UiApplication.Idling += onIdle;
            }
            catch
            {
                // Ignore Revit UI exceptions
            }
        }

        /// <summary>
        /// Zooms the open UI view with the given id; if that view isn't open, nothing happens.
        /// </summary>
        private static void ApplyZoomToFit(UIDocument uiDoc, ElementId viewId)
        {
            var uiView = uiDoc.GetOpenUIViews().FirstOrDefault(v => v.ViewId == viewId);
            uiView?.ZoomToFit();
        }
    }
}

/*
 * Wraps an open Revit view and its UI view, taking a snapshot of zoom corners, view type, view
 * direction and, for 3D views, orientation and lock state, so that other views can be matched to
 * it. The Set methods push state onto the wrapped view: zoom goes through the UI view, while
 * section box and orientation go onto a 3D view. CopyCropBox works on any pair of views. It
 * switches the target crop on, rotates the target crop element for rotated plans, copies the crop
 * box or crop shape, and then either copies or restores crop visibility. GetCropBoxElement finds
 * the crop element inside a transaction group that is rolled back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ModPlusAPI;
using TransactionGroup = Autodesk.Revit.DB.TransactionGroup;

namespace mprViewSync
{
    // ReSharper disable once UnusedMember.Global
    public class XView : IDisposable
    {
        private readonly UIView _uiView;
        public readonly View View;

        /// <summary>
        /// Every snapshot property is read once here and is get-only, so none of them follows later
        /// changes to the view.
        /// </summary>
        public XView(UIView uiView, View view)
        {
            _uiView = uiView;
            View = view;
            ZoomCorners = uiView.GetZoomCorners();
            ViewType = view.ViewType;
            ViewDirection = view.ViewDirection;
            // For views that are not 3D, ViewOrientation3D stays null and Is3DViewLocked stays
            // false.
            if (view is View3D view3D)
            {
                ViewOrientation3D = view3D.GetOrientation();
                Is3DViewLocked = view3D.IsLocked;
            }
        }

        public ViewType ViewType { get; }

        public IList<XYZ> ZoomCorners { get; }

        public ViewOrientation3D ViewOrientation3D { get; }

        public bool Is3DViewLocked { get; }

        public XYZ ViewDirection { get; }

        public bool IsUiViewReady()
        {
            // A window with zero or negative width or height is not ready; for example, Left 0 and
            // Right 0 gives false.
            var r = _uiView.GetWindowRectangle();
            return r.Right - r.Left > 0 && r.Bottom - r.Top > 0;
        }

        /// <summary>
        /// Uses only the first two entries, matching the pair of corners from GetZoomCorners; a
        /// list with fewer than two entries fails at the indexer.
        /// </summary>
        public void SetZoomCorners(IList<XYZ> zoomCorners) 
            => _uiView.ZoomAndCenterRectangle(zoomCorners[0], zoomCorners[1]);

        public void SetSectionBb(XView sourceView)
        {
            // Does nothing unless both this view and the source view are 3D.
            if (!(View is View3D tview) || sourceView == null)
                return;
            if (!(sourceView.View is View3D sourceView3D))
                return;
            var box = sourceView3D.GetSectionBox();
            // The transaction is opened on the active document, so this view must belong to that
            // document.
            using (var t = new Transaction(RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Document))
            {
                t.Start(Language.GetItem("h7"));
                tview.SetSectionBox(box);
                t.Commit();
            }
        }

        public void CopyCropBox(View sourceView, View targetView, bool copyCropVisibilitySettings)
        {
            var doc = sourceView.Document;

            // Save crop settings of target view
            var cropVisible = targetView.CropBoxVisible;
            var cropActive = targetView.CropBoxActive;

            // The annotation crop value is saved as an integer so it can be restored after it is
            // forced to 1 below.
            var parAnnotationCrop = targetView.get_Parameter(BuiltInParameter.VIEWER_ANNOTATION_CROP_ACTIVE);
            var annotationCrop = parAnnotationCrop.AsInteger();

            // Temporary view properties mode is turned off for the edit and re-enabled with the
            // same template id in the last transaction.
            var temporaryViewModes = targetView.IsTemporaryViewPropertiesModeEnabled();
            var temporaryTemplateId = targetView.GetTemporaryViewPropertiesId();
            using (var tx = new Transaction(doc, "Modify target view crop box"))
            {
                tx.Start();
                if (temporaryViewModes)
                    targetView.DisableTemporaryViewMode(TemporaryViewMode.TemporaryViewProperties);
                // The crop and annotation crop are switched on before any extents are copied; the
                // saved values are restored at the end unless the source settings are copied
                // instead.
                targetView.CropBoxVisible = true;
                targetView.CropBoxActive = true;
                parAnnotationCrop.Set(1);
                tx.Commit();
            }

            // Plan views whose right direction is not world X have a rotated crop; the target crop
            // element is rotated by that angle about a vertical axis through its crop centre
            // before extents are copied. AngleOnPlaneTo gives a counterclockwise angle between 0 and 2 pi.
            if (sourceView.ViewType.ToString().Contains("Plan")
                && XYZ.BasisX.AngleOnPlaneTo(sourceView.RightDirection, XYZ.BasisZ) is var angle
                && angle != 0)
            {
                // Example: a plan whose right direction is world Y gives an angle of pi/2, so the
                // target crop element turns 90 degrees about its centre.
                var cropBoxElement = GetCropBoxElement(targetView);
                using (var tx = new Transaction(doc, "Rotate crop box element"))
                {
                    var bb = targetView.CropBox;
                    var cropCenter = 0.5 * (bb.Max + bb.Min);
                    var axis = Line.CreateBound(cropCenter, cropCenter + XYZ.BasisZ);
                    tx.Start();
                    ElementTransformUtils.RotateElement(doc, cropBoxElement.Id, axis, angle);
                    tx.Commit();
                }
            }

            using (var tx = new Transaction(doc, "Copy extents"))
            {
                tx.Start();
                // Between two 3D views the whole crop box is copied; any other pair goes through
                // the crop region shape managers.
                if (sourceView.ViewType == ViewType.ThreeD
                    && targetView.ViewType == ViewType.ThreeD)
                {
                    targetView.CropBox = sourceView.CropBox;
                }
                else
                {
                    var sourceShape = sourceView.GetCropRegionShapeManager();
                    var targetShape = targetView.GetCropRegionShapeManager();
                    // Annotation offsets are copied only when both views support annotation crop.
                    if (sourceShape.CanHaveAnnotationCrop && targetShape.CanHaveAnnotationCrop)
                    {
                        targetShape.BottomAnnotationCropOffset = sourceShape.BottomAnnotationCropOffset;
                        targetShape.LeftAnnotationCropOffset = sourceShape.LeftAnnotationCropOffset;
                        targetShape.TopAnnotationCropOffset = sourceShape.TopAnnotationCropOffset;
                        targetShape.RightAnnotationCropOffset = sourceShape.RightAnnotationCropOffset;
                    }

                    // Only the first curve loop of the source shape is used; with no loop the
                    // target shape is left unchanged.
                    var copiedCurveLoop = sourceShape.GetCropShape().FirstOrDefault();
                    if (copiedCurveLoop != null)
                        targetShape.SetCropShape(copiedCurveLoop);
                }

                // The target either takes visibility, active state and annotation crop from the
                // source, or gets back its own saved values.
                if (copyCropVisibilitySettings)
                {
                    targetView.CropBoxVisible = sourceView.CropBoxVisible;
                    targetView.CropBoxActive = sourceView.CropBoxActive;
                    parAnnotationCrop.Set(sourceView.get_Parameter(BuiltInParameter.VIEWER_ANNOTATION_CROP_ACTIVE).AsInteger());
                }
                else
                {
                    targetView.CropBoxVisible = cropVisible;
                    targetView.CropBoxActive = cropActive;
                    parAnnotationCrop.Set(annotationCrop);
                }

                // Re-enabled in the same transaction as the crop changes, after they are made.
                if (temporaryViewModes)
                    targetView.EnableTemporaryViewPropertiesMode(temporaryTemplateId);
                tx.Commit();
            }
        }

        /// <summary>
        /// Finds the crop element by difference: it collects the elements in the view while the
        /// crop is hidden, shows the crop, and takes the first element not in that first set. The
        /// group is rolled back, so the visibility toggles leave no change, yet the element found
        /// is still returned; FirstElement gives null if nothing new appears.
        /// </summary>
        private static Element GetCropBoxElement(View view)
        {
            var doc = view.Document;
            Element element;

            // Create a temporary transaction group and find the crop
            // box element using the following temporary transaction
            // and transaction group
            using (var tg = new TransactionGroup(doc,
                       "Temp to find crop box element"))
            {
                tg.Start();
                using (var t = new Transaction(doc,
                           "Temp to find crop box element"))
                {
                    t.Start();
                    view.CropBoxVisible = false;
                    t.Commit();

                    // The collector is bound to the view, so it lists only the elements visible in
                    // that view.
                    var cltr = new FilteredElementCollector(doc,
                        view.Id);
                    var ids = cltr.ToElementIds();

                    t.Start();
                    view.CropBoxVisible = true;
                    t.Commit();

                    cltr = new FilteredElementCollector(doc,
                        view.Id);
                    cltr.Excluding(ids);
                    element = cltr.FirstElement();
                }

                tg.RollBack();
                return element;
            }
        }

        /// <summary>
        /// Casts View to View3D, so a view that is not 3D throws InvalidCastException.
        /// </summary>
        public void SetViewOrientation3D(ViewOrientation3D viewOrientation3D)
        {
            ((View3D)View).SetOrientation(viewOrientation3D);
        }

        /// <summary>
        /// Disposes both the UI view and the view, so this wrapper cannot be used afterwards.
        /// </summary>
        public void Dispose()
        {
            _uiView?.Dispose();
            View?.Dispose();
        }
    }
}

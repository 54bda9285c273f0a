/*
 * Holds the bindable state for a section box around selected elements and applies it to the active
 * 3D view. CreateSectionBox fits a box to the elements, opens or reuses a 3D view through
 * View3DService, activates the box and selects it. ResizeSectionBox then grows or shrinks that box
 * as BoxScale changes. ApplySectionBoxActive and SyncSectionBoxActive move the on/off flag between
 * this object and the view. Each model change runs in its own transaction, which is rolled back if
 * it throws.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ModPlusAPI;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Windows;
using mprViewIn3D.Services;
using System.Collections.Generic;
using System.Linq;

namespace mprViewIn3D.Model
{
    public class SectionBox : ObservableObject
    {
        private int _boxScale;
        private bool _isModelElement;
        private bool _isManualMode;
        private bool _isSectionBoxActive;

        private readonly UIDocument _uiDoc;
        private readonly Document _doc;
        /// <summary>
        /// Holds the last BoxScale value already applied to the view; ResizeSectionBox works from
        /// the difference between the current scale and this value.
        /// </summary>
        private int _newValueScroller;
        private int _oldValueScroller;
        private readonly GeometryBoundsService _geometryBoundsService;
        /// <summary>
        /// Stores section box bounds per view id when the box is turned off, so that turning it
        /// back on restores the same extents.
        /// </summary>
        private readonly Dictionary<ElementId, BoundingBoxXYZ> _sectionBoxCache = new Dictionary<ElementId, BoundingBoxXYZ>();

        public SectionBox()
        {
            _oldValueScroller = 0;
            // The UI document and its document are taken once, at construction, from the active UI
            // document.
            _uiDoc = RenbeRia.ModPlus.UiApplication.ActiveUIDocument;
            _doc = _uiDoc?.Document;

            IsModelElement = true;
            _geometryBoundsService = new GeometryBoundsService();
        }

        public View3D HostView3D { get; private set; }

        public int BoxScale
        {
            get => _boxScale;
            set
            {
                if (_boxScale == value)
                    return;
                _boxScale = value;
                OnPropertyChanged();
            }
        }

        public bool IsModelElement
        {
            get => _isModelElement;
            set
            {
                if (_isModelElement == value)
                    return;
                _isModelElement = value;
                OnPropertyChanged();
            }
        }

        public bool IsSectionBoxActive
        {
            get => _isSectionBoxActive;
            set
            {
                if (_isSectionBoxActive == value)
                    return;
                _isSectionBoxActive = value;
                OnPropertyChanged();
            }
        }
        public bool IsManualMode
        {
            get => _isManualMode;
            set
            {
                if (_isManualMode == value)
                    return;
                _isManualMode = value;
                OnPropertyChanged();
            }
        }

        public void CreateSectionBox(List<SelectedElementWrapper> elements, SelectedElementWrapper orientElement)
        {
            // Nothing happens without elements or an orienting element.
            if (elements == null || elements.Count == 0 || orientElement == null) return;

            // The service builds the box from the elements, using orientElement; a null result
            // clears the selection and shows a message.
            var boundingBox = _geometryBoundsService.GetBoundingBox(elements, orientElement);
            if (boundingBox == null)
            {
                _uiDoc.Selection.SetElementIds(new List<ElementId>());
                MessageBox.Show(Language.GetItem("nullSectionBoxMsg"));
            }
            else
            {
                _uiDoc.Selection.SetElementIds(new List<ElementId>());
                // BoxScale and the stored scroller value are both reset, so the first resize of
                // the new box starts from zero.
                BoxScale = 0;
                _oldValueScroller = 0;

                HostView3D = View3DService.Get3DView();
                // Get3DView may activate or create a view. If none results, or the active
                // graphical view is still not 3D, the box is not applied.
                if (HostView3D == null || _uiDoc.ActiveGraphicalView is not View3D)
                {
                    return;
                }

                using (Transaction t = new Transaction(_doc, Language.GetItem("createbounds")))
                {
                    try
                    {
                        t.Start();
                        HostView3D.SetSectionBox(boundingBox);
                        HostView3D.IsSectionBoxActive = true;
                        t.Commit();
                        // The bound flag is raised only after a successful commit. On failure the
                        // transaction is rolled back and the flag keeps its value.
                        IsSectionBoxActive = true;
                    }
                    catch 
                    { 
                       if(t.GetStatus() == TransactionStatus.Started)
                            t.RollBack();
                    }
                }

                // The section box element is the one whose dependent 3D view is HostView3D; it
                // becomes the current selection.
                ElementId sectionBoxId = new FilteredElementCollector(_doc)
                .OfCategory(BuiltInCategory.OST_SectionBox)
                .Where(element => GetDependent3DViewId(element) == HostView3D.Id)
                .Select(s => s.Id)
                .FirstOrDefault();
                if(sectionBoxId != null && sectionBoxId != ElementId.InvalidElementId)
                {
                    _uiDoc.Selection.SetElementIds(new List<ElementId> { sectionBoxId });
                } 

                // Only a view already open in the UI can be zoomed; if none matches, the zoom is
                // skipped.
                var ui3DView = _uiDoc.GetOpenUIViews().FirstOrDefault(v => v.ViewId == HostView3D.Id);
                ui3DView?.ZoomToFit();
            }
        }
        public void ResizeSectionBox()
        {
            _newValueScroller = BoxScale;
            // Example: BoxScale moves from 0 to 3, so delta is 3; each Max coordinate grows by 3
            // and each Min coordinate shrinks by 3, in internal units. Moving back to 1 gives
            // delta -2 and shrinks the box.
            int delta = _newValueScroller - _oldValueScroller;
            if (delta == 0) return;
            // The stored value is updated before the view checks below, so a step taken while no
            // 3D view is active is not applied later.
            _oldValueScroller = BoxScale;
            if (!(_uiDoc.ActiveGraphicalView is View3D view3D)) return;
            BoundingBoxXYZ bbox = view3D.GetSectionBox();
            if (bbox == null) return;
            var points = new List<XYZ>(2) { bbox.Max, bbox.Min };
            // The original Transform is kept, so the offsets apply along the box's own axes.
            BoundingBoxXYZ newBbox = new BoundingBoxXYZ
            {
                Max = new XYZ(points[0].X + delta, points[0].Y + delta, points[0].Z + delta),
                Min = new XYZ(points[1].X - delta, points[1].Y - delta, points[1].Z - delta),
                Transform = bbox.Transform
            };
            using (Transaction t = new Transaction(_doc, Language.GetItem("ResizeSectionBox")))
            {
                try
                {
                    t.Start();
                    view3D.SetSectionBox(newBbox);
                    t.Commit();
                }
                catch
                {
                    if(t.GetStatus() == TransactionStatus.Started)
                        t.RollBack(); 
                }
            }
        }

        public void ApplySectionBoxActive()
        {
            if(_uiDoc?.ActiveGraphicalView is not View3D view3D) return;
            // Nothing is done when the view already matches the flag.
            if (view3D.IsSectionBoxActive == IsSectionBoxActive)
                return;
            // When switching off, the current extents are cached first so they survive the
            // deactivation.
            if(!IsSectionBoxActive)
            {
                var currentBounds = view3D.GetSectionBox();
                if (currentBounds != null)
                    _sectionBoxCache[view3D.Id] = currentBounds;
            }
            using (Transaction t = new Transaction(_doc, Language.GetItem("toggleSectionBox")))
            {
                try
                {
                    t.Start();
                    // When switching on, the cached box for this view, if any, is restored before
                    // activation; otherwise the view keeps the box it has.
                    if(IsSectionBoxActive && _sectionBoxCache.TryGetValue(view3D.Id, out BoundingBoxXYZ sectionBox) && sectionBox != null)
                    {
                        view3D.SetSectionBox(sectionBox);
                    }
                        view3D.IsSectionBoxActive = IsSectionBoxActive;
                    t.Commit();
                }
                catch
                {
                         if (t.GetStatus() == TransactionStatus.Started)
                            t.RollBack();
                }
            }
        }
        public void SyncSectionBoxActive()
        {
            // When the active view is not 3D, the flag is left as it is.
            if(_uiDoc?.ActiveGraphicalView is View3D view3D)
                IsSectionBoxActive = view3D.IsSectionBoxActive;
        }
        /// <summary>
        /// Returns the first 3D view that depends on the element, or InvalidElementId when there is
        /// none or the element is null.
        /// </summary>
        private static ElementId GetDependent3DViewId(Element element)
        {
            if(element == null) return ElementId.InvalidElementId;
            ElementId viewId = element.GetDependentElements(new ElementClassFilter(typeof(View3D))).FirstOrDefault();
            return viewId ?? ElementId.InvalidElementId;
        } 
    }
}

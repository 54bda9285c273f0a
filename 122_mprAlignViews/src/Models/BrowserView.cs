/*
 * Builds a checkable, showable list entry for one viewport on a sheet, capturing its sheet,
 * viewport type, a sheet-size label and whether any title block sits at the sheet origin. The
 * constructor reads the size from the sheet's own width and height parameters and, when either is
 * missing, falls back to the title block nearest the origin among the sheet's dependent elements.
 * Setters raise change notifications only when the value differs.
 */
using System.Diagnostics;
using Autodesk.Revit.DB;
using ModPlusAPI.Mvvm;

namespace mprAlignViews.Models
{
    public class BrowserView : ObservableObject, IBrowserItem
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _isChecked;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _isVisible;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _isTitleBlockOffOrigin;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _listSize;
        private ElementId _viewportTypeId;

        public BrowserView(Viewport viewport, ViewSheet sheet)
        {
            // Name joins the sheet title and the viewport's detail number with " - ", so two
            // viewports on the same sheet differ only by their number.
            Name = sheet.Title + @" - " + viewport.get_Parameter(BuiltInParameter.VIEWPORT_DETAIL_NUMBER).AsString();
            Viewport = viewport;
            Sheet = sheet;
            _viewportTypeId = viewport.GetTypeId();
            IsChecked = true;
            IsVisible = true;
            // True when no title block on the sheet has its location point at the origin,
            // including when the sheet has no title block at all.
            IsTitleBlockOffOrigin = !CheckSourceTitleBlockOrigin(viewport);
            var paramWidth = sheet.get_Parameter(BuiltInParameter.SHEET_WIDTH);
            var paramHeight = sheet.get_Parameter(BuiltInParameter.SHEET_HEIGHT);
            if (paramWidth != null && paramHeight != null)
            {
                // The label is the two formatted parameter strings joined by "x"; returning here
                // skips the title block search below.
                ListSize = paramWidth.AsValueString() + @"x" + paramHeight.AsValueString();
                return;
            }

            var filter = new ElementCategoryFilter(BuiltInCategory.OST_TitleBlocks);
            var dependentElementIds = sheet.GetDependentElements(filter);
            // With no title blocks on the sheet, ListSize stays null.
            if (dependentElementIds.Count == 0)
                return;
            FamilyInstance titleBlockFamilyInstance = null;
            var minDistance = double.MaxValue;
            var xyz = XYZ.Zero;
            foreach (var elementId in dependentElementIds)
            {
                var e = sheet.Document.GetElement(elementId);
                if (!(e?.Location is LocationPoint l))
                    continue;
                // Distance from the sheet origin; the closest title block wins, and elements
                // without a point location are skipped.
                var found = l.Point.DistanceTo(xyz);
                if (!(found < minDistance))
                    continue;
                minDistance = found;
                titleBlockFamilyInstance = e as FamilyInstance;
            }

            // Only reached when a title block was found; its own width and height parameters give
            // the label in the same "WxH" form.
            if (titleBlockFamilyInstance != null)
            {
                ListSize = titleBlockFamilyInstance
                               .get_Parameter(BuiltInParameter.SHEET_WIDTH).AsValueString() + @"x" +
                           titleBlockFamilyInstance
                               .get_Parameter(BuiltInParameter.SHEET_HEIGHT).AsValueString();
            }
        }

        public string Name { get; }
        public Viewport Viewport { get; }
        public ViewSheet Sheet { get; }

        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                if (_isChecked == value)
                    return;
                _isChecked = value;
                OnPropertyChanged(nameof(IsChecked));
            }
        }

        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                if (_isVisible == value)
                    return;
                _isVisible = value;
                OnPropertyChanged(nameof(IsVisible));
            }
        }

        public ElementId ViewportTypeId
        {
            get => _viewportTypeId;
            set
            {
                if (!(_viewportTypeId != value))
                    return;
                _viewportTypeId = value;
                OnPropertyChanged(nameof(ViewportTypeId));
            }
        }

        public bool IsTitleBlockOffOrigin
        {
            get => _isTitleBlockOffOrigin;
            set
            {
                if (!(_isTitleBlockOffOrigin != value))
                    return;
                _isTitleBlockOffOrigin = value;
                OnPropertyChanged(nameof(IsTitleBlockOffOrigin));
            }
        }

        public string ListSize
        {
            get => _listSize;
            set
            {
                if (!(_listSize != value))
                    return;
                _listSize = value;
                OnPropertyChanged(nameof(ListSize));
            }
        }

        /// <summary>
        /// Scans the viewport's sheet for a title block whose location point is almost equal to the
        /// origin, stopping at the first match; returns false when none qualifies.
        /// </summary>
        private bool CheckSourceTitleBlockOrigin(Viewport viewport)
        {
            var doc = viewport.Document;
            var categoryFilter = new ElementCategoryFilter(BuiltInCategory.OST_TitleBlocks);
            var sheet = doc.GetElement(viewport.SheetId);
            var dependentElementIds = sheet.GetDependentElements(categoryFilter);
            foreach (var elementId1 in dependentElementIds)
            {
                var element = doc.GetElement(elementId1);
                if (!(element.Location is LocationPoint location) || !location.Point.IsAlmostEqualTo(XYZ.Zero))
                    continue;
                return true;
            }

            return false;
        }
    }
    
}

/*
 * A WPF view model for a window shown over Revit. While a non-family 3D view is active, it lists
 * section, plan and elevation views whose crop box overlaps that view's section box, or every such
 * view when no section box is on. For each listed view it can build a coloured mass DirectShape
 * from the view's crop region, select or show that shape, open the view, or fit the 3D section box
 * to it. Created shapes are kept per 3D view and document in _views3DOnAplication, which lets the
 * list be rebuilt when views change and lets every shape be deleted on close. Model changes are
 * queued through RevitEvent.Run.
 */
namespace mprViewColorOn3D;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Model;
using RenbeRia.ModPlus;
using ModPlusAPI;
using ModPlusAPI.IO;
using ModPlusAPI.Mvvm;


public class MainContext : ObservableObject
{
    private readonly Window _window;
    private bool _isVisibleControlsView;
    /// <summary>
    /// One entry per 3D view and document where shapes were made; each entry holds the items whose
    /// shape still exists, for later rebuilding and cleanup.
    /// </summary>
    private readonly List<Views3DonAplication> _views3DOnAplication = new();
    private ObservableCollection<ViewItem> _viewItems = new();
    private string _searchTextFiltersView;
    private ObservableCollection<ViewItem> _filteredViewItems;

    public MainContext(Window window)
    {
        _window = window;
        // When true, GetViewsFrom3DView offers section views only.
        IsFree = !Registration.IsFunctionBought(new ModPlusConnector());

        UiApplication.ViewActivated += UiApplicationOnViewActivated;
        // The handler is bound to this collection instance, which the code only clears and
        // refills, so FilteredViewItems tracks every Clear and Add.
        ViewItems.CollectionChanged += (_, _) => ExecuteFilter();

        // Otherwise the list stays empty and the controls stay hidden until ViewActivated reports
        // a non-family 3D view.
        if (UiApplication.ActiveUIDocument.ActiveView is View3D view3D &&
            !UiApplication.ActiveUIDocument.Document.IsFamilyDocument)
        {
            _isVisibleControlsView = true;
            SetValueViewItems(GetViewsFrom3DView(view3D));
        }
    }

    public bool IsFree { get; }

    public bool IsVisibleControlsView
    {
        get => _isVisibleControlsView;
        set
        {
            if (value == _isVisibleControlsView)
                return;
            _isVisibleControlsView = value;
            OnPropertyChanged(nameof(IsVisibleControlsView));
        }
    }

    public ObservableCollection<ViewItem> ViewItems
    {
        get => _viewItems;
        set
        {
            if (Equals(value, _viewItems))
                return;
            _viewItems = value;
            OnPropertyChanged(nameof(ViewItems));
        }
    }

    public ObservableCollection<ViewItem> FilteredViewItems
    {
        get => _filteredViewItems;
        set
        {
            if (Equals(value, _filteredViewItems))
                return;
            _filteredViewItems = value;
            OnPropertyChanged(nameof(FilteredViewItems));
        }
    }

    public string SearchTextFiltersView
    {
        get => _searchTextFiltersView;
        set
        {
            if (value == _searchTextFiltersView)
                return;
            _searchTextFiltersView = value;
            OnPropertyChanged(nameof(SearchTextFiltersView));
        }
    }

    public ICommand SearchCommand
    {
        get
        {
            // A new command is built on each read; it reapplies the current search text.
            return new RelayCommand(() => SafeExecute.Execute(ExecuteFilter));
        }
    }

    public ICommand OnClosingCommand
    {
        // Removes the shapes and unsubscribes but leaves the window open; the work runs later in
        // Revit's context, because deleting needs a transaction.
        get => new RelayCommand(() => {
            RevitEvent.Run(() => SafeExecute.Execute(() => {
                RemoveAllShapes();
                UiApplication.ViewActivated -= UiApplicationOnViewActivated;
            }));
        });
    }

    public ICommand ClosingCommand
    {
        get => new RelayCommand(() =>
        {
            RevitEvent.Run(() => SafeExecute.Execute(() => {
                UiApplication.ViewActivated -= UiApplicationOnViewActivated;
                RemoveAllShapes();
                // Closing happens inside the queued action, so the window stays open until Revit
                // has run the removal.
                _window.Close();
            }));
        });
    }

    public ICommand ShowViewShapeCommand
    {
        get
        {
            return new RelayCommand<ViewItem>(viewitem =>
            {
                SafeExecute.Execute(() =>
                {
                    // Selects the item's shape and asks Revit to bring it into view.
                    var ids = new List<ElementId> { viewitem.ShapeId };
                    UiApplication.ActiveUIDocument.Selection.SetElementIds(ids);
                    UiApplication.ActiveUIDocument.ShowElements(ids);
                });
            });
        }
    }
    
    public ICommand ShowViewCommand
    {
        get
        {
            return new RelayCommand<ViewItem>(viewitem =>
            {
                SafeExecute.Execute(() =>
                {
                    UiApplication.ActiveUIDocument.RequestViewChange(viewitem.View);
                });
            });
        }
    }

    public ICommand CreateShapeCommand
    {
        get
        {
            // Works from the item's current IsChecked: true builds and records a shape, false
            // deletes it and drops it from tracking.
            return new RelayCommand<ViewItem>(viewItem =>
            {
                RevitEvent.Run(() => SafeExecute.Execute(() =>
                {
                    var uiDoc = UiApplication.ActiveUIDocument;
                    var doc = uiDoc.Document;
                    // The first solid fill pattern is given to SetColor for every pattern slot.
                    var fillPatternCategory = 
                        new FilteredElementCollector(doc)
                        .OfClass(typeof(FillPatternElement))
                        .OfType<FillPatternElement>()
                        .FirstOrDefault(e => e.GetFillPattern().IsSolidFill);

                    // Each run draws three random bytes as the shape's RGB colour.
                    var rnd = new Random();
                    var colorBytes = new byte[3];

                    if (viewItem.IsChecked)
                    {
                        var catId = new ElementId(BuiltInCategory.OST_Mass);
                        double diff = 0;
                        double movement = 0;
                        // Extrusion starts along ViewDirection with depth 0 and no vertical shift;
                        // views matching neither case below keep those values.
                        var direction = viewItem.View.ViewDirection;
                        switch (viewItem.View)
                        {
                            case ViewSection viewSection:
                            {
                                // Sections extrude opposite to ViewDirection, with depth equal to
                                // the absolute crop box minimum Z; for example, Min.Z = -12 gives
                                // a depth of 12.
                                direction = direction.Negate();
                                diff = Math.Abs(viewSection.CropBox.Min.Z);
                                break;
                            }
                            case ViewPlan viewPlan:
                            {
                                // Plan depth and vertical shift come from the view range's cut
                                // plane and bottom clip plane.
                                var topLevelId = viewPlan.GetViewRange().GetLevelId(PlanViewPlane.CutPlane);
                                var bottomLevelId = viewPlan.GetViewRange().GetLevelId(PlanViewPlane.BottomClipPlane);

                                // An invalid cut plane level, or one whose integer value is -2,
                                // gives a fixed starting depth of 500.
                                if (topLevelId == ElementId.InvalidElementId || topLevelId.IntegerValue == -2)
                                {
                                    diff = 500;
                                }
                                else if (topLevelId != viewPlan.GenLevel.Id && doc.GetElement(topLevelId) is Level topLevel && doc.GetElement(bottomLevelId) is Level bottomLevel)
                                {
                                    diff = topLevel.ProjectElevation - bottomLevel.ProjectElevation;
                                }
                                
                                // A bottom level other than the plan's own level shifts the shape
                                // by their elevation difference and adds its size to the depth;
                                // plan level at 10 and bottom level at 0 give movement -10 and
                                // depth +10.
                                if (doc.GetElement(bottomLevelId) is Level botLevel && bottomLevelId != viewPlan.GenLevel.Id)
                                {
                                    movement = botLevel.ProjectElevation - viewPlan.GenLevel.ProjectElevation;
                                    diff += Math.Abs(movement);
                                }

                                // With both planes on the plan's level, a cut offset of 4 and a
                                // bottom offset of -2 give depth 6 and movement -2.
                                diff += viewPlan.GetViewRange().GetOffset(PlanViewPlane.CutPlane);
                                diff -= viewPlan.GetViewRange().GetOffset(PlanViewPlane.BottomClipPlane);

                                movement += viewPlan.GetViewRange().GetOffset(PlanViewPlane.BottomClipPlane);

                                // Any gap between the level elevation and the view origin's Z is
                                // added to the shift.
                                if (Math.Abs(viewPlan.GenLevel.ProjectElevation - viewItem.View.Origin.Z) > 0)
                                    movement += viewPlan.GenLevel.ProjectElevation - viewItem.View.Origin.Z;

                                var projectLocation = doc.ActiveProjectLocation;
                                var trueLocation = projectLocation.GetProjectPosition(XYZ.Zero);
                                var originalOrigin = new XYZ(trueLocation.EastWest, trueLocation.NorthSouth, trueLocation.Elevation);
                                
                                // The shift is lowered by the project position elevation of the
                                // internal origin and by the Z of the active location transform's
                                // origin.
                                movement -= originalOrigin.Z;
                                var surveyPointOffset = GetSurveyPointOffset(doc); // shared coordinates
                                movement -= surveyPointOffset.Z;
                                break;
                            }
                        }

                        using (var t = new Transaction(doc, Language.GetItem("tr1")))
                        {
                            t.Start();
                            Solid solid;
                            // When the crop region cannot take a shape, the crop box is switched
                            // on only while the shape is read, then switched off and hidden again;
                            // both branches extrude the same shape.
                            if (!viewItem.View.GetCropRegionShapeManager().CanHaveShape)
                            {
                                viewItem.View.CropBoxActive = true;
                                solid = GeometryCreationUtilities
                                    .CreateExtrusionGeometry(
                                        viewItem.View.GetCropRegionShapeManager().GetCropShape(), direction, diff);
                                
                                viewItem.View.CropBoxActive = false;
                                viewItem.View.CropBoxVisible = false;
                            }
                            else
                            {
                                solid = GeometryCreationUtilities
                                    .CreateExtrusionGeometry(
                                        viewItem.View.GetCropRegionShapeManager().GetCropShape(), direction, diff);
                            }
                            
                            // The solid goes into a mass-category DirectShape, which is then moved
                            // only vertically, and only when the shift is non-zero.
                            var ds = DirectShape.CreateElement(doc, catId);
                            ds.SetShape(new List<GeometryObject> { solid });
                            if (movement != 0)
                                ElementTransformUtils.MoveElement(doc, ds.Id, new XYZ(0, 0, movement));

                            // The colour is applied in the active view and copied to the item as a
                            // WPF colour; ShapeId is stored for later show, delete and section box
                            // actions.
                            rnd.NextBytes(colorBytes);
                            var color = new Color(colorBytes[0], colorBytes[1], colorBytes[2]);
                            SetColor(uiDoc, ds, fillPatternCategory, color);

                            viewItem.Color = ToSystemColor(color);
                            viewItem.ShapeId = ds.Id;
                            t.Commit();
                        }
                        // Entries match on 3D view id and document hash code; a new entry is made
                        // on the first shape for that pair.
                        var viewShape = _views3DOnAplication.FirstOrDefault(x => x.View3Did == uiDoc.ActiveGraphicalView.Id && x.Doc.GetHashCode() == uiDoc.Document.GetHashCode());
                        if (viewShape != null)
                        {
                            viewShape.ViewItems.Add(viewItem);
                        }
                        else
                        {
                            _views3DOnAplication.Add(new Views3DonAplication(uiDoc, viewItem));
                        }
                    }
                    else
                    {
                        using (var t = new Transaction(doc, Language.GetItem("tr2")))
                        {
                            t.Start();
                            // Exceptions for an invalid or unknown id are swallowed, so an item
                            // whose shape is already gone still has ShapeId cleared.
                            try
                            {
                                doc.Delete(viewItem.ShapeId);
                            }
                            catch (InvalidObjectException)
                            { }
                            catch (Autodesk.Revit.Exceptions.ArgumentException)
                            { }

                            viewItem.ShapeId = null;
                            t.Commit();
                        }

                        var viewShape = _views3DOnAplication.FirstOrDefault(x => x.View3Did == uiDoc.ActiveGraphicalView.Id && x.Doc.GetHashCode() == uiDoc.Document.GetHashCode());
                        // Leaving tracking means RemoveAllShapes will not try to delete this shape
                        // again.
                        viewShape?.ViewItems.Remove(viewItem);
                    }

                }));
            });
        }
    }

    public ICommand RefreshListBoxCommand
    {
        get
        {
            return new RelayCommand(() => SafeExecute.Execute(() =>
            {
                // Nothing happens when the active graphical view is not 3D.
                if (UiApplication.ActiveUIDocument.ActiveGraphicalView is View3D view3D)
                    RefreshListBox(view3D);
            }));
        }
    }

    public ICommand Cat3DfromViewCommand
    {
        get
        {
            return new RelayCommand<ViewItem>(viewItem =>
            {
                // Fits the active 3D view's section box to the chosen view; it runs through
                // RevitEvent because it opens a transaction.
                void Act() => SafeExecute.Execute(() =>
                {
                    var uiDoc = UiApplication.ActiveUIDocument;
                    var doc = uiDoc.Document;

                    if (uiDoc.ActiveGraphicalView is View3D view3D)
                    {
                        var bb = new BoundingBoxXYZ();
                        // Per axis, the half extent is the mean of the absolute bounds; Min.Y = -4
                        // and Max.Y = 6 give 5 around mid 1, the same range, but Min.Y = 2 and
                        // Max.Y = 6 give 4 around 4, widening it to 0..8.
                        if (viewItem.View is ViewSection viewSection)
                        {
                            var bbXyz = viewSection.CropBox;
                            var resultY = Math.Sqrt(bbXyz.Min.Y * bbXyz.Min.Y) + Math.Sqrt(bbXyz.Max.Y * bbXyz.Max.Y);
                            var resultZ = Math.Sqrt(bbXyz.Min.Z * bbXyz.Min.Z) + Math.Sqrt(bbXyz.Max.Z * bbXyz.Max.Z);
                            resultY /= 2;
                            resultZ /= 2;
                            var midY = bbXyz.Min.Y + (bbXyz.Max.Y - bbXyz.Min.Y) / 2;
                            var midZ = bbXyz.Min.Z + (bbXyz.Max.Z - bbXyz.Min.Z) / 2;

                            // Each half-extent is applied on its own axis around the centre.
                            bb.Max = new XYZ(bbXyz.Max.X, midY + resultY, midZ + resultZ);
                            bb.Min = new XYZ(bbXyz.Min.X, midY - resultY, midZ - resultZ);

                            // The crop box transform is reused so the section box keeps the
                            // section's orientation.
                            bb.Transform = bbXyz.Transform;
                        }
                        else if (viewItem.View is ViewPlan)
                        {
                            // Plans use the bounding box of their mass shape; with no shape or no
                            // box the section box is left unchanged.
                            var massElement = doc.GetElement(viewItem.ShapeId);
                            if (massElement == null)
                                return;
                            bb = massElement.get_BoundingBox(null);
                            if (bb == null)
                                return;
                        }


                        using (var tSection = new Transaction(doc))
                        {
                            tSection.Start(Language.GetItem("tr4"));
                            view3D.IsSectionBoxActive = true;
                            view3D.SetSectionBox(bb);
                            tSection.Commit();
                        }
                    }
                });
                RevitEvent.Run(Act);
            });
        }
    }

    /// <summary>
    /// Only the Z of this point is used, in the plan shift above.
    /// </summary>
    private XYZ GetSurveyPointOffset(Document doc)
    { //shared coordinates
        return doc.ActiveProjectLocation.GetTransform().OfPoint(XYZ.Zero);
    }

    private void UiApplicationOnViewActivated(object sender, ViewActivatedEventArgs e)
    {
        // View changes are ignored when the main window is not open.
        if (!Command.HasMainWindow())
            return;

        SafeExecute.Execute(() =>
        {
            if (e.CurrentActiveView is View3D view3D && !UiApplication.ActiveUIDocument.Document.IsFamilyDocument)
            {
                RefreshListBox(view3D);
                IsVisibleControlsView = true;
            }
            else
            {
                IsVisibleControlsView = false;
            }
        });
    }

    private void RefreshListBox(View3D view3D)
    {
        // Tracked items whose shape no longer exists are unchecked before merging; any item whose
        // ShapeId is null reads as missing.
        ViewItems.Clear();
        var viewShape = _views3DOnAplication.FirstOrDefault(x => x.View3Did == view3D.Id && x.Doc.GetHashCode() == view3D.Document.GetHashCode());

        if (viewShape != null)
        {
            foreach (var viewItem in viewShape.ViewItems)
            {
                var element = viewShape.Doc.GetElement(viewItem.ShapeId);
                if (element == null)
                    viewItem.IsChecked = false;
            }

            var viewItemsFromView = GetViewsFrom3DView(view3D);

            // Tracked items come first in the concatenation, so grouping by Id keeps their colour,
            // ShapeId and checked state over freshly built items.
            var viewItems = viewShape.ViewItems.Concat(viewItemsFromView)
                .GroupBy(x => x.Id)
                .Select(group => group.First()); //чтобы избежать внесения дубликатов вида при предыдущей 3д виде

            // Results are ordered by Title with OrdinalStringComparer.
            SetValueViewItems(viewItems.OrderBy(x => x.Title, new OrdinalStringComparer()));
        }
        else
        {
            var viewsItems = GetViewsFrom3DView(view3D);
            SetValueViewItems(viewsItems);
        }
    }
    /// <summary>
    /// Views come from the active document, leaving out templates; the allowed view types depend on
    /// IsFree.
    /// </summary>
    private List<ViewItem> GetViewsFrom3DView(View3D view3D)
    {
        var lstViewTarget = new List<ViewItem>();
        var viewCol = new FilteredElementCollector(UiApplication.ActiveUIDocument.Document)
            .OfCategory(BuiltInCategory.OST_Views)
            .WhereElementIsNotElementType()
            .OfClass(typeof(View))
            .OfType<View>()
            .Where(x => !x.IsTemplate);
        if (!view3D.IsSectionBoxActive)
        {
            if (IsFree)
            {
                lstViewTarget.AddRange(viewCol.Where(view => view.ViewType == ViewType.Section).Select(view => new ViewItem(view)));
            }
            else
            {
                lstViewTarget.AddRange(viewCol.Where(view =>
                        view.ViewType is ViewType.Section or ViewType.CeilingPlan or ViewType.Elevation
                            or ViewType.FloorPlan || view.ViewType == ViewType.EngineeringPlan)
                    .Select(view => new ViewItem(view)));
            }

            lstViewTarget = lstViewTarget.OrderBy(g => g.Title, new OrdinalStringComparer()).ToList();
            return lstViewTarget;
        }

        // Section box corners move to model coordinates before the overlap test; each view's crop
        // box below is handled the same way.
        var bb3d = view3D.GetSectionBox();
        var trans = bb3d.Transform;
        var outline3d = GetOutline(trans.OfPoint(bb3d.Min), trans.OfPoint(bb3d.Max));

        foreach (var view in viewCol)
        {
            if (IsFree)
            {
                if (view.ViewType != ViewType.Section)
                    continue;
            }
            else
            {
                if (view.ViewType != ViewType.Section && view.ViewType != ViewType.CeilingPlan &&
                    view.ViewType != ViewType.Elevation && view.ViewType != ViewType.FloorPlan && view.ViewType != ViewType.EngineeringPlan)
                    continue;
            }
            var bb = view.CropBox;
            var trs = bb.Transform;
            var outline = GetOutline(trs.OfPoint(bb.Min), trs.OfPoint(bb.Max));
            
            // Only views whose crop box overlaps the section box within IntersectsOutLines' margin
            // are kept.
            if (IntersectsOutLines(outline3d, outline))
                lstViewTarget.Add(new ViewItem(view));
        }
        lstViewTarget = lstViewTarget.OrderBy(g => g.Title, new OrdinalStringComparer()).ToList();
        return lstViewTarget;
    }

    /// <summary>
    /// One transaction per tracked entry, in that entry's own document; the list is copied first,
    /// and shapes that are already gone are skipped through the caught ArgumentException.
    /// </summary>
    private void RemoveAllShapes()
    {
        foreach (var viewItem in _views3DOnAplication)
        {
            using (var t = new Transaction(viewItem.Doc, Language.GetItem("tr3")))
            {
                t.Start();
                foreach (var item in viewItem.ViewItems.Where(x=>x.ShapeId != null).ToList())
                {
                    try
                    {
                        viewItem.Doc.Delete(item.ShapeId);
                    }
                    catch (Autodesk.Revit.Exceptions.ArgumentException)
                    {}

                }
                t.Commit();
            }
        }
    }

    /// <summary>
    /// Adds items one by one, so every Add raises CollectionChanged and reruns ExecuteFilter.
    /// </summary>
    private void SetValueViewItems(IEnumerable<ViewItem> viewsItems)
    {
        foreach (var viewItem in viewsItems)
        {
            ViewItems.Add(viewItem);
        }
    }

    /// <summary>
    /// Blank search text copies the full list; any other text keeps titles containing it in either
    /// case, so "sec" matches "Section 1".
    /// </summary>
    private void ExecuteFilter()
    {
        FilteredViewItems = string.IsNullOrWhiteSpace(SearchTextFiltersView)
            ? new ObservableCollection<ViewItem>(_viewItems)
            : new ObservableCollection<ViewItem>(ViewItems.Where(person => person.Title.ToLower().Contains(SearchTextFiltersView.ToLower())));
    }

    // A transform that turns or mirrors an axis swaps the corners on it, so each axis is ordered.
    private static Outline GetOutline(XYZ p1, XYZ p2) => new Outline(
        new XYZ(Math.Min(p1.X, p2.X), Math.Min(p1.Y, p2.Y), Math.Min(p1.Z, p2.Z)),
        new XYZ(Math.Max(p1.X, p2.X), Math.Max(p1.Y, p2.Y), Math.Max(p1.Z, p2.Z)));

    /// <summary>
    /// Two boxes count as overlapping when they are at most 0.8 apart on every axis: main Max.X 10
    /// against other Min.X 10.5 passes, since 10.8 is not below 10.5.
    /// </summary>
    private bool IntersectsOutLines(Outline main, Outline other)
    {
        var dif = 0.8;

        if ((main.MaximumPoint.X + dif < other.MinimumPoint.X) ||  (main.MinimumPoint.X - dif > other.MaximumPoint.X))
            return false;

        if ((main.MaximumPoint.Y + dif < other.MinimumPoint.Y) || (main.MinimumPoint.Y - dif > other.MaximumPoint.Y))
            return false;

        if ((main.MaximumPoint.Z + dif < other.MinimumPoint.Z) || (main.MinimumPoint.Z - dif > other.MaximumPoint.Z))
            return false;

        return true;
    }

    /// <summary>
    /// Solid fill and one colour on lines and on all cut and surface patterns, with surfaces at 50
    /// transparency, applied as overrides in the active graphical view only.
    /// </summary>
    private void SetColor(UIDocument doc, DirectShape directShape, FillPatternElement fillPatternElement, Color color)
    {
        var ogs = new OverrideGraphicSettings();
        ogs.SetProjectionLineColor(color);
        ogs.SetCutBackgroundPatternColor(color);
        ogs.SetCutBackgroundPatternId(fillPatternElement.Id);
        ogs.SetCutBackgroundPatternVisible(true);
        ogs.SetCutForegroundPatternColor(color);
        ogs.SetCutForegroundPatternId(fillPatternElement.Id);
        ogs.SetCutForegroundPatternVisible(true);
        ogs.SetCutLineColor(color);
        ogs.SetSurfaceBackgroundPatternColor(color);
        ogs.SetSurfaceBackgroundPatternId(fillPatternElement.Id);
        ogs.SetSurfaceBackgroundPatternVisible(true);
        ogs.SetSurfaceForegroundPatternColor(color);
        ogs.SetSurfaceForegroundPatternId(fillPatternElement.Id);
        ogs.SetSurfaceForegroundPatternVisible(true);
        ogs.SetSurfaceTransparency(50);
        doc.ActiveGraphicalView.SetElementOverrides(directShape.Id, ogs);
    }

    /// <summary>
    /// Carries the Revit colour's RGB bytes into a WPF colour for the list.
    /// </summary>
    private System.Windows.Media.Color ToSystemColor(Color color)
    {
        return System.Windows.Media.Color.FromRgb(color.Red, color.Green, color.Blue);
    }
}

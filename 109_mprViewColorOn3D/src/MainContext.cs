/*
 * Acts as the view model of a Revit add-in window that lists the section, plan and elevation views
 * that relate to the active 3D view. For each checked view it extrudes the view's crop shape into
 * a randomly coloured DirectShape and sets a see-through colour override for it in the active
 * view. It records the shapes per 3D view and document in _views3DOnAplication, so that the list
 * can be rebuilt when that view is activated again and the shapes can be deleted when the window
 * closes. Model changes are handed to RenbeRiaEvent.Run, and errors are routed through
 * SafeExecute. ViewItems feeds FilteredViewItems on every change.
 */
namespace mprViewColorOn3D;

using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows.Media;
using Color = Autodesk.Revit.DB.Color;
using System.Windows;
using Model;
using ModPlusAPI;
using ModPlusAPI.IO;
using ModPlusAPI.Mvvm;
using RenbeRia;

/// <summary>
/// Контекст главного окна
/// </summary>
public class MainContext : ObservableObject
{
    /// <summary>
    /// Registry of the 3D views in which shapes were made, each with its document and its checked
    /// items; RefreshListBox, the shape commands and RemoveAllShapes look entries up by 3D view id
    /// plus document hash code.
    /// </summary>
    private readonly List<Views3DonAplication> _views3DOnAplication = new();
    private readonly Window _window;

    private bool _isVisibleControlsView;
    private string? _searchTextFiltersView;

    private ObservableCollection<ViewItem>? _filteredViewItems;
    private ObservableCollection<ViewItem> _viewItems = new();

    /// <summary>
    /// Экземпляр класса
    /// </summary>
    /// <param name="window">Окно</param>
    public MainContext(Window window)
    {
        _window = window;
        // When the function is not bought, the listing is limited to section views, both with and
        // without a section box.
        IsFree = !Registration.IsFunctionBought(new ModPlusConnector());

        // Subscribed for the window's lifetime; both closing commands unsubscribe, so one of them
        // must run or the handler keeps firing after close.
        ModPlus.UiApplication.ViewActivated += UiApplicationOnViewActivated;
        // Each Add or Clear on ViewItems reruns the search filter, so FilteredViewItems never lags
        // behind, though a bulk fill rebuilds it once per item.
        ViewItems.CollectionChanged += (_, _) => ExecuteFilter();

        // Controls start hidden unless the window opens on a 3D view of a project; family
        // documents are excluded here and in the activation handler.
        if (ModPlus.UiApplication.ActiveUIDocument.ActiveView is View3D view3D &&
            !ModPlus.UiApplication.ActiveUIDocument.Document.IsFamilyDocument)
        {
            _isVisibleControlsView = true;
            SetValueViewItems(GetViewsFrom3DView(view3D));
        }
    }

    /// <summary>
    /// Ограничение функционала
    /// </summary>
    public bool IsFree { get; }

    /// <summary>
    /// Отображаемость содержимого окна
    /// </summary>
    public bool IsVisibleControlsView
    {
        get => _isVisibleControlsView;
        set
        {
            if (value == _isVisibleControlsView)
                return;
            _isVisibleControlsView = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Коллекция данных об видах
    /// </summary>
    public ObservableCollection<ViewItem> ViewItems
    {
        get => _viewItems;
        set
        {
            // Equals here is reference equality of collections, so assigning the same instance
            // raises no notification.
            if (Equals(value, _viewItems))
                return;
            _viewItems = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Отфильтрованные данные
    /// </summary>
    public ObservableCollection<ViewItem>? FilteredViewItems
    {
        get => _filteredViewItems;
        set
        {
            if (Equals(value, _filteredViewItems))
                return;
            _filteredViewItems = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Текст поиска видов
    /// </summary>
    public string? SearchTextFiltersView
    {
        get => _searchTextFiltersView;
        set
        {
            if (value == _searchTextFiltersView)
                return;
            _searchTextFiltersView = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Команда поиска
    /// </summary>
    public ICommand SearchCommand => new RelayCommand(
        () => SafeExecute.Execute(ExecuteFilter));

    /// <summary>
    /// Команда закрытия окна
    /// </summary>
    public ICommand OnClosingCommand => new RelayCommand(() =>
    {
        // Deletes the shapes before unsubscribing, without closing the window, since this runs
        // when the window is already closing.
        RenbeRiaEvent.Run(() => SafeExecute.Execute(() =>
        {
            RemoveAllShapes();
            ModPlus.UiApplication.ViewActivated -= UiApplicationOnViewActivated;
        }));
    });

    /// <summary>
    /// Команда закрытия окна
    /// </summary>
    public ICommand ClosingCommand => new RelayCommand(() =>
    {
        RenbeRiaEvent.Run(() => SafeExecute.Execute(() =>
        {
            // Same cleanup as OnClosingCommand in the opposite order, followed by closing the
            // window itself.
            ModPlus.UiApplication.ViewActivated -= UiApplicationOnViewActivated;
            RemoveAllShapes();
            _window.Close();
        }));
    });

    /// <summary>
    /// Команда отображения элемента
    /// </summary>
    public ICommand ShowViewShapeCommand => new RelayCommand<ViewItem>(viewitem =>
        SafeExecute.Execute(() =>
        {
            // Selecting the shape and then showing it lets Revit zoom to the extrusion of this
            // view item.
            var elids = new List<ElementId> { viewitem.ShapeId };
            ModPlus.UiApplication.ActiveUIDocument.Selection.SetElementIds(elids);
            ModPlus.UiApplication.ActiveUIDocument.ShowElements(elids);
        }));

    /// <summary>
    /// Команда отображения вида
    /// </summary>
    public ICommand ShowViewCommand => new RelayCommand<ViewItem>(viewitem =>
        SafeExecute.Execute(() => { ModPlus.UiApplication.ActiveUIDocument.RequestViewChange(viewitem.View); }));

    /// <summary>
    /// Команда создания фигуры
    /// </summary>
    public ICommand CreateShapeCommand => new RelayCommand<ViewItem>(viewItem =>
        RenbeRiaEvent.Run(() => SafeExecute.Execute(() =>
        {
            var uiDoc = ModPlus.UiApplication.ActiveUIDocument;
            var doc = uiDoc.Document;
            // The first solid fill pattern found in the document is used for every pattern slot in
            // SetColor.
            var fillPatternElement = new FilteredElementCollector(doc)
                .OfClass(typeof(FillPatternElement))
                .Cast<FillPatternElement>()
                .FirstOrDefault(e => e.GetFillPattern().IsSolidFill);
            // A fresh Random per command call gives each shape three random bytes, so colours are
            // not reproducible between runs.
            var rnd = new Random();
            var rgb = new byte[3];

            // The command fires on toggle: a checked item builds a shape, while an unchecked one
            // deletes its recorded shape.
            if (viewItem.IsChecked)
            {
                // Shapes are always created in the Generic Model category. The extrusion depth
                // (lower range) and the later vertical shift (upper range) are both in internal
                // units and start at zero, so a view that is neither a section nor a plan keeps
                // zero depth.
                var catetegoryId = new ElementId(BuiltInCategory.OST_GenericModel);
                var cutPlaneOffsetLowerRange = 0.0;
                var cutPlaneOffsetUpperRange = 0.0;
                var viewDirection = viewItem.View.ViewDirection;
                switch (viewItem.View)
                {
                    case ViewSection:
                        // For sections the extrusion runs along the reversed view direction, with
                        // its depth taken from the absolute crop-box Min.Z, for example Min.Z =
                        // -12 gives a depth of 12.
                        viewDirection = viewDirection.Negate();
                        cutPlaneOffsetLowerRange = Math.Abs(viewItem.View.CropBox.Min.Z);
                        break;
                    case ViewPlan viewPlan:
                    {
                        var topLevelId = viewPlan.GetViewRange().GetLevelId(PlanViewPlane.CutPlane);
                        var bottomLevelId = viewPlan.GetViewRange().GetLevelId(PlanViewPlane.BottomClipPlane);

                        // A cut plane that has no level id, or whose id hash equals -2, falls into
                        // the fixed depth of 500.
                        if (topLevelId == ElementId.InvalidElementId || topLevelId.GetHashCode() == -2)
                        {
                            // Значение "Без ограничения"
                            cutPlaneOffsetLowerRange = 500;
                        }
                        else
                        {
                            // The level gap is used only when the cut plane sits on a level other
                            // than the view's own level and both levels resolve. For example, top
                            // level at 3 and bottom level at 0 give a depth of 3.
                            if (topLevelId != viewPlan.GenLevel.Id && doc.GetElement(topLevelId) is Level topLevel
                                                                   && doc.GetElement(bottomLevelId) is Level bottomLevel)
                            {
                                cutPlaneOffsetLowerRange = topLevel.ProjectElevation - bottomLevel.ProjectElevation;
                            }
                        }

                        // A bottom clip on another level shifts the shape by that level's height
                        // relative to the view level and deepens it by the same amount. For
                        // example, a bottom level 2 below the view level gives upper = -2 and adds
                        // 2 to the depth.
                        if (doc.GetElement(bottomLevelId) is Level semiBottomLevel)
                        {
                            if (bottomLevelId != viewPlan.GenLevel.Id)
                            {
                                cutPlaneOffsetUpperRange = semiBottomLevel.ProjectElevation - viewPlan.GenLevel.ProjectElevation;
                                cutPlaneOffsetLowerRange += Math.Abs(cutPlaneOffsetUpperRange);
                            }
                        }

                        // View-range offsets come last: the cut offset deepens the shape, and the
                        // bottom offset shrinks it while moving it. For example, depth 3 with cut
                        // offset 1.2 and bottom offset 0.5 gives a depth of 3.7 and a shift of
                        // +0.5.
                        cutPlaneOffsetLowerRange += viewPlan.GetViewRange().GetOffset(PlanViewPlane.CutPlane);
                        cutPlaneOffsetLowerRange -= viewPlan.GetViewRange().GetOffset(PlanViewPlane.BottomClipPlane);
                        cutPlaneOffsetUpperRange += viewPlan.GetViewRange().GetOffset(PlanViewPlane.BottomClipPlane);
                        
                        // если уровень не равен начальной отметке, тогда используется разница между смещенным и исходным уровнями
                        // https://adn-cis.org/forum/index.php?topic=1739.msg14496#msg14496
                        if (Math.Abs(viewPlan.GenLevel.ProjectElevation - viewItem.View.Origin.Z) > 0)
                            cutPlaneOffsetUpperRange += viewPlan.GenLevel.ProjectElevation - viewItem.View.Origin.Z;
                        
                        // Смещение относительно высоты начала, назначенной в диспетчере проекта - Положение - Проект
                        // https://adn-cis.org/forum/index.php?topic=1739.msg14400#msg14400
                        var activePl = doc.ActiveProjectLocation;
                        // The elevation of the project origin in the active project location is
                        // subtracted from the shift; its X and Y parts are built but not used.
                        var position = activePl.GetProjectPosition(XYZ.Zero);
                        var translation = new XYZ(position.EastWest, position.NorthSouth, position.Elevation);
                        cutPlaneOffsetUpperRange -= translation.Z;

                        // Смещение от Базовой точки проекта
                        // https://adn-cis.org/forum/index.php?topic=1739.msg14404#msg14404
                        var spOffset = GetSurveyPointOffset(doc);
                        // Subtracts the Z of the shared base point returned by
                        // GetSurveyPointOffset as the last correction to the shift.
                        cutPlaneOffsetUpperRange -= spOffset.Z;
                        break;
                    }
                }

                // One transaction covers shape creation, the move, the colour override and the
                // stored ShapeId, so all of them commit together.
                using (var transaction = new Transaction(doc))
                {
                    transaction.Start(Language.GetItem("tr1"));

                    Solid extrusionsSolid;
                    // When the crop region cannot take a shape, the crop box is switched on only
                    // long enough to read its shape, then it is switched off and hidden again.
                    if (!viewItem.View.GetCropRegionShapeManager().CanHaveShape)
                    {
                        // Ошибка "Невозможно установить дополнительное отсечение в местоположении обрезки"
                        //
                        // Если нужно создать тень от связи, нужно зависимый вид на уровне включить смещение обрезки
                        viewItem.View.CropBoxActive = true;
                        extrusionsSolid = GeometryCreationUtilities.CreateExtrusionGeometry(
                            viewItem.View.GetCropRegionShapeManager().GetCropShape(),
                            viewDirection, cutPlaneOffsetLowerRange);
                        viewItem.View.CropBoxActive = false;
                        viewItem.View.CropBoxVisible = false;
                    }
                    else
                    {
                        extrusionsSolid = GeometryCreationUtilities.CreateExtrusionGeometry(
                            viewItem.View.GetCropRegionShapeManager().GetCropShape(),
                            viewDirection, cutPlaneOffsetLowerRange);
                    }

                    // The extrusion goes into a new DirectShape and is moved vertically only when
                    // a non-zero shift was computed, which in practice means plan views only.
                    var ds = DirectShape.CreateElement(doc, catetegoryId);
                    ds.SetShape(new List<GeometryObject> { extrusionsSolid });
                    if (cutPlaneOffsetUpperRange != 0)
                        ElementTransformUtils.MoveElement(doc, ds.Id, new XYZ(0, 0, cutPlaneOffsetUpperRange));
                    // The same random colour goes both to the Revit override and, through
                    // ToSystemColor, to the item's Color for the list.
                    rnd.NextBytes(rgb);
                    var color1 = new Color(rgb[0], rgb[1], rgb[2]);
                    SetColor(uiDoc, ds, fillPatternElement, color1);
                    viewItem.Color = ToSystemColor(color1);
                    viewItem.ShapeId = ds.Id;
                    transaction.Commit();
                }

                // The created item is added to the registry entry for the active graphical view
                // and this document; if there is no entry yet, a new one is made from this item.
                var view3D = _views3DOnAplication.FirstOrDefault(x =>
                    x.View3Did == uiDoc.ActiveGraphicalView.Id &&
                    x.Doc.GetHashCode() == uiDoc.Document.GetHashCode());
                if (view3D != null)
                {
                    view3D.ViewItems.Add(viewItem);
                }
                else
                {
                    var view = new Views3DonAplication(uiDoc, viewItem);
                    _views3DOnAplication.Add(view);
                }
            }
            else
            {
                using (var transaction = new Transaction(doc))
                {
                    transaction.Start(Language.GetItem("tr2"));
                    try
                    {
                        // Deleting a shape that is already gone or has an invalid id is ignored,
                        // and ShapeId is cleared either way.
                        doc.Delete(viewItem.ShapeId);
                    }
                    catch (InvalidObjectException)
                    {
                    }
                    catch (Autodesk.Revit.Exceptions.ArgumentException)
                    {
                    }

                    viewItem.ShapeId = null;
                    transaction.Commit();
                }

                var view3D = _views3DOnAplication.FirstOrDefault(x =>
                    x.View3Did == uiDoc.ActiveGraphicalView.Id &&
                    x.Doc.GetHashCode() == uiDoc.Document.GetHashCode());
                // The item leaves the registry entry, so RefreshListBox and RemoveAllShapes no
                // longer see it.
                view3D?.ViewItems.Remove(viewItem);
            }
        })));

    /// <summary>
    /// Команда обновления листбокса
    /// </summary>
    public ICommand RefreshListBoxCommand => new RelayCommand(() => SafeExecute.Execute(() =>
    {
        // Refresh does nothing unless the active graphical view is a 3D view.
        if (ModPlus.UiApplication.ActiveUIDocument.ActiveGraphicalView is View3D v3D) RefreshListBox(v3D);
    }));
    
    /// <summary>
    /// Команда создания 3D видов
    /// </summary>
    public ICommand Cat3DfromViewCommand => new RelayCommand<ViewItem>(viewItem =>
        RenbeRiaEvent.Run(() => SafeExecute.Execute(() =>
        {
            var uiDoc = ModPlus.UiApplication.ActiveUIDocument;
            var doc = uiDoc.Document;
            // The command applies only while a 3D view is active, and its section box is set to
            // fit the chosen view.
            if (uiDoc.ActiveGraphicalView is not View3D active3DView)
                return;
            var bb = new BoundingBoxXYZ();

            switch (viewItem.View)
            {
                case ViewSection view:
                {
                    var viewBb = view.CropBox;
                    // get half Width and half Height of current view
                    var width = Math.Sqrt(viewBb.Min.Y * viewBb.Min.Y) + Math.Sqrt(viewBb.Max.Y * viewBb.Max.Y);
                    // Math.Sqrt(v * v) is the absolute value, so width and height are half the
                    // summed absolute extents. For example, Min.Y = -10 and Max.Y = 10 give a
                    // width of 10 and centerY = 0, so the box spans Y from -10 to 10.
                    var height = Math.Sqrt(viewBb.Min.Z * viewBb.Min.Z) + Math.Sqrt(viewBb.Max.Z * viewBb.Max.Z);
                    width /= 2;
                    height /= 2;
                    // get center of current view
                    var centerY = viewBb.Min.Y + (viewBb.Max.Y - viewBb.Min.Y) / 2;
                    var centerZ = viewBb.Min.Z + (viewBb.Max.Z - viewBb.Min.Z) / 2;
                    // Width is applied on Y and height on Z, around the centre of the crop box.
                    bb.Max = new XYZ(viewBb.Max.X, centerY + width, centerZ + height);
                    // X keeps the crop box's own depth range, and the view's transform is carried
                    // over so the section box lines up with the section.
                    bb.Min = new XYZ(viewBb.Min.X, centerY - width, centerZ - height);
                    // Apply current view transformation
                    bb.Transform = viewBb.Transform;
                    break;
                }
                case ViewPlan:
                {
                    // For plans, the box is the model bounding box of the item's shape; if no
                    // shape exists, nothing is changed.
                    var shape = doc.GetElement(viewItem.ShapeId);
                    var shapeBb = shape?.get_BoundingBox(null);
                    if (shapeBb == null)
                        return;

                    bb = shapeBb;
                    break;
                }
            }

            using (var transaction = new Transaction(doc))
            {
                transaction.Start(Language.GetItem("tr4"));
                // The section box is switched on before it is set, inside its own transaction.
                active3DView.IsSectionBoxActive = true;
                active3DView.SetSectionBox(bb);
                transaction.Commit();
            }
        })));

    /// <summary>
    /// Returns the position of the first shared base point, or null when none is found.
    /// </summary>
    private XYZ GetSurveyPointOffset(Document doc)
    {
        var basePoint = new FilteredElementCollector(doc)
            .OfClass(typeof(BasePoint))
            .Cast<BasePoint>()
            .FirstOrDefault(bp => bp.IsShared);
        return basePoint?.Position;
    }

    /// <summary>
    /// Switching to a 3D view in a project rebuilds the list and shows the controls; any other view
    /// hides them.
    /// </summary>
    private void UiApplicationOnViewActivated(object sender, ViewActivatedEventArgs e)
    {
        // не всегда, почему-то, происходит отписка от события
        if (!Command.HasMainWindow())
            return;

        SafeExecute.Execute(() =>
        {
            if (e.CurrentActiveView is View3D v3D && !ModPlus.UiApplication.ActiveUIDocument.Document.IsFamilyDocument)
            {
                RefreshListBox(v3D);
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
        // Clear comes first, so the list is rebuilt from scratch. Recorded items whose shape no
        // longer resolves in the document are unchecked.
        ViewItems.Clear();
        var view3DFromGlobalList = _views3DOnAplication.FirstOrDefault(x =>
            x.View3Did == view3D.Id &&
            x.Doc.GetHashCode() == view3D.Document.GetHashCode());

        if (view3DFromGlobalList != null)
        {
            // Проверим на предмет удаления цветной тени
            foreach (var item in view3DFromGlobalList.ViewItems)
            {
                var shape = view3DFromGlobalList.Doc.GetElement(item.ShapeId);
                if (shape == null) item.IsChecked = false;
            }

            var views3D = GetViewsFrom3DView(view3D);
            // Recorded items come before fresh ones in the concat, so GroupBy with First keeps the
            // recorded instance, along with its shape and colour, for each view id. The merged
            // list is then sorted by title with the ordinal comparer.
            var resultViewCollection = view3DFromGlobalList.ViewItems
                .Concat(views3D)
                .GroupBy(x => x.Id)
                .Select(group => group.First()).OrderBy(x => x.Title, new OrdinalStringComparer());
            SetValueViewItems(resultViewCollection);
        }
        else
        {
            var views3D = GetViewsFrom3DView(view3D);
            SetValueViewItems(views3D);
        }
    }

    /// <summary>
    /// Получение видов для отображения цветных теней на 3D виде
    /// </summary>
    /// <param name="view3D">3D вид</param>
    private List<ViewItem> GetViewsFrom3DView(View3D view3D)
    {
        var result = new List<ViewItem>();

        // Only non-template view instances of the active document are considered; the allowed view
        // types depend on IsFree.
        var viewsInProject = new FilteredElementCollector(ModPlus.UiApplication.ActiveUIDocument.Document)
            .OfCategory(BuiltInCategory.OST_Views)
            .WhereElementIsNotElementType()
            .OfClass(typeof(View))
            .OfType<View>()
            .Where(x => !x.IsTemplate);

        // Without a section box every allowed view is listed. With one, only views whose crop box
        // overlaps the section box are listed.
        if (!view3D.IsSectionBoxActive)
        {
            if (IsFree)
            {
                result.AddRange(viewsInProject
                    .Where(view => view.ViewType == ViewType.Section)
                    .Select(view => new ViewItem(view)));
            }
            else
            {
                result.AddRange(viewsInProject
                    .Where(view => view.ViewType == ViewType.Section ||
                                   view.ViewType == ViewType.CeilingPlan ||
                                   view.ViewType == ViewType.Elevation ||
                                   view.ViewType == ViewType.FloorPlan ||
                                   view.ViewType == ViewType.EngineeringPlan)
                    .Select(view => new ViewItem(view)));
            }

            result = result.OrderBy(g => g.Title, new OrdinalStringComparer()).ToList();
        }
        else
        {
            // Both boxes are turned into model coordinates through their transforms and then
            // axis-ordered by GetOutline before the overlap test.
            var box = view3D.GetSectionBox();
            var boxTransform = box.Transform;
            var sectionBoxAbsolute = GetOutline(boxTransform.OfPoint(box.Min), boxTransform.OfPoint(box.Max));

            foreach (var view in viewsInProject)
            {
                switch (IsFree)
                {
                    case true:
                        if (view.ViewType != ViewType.Section) continue;
                        break;
                    default:
                    {
                        if (view.ViewType != ViewType.Section &&
                            view.ViewType != ViewType.CeilingPlan &&
                            view.ViewType != ViewType.Elevation &&
                            view.ViewType != ViewType.FloorPlan &&
                            view.ViewType != ViewType.EngineeringPlan)
                            continue;
                        break;
                    }
                }

                var viewBoundingBox = view.CropBox;
                var viewTransform = viewBoundingBox.Transform;
                var viewPlanAbsolute = GetOutline(viewTransform.OfPoint(viewBoundingBox.Min),
                    viewTransform.OfPoint(viewBoundingBox.Max));

                // The section box is passed as main, so the tolerance widens it rather than the
                // view's box.
                if (IntersectsOutLines(sectionBoxAbsolute, viewPlanAbsolute))
                    result.Add(new ViewItem(view));
            }

            result = result.OrderBy(g => g.Title, new OrdinalStringComparer()).ToList();
        }

        return result;
    }

    /// <summary>
    /// Uses one transaction per registered 3D view, deleting each recorded shape in that entry's
    /// document.
    /// </summary>
    private void RemoveAllShapes()
    {
        foreach (var view3DonAplication in _views3DOnAplication)
        {
            using (var transaction = new Transaction(view3DonAplication.Doc, Language.GetItem("tr3")))
            {
                transaction.Start();
                // convert to List to avoid Exception "EnumFailedToMoveNext" 
                foreach (var viewItem in view3DonAplication.ViewItems.Where(x => x.ShapeId != null).ToList())
                {
                    try
                    {
                        // A shape that was never made or is already gone raises ArgumentException,
                        // which is skipped so the remaining deletions still commit.
                        view3DonAplication.Doc.Delete(viewItem.ShapeId);
                    }
                    catch (Autodesk.Revit.Exceptions.ArgumentException)
                    {
                        // Тень не создана в связи или отсутствует
                    }
                }

                transaction.Commit();
            }
        }
    }

    /// <summary>
    /// Appends without clearing; the CollectionChanged handler refilters after each item.
    /// </summary>
    private void SetValueViewItems(IEnumerable<ViewItem> viewsItems)
    {
        foreach (var viewItem in viewsItems)
        {
            ViewItems.Add(viewItem);
        }
    }

    private void ExecuteFilter()
    {
        // A blank search copies every item. Otherwise the match is a case-insensitive substring on
        // Title, for example "sec" matches "Section 1".
        FilteredViewItems = string.IsNullOrWhiteSpace(SearchTextFiltersView)
            ? new ObservableCollection<ViewItem>(_viewItems)
            : new ObservableCollection<ViewItem>(
                ViewItems.Where(person => person.Title.ToLower().Contains(
                    SearchTextFiltersView.ToLower())));
    }
    
    // A transform that turns or mirrors an axis swaps the corners on it, so each axis is ordered.
    private static Outline GetOutline(XYZ p1, XYZ p2) => new(
        new XYZ(Math.Min(p1.X, p2.X), Math.Min(p1.Y, p2.Y), Math.Min(p1.Z, p2.Z)),
        new XYZ(Math.Max(p1.X, p2.X), Math.Max(p1.Y, p2.Y), Math.Max(p1.Z, p2.Z)));

    /// <summary>
    /// Сравнение Outline
    /// </summary>
    /// <param name="main">Внешний</param>
    /// <param name="other">Внутренний</param>
    /// <returns>True если other пересекается с main (с допуском), иначе False</returns>
    private bool IntersectsOutLines(Outline main, Outline other)
    {
        // Boxes count as overlapping unless they are separated by more than 0.8 internal units on
        // some axis. For example, main max X = 10 and other min X = 10.5 still overlap, but 10.9
        // does not.
        double tolerance = 0.8d;
        
        // Each axis uses the separating test: a gap on any single axis is enough to rule out
        // overlap.
        if (main.MaximumPoint.X + tolerance < other.MinimumPoint.X || main.MinimumPoint.X - tolerance > other.MaximumPoint.X)
            return false;
        
        if (main.MaximumPoint.Y + tolerance < other.MinimumPoint.Y || main.MinimumPoint.Y - tolerance > other.MaximumPoint.Y)
            return false;
        
        if (main.MaximumPoint.Z + tolerance < other.MinimumPoint.Z || main.MinimumPoint.Z - tolerance > other.MaximumPoint.Z)
            return false;
        
        return true;
    }

    /// <summary>
    /// Назначение цвета
    /// </summary>
    /// <param name="doc">Документ</param>
    /// <param name="directShape">Фигура</param>
    /// <param name="fillPatternElement">Паттерн</param>
    /// <param name="color">Цвет</param>
    private void SetColor(
        UIDocument doc,
        DirectShape directShape,
        FillPatternElement fillPatternElement,
        Color color)
    {
        // Line colours and all four pattern slots use the same colour and solid fill, so the shape
        // reads as one flat tint in projection and cut.
        var overrideSettings = new OverrideGraphicSettings();
        overrideSettings.SetProjectionLineColor(color);
        overrideSettings.SetCutBackgroundPatternColor(color);
        overrideSettings.SetCutBackgroundPatternId(fillPatternElement.Id);
        overrideSettings.SetCutBackgroundPatternVisible(true);
        overrideSettings.SetCutForegroundPatternColor(color);
        overrideSettings.SetCutForegroundPatternId(fillPatternElement.Id);
        overrideSettings.SetCutForegroundPatternVisible(true);
        overrideSettings.SetCutLineColor(color);
        overrideSettings.SetSurfaceBackgroundPatternColor(color);
        overrideSettings.SetSurfaceBackgroundPatternId(fillPatternElement.Id);
        overrideSettings.SetSurfaceBackgroundPatternVisible(true);
        overrideSettings.SetSurfaceForegroundPatternColor(color);
        overrideSettings.SetSurfaceForegroundPatternId(fillPatternElement.Id);
        overrideSettings.SetSurfaceForegroundPatternVisible(true);
        // Transparency 50 keeps the model behind the tinted shape visible; the override applies
        // only to the active graphical view.
        overrideSettings.SetSurfaceTransparency(50);
        doc.ActiveGraphicalView.SetElementOverrides(directShape.Id, overrideSettings);
    }

    /// <summary>
    /// Copies the three channels to a WPF colour so the list can bind to the same colour as the
    /// shape.
    /// </summary>
    private System.Windows.Media.Color ToSystemColor(Color color)
    {
        return System.Windows.Media.Color.FromRgb(color.Red, color.Green, color.Blue);
    }
}

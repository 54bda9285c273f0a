/*
 * Keeps a list of sheet-group browser items that can be searched, checked and isolated, and
 * provides static helpers that move viewports on sheets so that their views line up. The search
 * string setter runs Search, which rewrites each item's IsVisible. Isolation mode writes the same
 * IsVisible flag, so whichever ran last decides what is shown. The check commands and
 * SelectedViewsCount only look at visible items. AlignViewportsByOrigin builds a sheet-space
 * offset and moves the target viewport. AlignLabelByTopCenter must run before
 * ApplyLabelToOtherViewports, because its returned sheet point is the input that the other
 * viewports reuse.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Autodesk.Revit.DB;
using mprAlignViews.Enum;
using mprAlignViews.Models;
using ModPlusAPI;
using ModPlusAPI.Mvvm;
using ModPlusStyle.Controls;

namespace mprAlignViews.UI;

/// <summary>
/// Базовый контекст для сопоставления видов
/// </summary>
public class BaseContext : ObservableObject
{
    /// <summary>
    /// Null or empty means no filter, and SearchInGroup then shows every item.
    /// </summary>
    private string? _searchString;
    /// <summary>
    /// Set only by ToggleIsolationModeCommand; tells that command which direction the next toggle
    /// goes.
    /// </summary>
    private bool _isIsolationMode;

    /// <summary>
    /// Листы с необходимыми видами
    /// </summary>
    public ObservableCollection<IBrowserItem> SheetGroups { get; } =
        new ObservableCollection<IBrowserItem>();

    /// <summary>
    /// Строка для поиска
    /// </summary>
    public string? SearchString
    {
        get => _searchString;
        set
        {
            // Skipping equal values avoids a redundant notification and a full re-run of Search.
            if (_searchString == value)
                return;

            _searchString = value;
            OnPropertyChanged(nameof(SearchString));
            // Re-filtering overwrites any visibility that isolation mode set, although
            // IsIsolationMode itself stays unchanged.
            Search();
        }
    }

    /// <summary>
    /// Есть элементы
    /// </summary>
    public bool HasSheetGroups => SheetGroups?.Count > 0;

    /// <summary>
    /// Типоразмер рамки
    /// </summary>
    public ObservableCollection<ViewportType> ViewportTypes { get; } =
        new ObservableCollection<ViewportType>();

    /// <summary>
    /// Режим изоляции
    /// </summary>
    public bool IsIsolationMode
    {
        get => _isIsolationMode;
        set
        {
            if (_isIsolationMode == value)
                return;

            _isIsolationMode = value;
            OnPropertyChanged(nameof(IsIsolationMode));
        }
    }

    /// <summary>
    /// Количество выбранных видов
    /// </summary>
    public int SelectedViewsCount => GetCheckedViews().Count();

    /// <summary>
    /// Команда для обработки: Выделить все виды
    /// </summary>
    public ICommand CheckAllCommand => new RelayCommand(
        () => SafeExecute.Execute(() => ChangeCheckStatus(true)),
        _ => SheetGroups.Any());

    /// <summary>
    /// Команда для обработки: Снять выделение со всех видов
    /// </summary>
    public ICommand UncheckAllCommand => new RelayCommand(
        () => SafeExecute.Execute(() => ChangeCheckStatus(false)),
        _ => SelectedViewsCount > 0);

    /// <summary>
    /// Команда для обработки: Режим изоляции
    /// </summary>
    public ICommand ToggleIsolationModeCommand => new RelayCommand(
        () => SafeExecute.Execute(() =>
        {
            // Entering isolation copies IsChecked into IsVisible, so every unchecked group is
            // hidden. Leaving it makes all groups visible again, which also drops any active
            // search filter.
            if (!IsIsolationMode)
            {
                foreach (IBrowserItem sheetGroup in SheetGroups)
                {
                    sheetGroup.IsVisible = sheetGroup.IsChecked;
                }

                IsIsolationMode = true;
            }
            else
            {
                foreach (IBrowserItem sheetGroup in SheetGroups)
                {
                    sheetGroup.IsVisible = true;
                }

                IsIsolationMode = false;
            }
        }),
        _ => SelectedViewsCount > 0 && SelectedViewsCount != SheetGroups.Count);

    /// <summary>
    /// Команда для обработки: Изменился статус элемента (вида)
    /// </summary>
    public static ICommand BrowserItemCheckStatusChangedCommand => new RelayCommand<MultiBindingValues>(
        objects =>
        {
            // Values[0] is the item that raised the change, and Values[1] is cast to
            // IList<object>. If the source is in that list, its new check state is copied to every
            // other BrowserView in the list.
            object eventSource = objects.Values[0];
            if (eventSource is BrowserView browserView)
            {
                List<BrowserView> items = ((IList<object>)objects.Values[1])
                    .OfType<BrowserView>().ToList();
                if (items.Contains(browserView))
                {
                    foreach (BrowserView currentView in items.Where(i => i != browserView))
                    {
                        currentView.IsChecked = browserView.IsChecked;
                    }
                }
            }
        });

    /// <summary>
    /// Команда для обработки: Изменился тип рамки
    /// </summary>
    public static ICommand BrowserItemViewportTypeChangedCommand => new RelayCommand<MultiBindingValues>(
        objects =>
        {
            // Same pattern as the check command, but it propagates the viewport type id instead of
            // the check state.
            object eventSource = objects.Values[0];
            if (eventSource is BrowserView browserView)
            {
                List<BrowserView> items = ((IList<object>)objects.Values[1])
                    .OfType<BrowserView>().ToList();
                if (items.Contains(browserView))
                {
                    foreach (BrowserView currentView in items.Where(i => i != browserView))
                    {
                        // Only visible views receive the new type, and the inequality test avoids
                        // reassigning an identical id.
                        if(currentView.IsVisible && currentView.ViewportTypeId != browserView.ViewportTypeId)
                            currentView.ViewportTypeId = browserView.ViewportTypeId;
                    }
                }
            }
        });


    /// <summary>
    /// The offset is measured from the box outline's minimum corner, and unmatched enum values map
    /// to 0, meaning the left or bottom edge. Example: a box 0.5 wide and 0.3 high with Center and
    /// Top gives an offset of (0.25, 0.3, 0). The alignment comes from the parameters, whatever the
    /// method name says.
    /// </summary>
    public static XYZ AlignLabelByTopCenter(Viewport sourceViewport, HorizontalAlignmentType horizontal, VerticalAlignmentType vertical)
    {
        var outline = sourceViewport.GetBoxOutline();

        var width = outline.MaximumPoint.X - outline.MinimumPoint.X;
        var height = outline.MaximumPoint.Y - outline.MinimumPoint.Y;

        double mappedX = horizontal switch
        {
            HorizontalAlignmentType.Center => width / 2,
            HorizontalAlignmentType.Right => width,
            _ => 0.0
        };

        double mappedY = vertical switch
        {
            VerticalAlignmentType.Top => height,
            VerticalAlignmentType.Middle => height / 2,
            _ => 0.0
        };

        var offset = new XYZ(mappedX, mappedY, 0);
        sourceViewport.LabelOffset = offset;
        // Returns the label position in sheet coordinates, so other viewports can reuse it
        // regardless of where their own boxes sit.
        var inSheetCoords = outline.MinimumPoint + offset;
        return inSheetCoords;
    }

    /// <summary>
    /// Subtracting this viewport's box minimum turns the shared sheet point into a local label
    /// offset. Example: a label point of (1.25, 0.8) and a box minimum of (1.0, 0.5) give an offset
    /// of (0.25, 0.3).
    /// </summary>
    public static void ApplyLabelToOtherViewports(XYZ labelInSheetCoords, BrowserView browserView)
    {
        var viewport = browserView.Viewport;
        var outline = viewport.GetBoxOutline();
        var newOffset = labelInSheetCoords - outline.MinimumPoint;
        viewport.LabelOffset = newOffset;
    }

    /// <summary>
    /// Координация видов по точке проекции
    /// </summary>
    public static void AlignViewportsByOrigin(Document doc, Viewport targetViewport, Viewport sourceViewport)
    {
        // Does nothing when either viewport's ViewId does not resolve to a View.
        if (doc.GetElement(sourceViewport.ViewId) is View sourceView &&
            doc.GetElement(targetViewport.ViewId) is View targetView)
        {
            XYZ sourcePoint;
            XYZ targetPoint;

            switch (sourceView.ViewType)
            {
                // Drafting views and legends are matched by the bottom-left corners of their box
                // outlines rather than by a projected model origin.
                case ViewType.DraftingView:
                case ViewType.Legend:
                    var sourceOutline = sourceViewport.GetBoxOutline();
                    var targetOutline = targetViewport.GetBoxOutline();
                    sourcePoint = sourceOutline.MinimumPoint;
                    targetPoint = targetOutline.MinimumPoint;
                    break;
                default:
                    // For other views, the model origin is mapped to the sheet, so both viewports
                    // compare the same model point.
                    sourcePoint = GetToSheetTransform(sourceViewport).OfPoint(XYZ.Zero);
                    targetPoint = GetToSheetTransform(targetViewport).OfPoint(XYZ.Zero);
                    break;
            }

            // The origin difference is in model units along the source view's axes. Dividing by
            // the target scale converts it to sheet distance: 10 along the right direction at
            // scale 100 becomes 0.1 on the sheet.
            var viewPlaneOriginDifference = GetViewPlaneOriginDifference(sourceView, targetView);
            var correctedViewPlaneOriginDifference = viewPlaneOriginDifference / targetView.Scale;
            // Adds the shift between the two sheets' title blocks, so placement is matched
            // relative to each title block rather than to the sheet origin.
            var titleBlockOffset = GetTitleBlockOffset(doc, sourceViewport.SheetId, targetViewport.SheetId);

            // Example: with sourcePoint (1, 1), targetPoint (0.8, 1.2) and the other terms zero,
            // the target moves by (0.2, -0.2). Z is forced to 0 because the move stays in the
            // sheet plane.
            var offset = new XYZ(
                sourcePoint.X - targetPoint.X + correctedViewPlaneOriginDifference.X + titleBlockOffset.X,
                sourcePoint.Y - targetPoint.Y + correctedViewPlaneOriginDifference.Y + titleBlockOffset.Y,
                0);

            ElementTransformUtils.MoveElement(doc, targetViewport.Id, offset);
        }
    }

    /// <summary>
    /// Prefers the transform Revit reports and falls back to one rebuilt from the view outline and
    /// viewport box when that call throws.
    /// </summary>
    public static Transform? GetToSheetTransform(Viewport viewport)
    {
        Document doc = viewport.Document;
        var view = doc.GetElement(viewport.ViewId) as View;
        Transform projection = TryGetProjectionToSheetTransform(viewport);
        return projection ?? GetPaperToSheetTransform(viewport, view);
    }

    /// <summary>
    /// Any exception becomes null, which tells the caller to use the fallback.
    /// </summary>
    private static Transform? TryGetProjectionToSheetTransform(Viewport viewport)
    {
        try
        {
            return viewport.GetProjectionToSheetTransform();
        }
        catch (System.Exception)
        {
            return null;
        }
    }

    private static Transform GetPaperToSheetTransform(Viewport viewport, View? view)
    {
        // The view outline centre is taken in the view's U/V paper coordinates.
        var outline = view.Outline;
        var center = new XYZ((outline.Min.U + outline.Max.U) / 2, (outline.Min.V + outline.Max.V) / 2, 0);
        var box = viewport.GetBoxOutline();
        var sheetCenter = (box.MinimumPoint + box.MaximumPoint) / 2;

        // Quarter-turn viewports are rotated by the same angle as on the sheet, and the origin maps
        // the view outline centre onto the viewport box centre.
        var transformRotation = viewport.Rotation switch
        {
            ViewportRotation.Counterclockwise => Transform.CreateRotation(XYZ.BasisZ, Math.PI / 2),
            ViewportRotation.Clockwise => Transform.CreateRotation(XYZ.BasisZ, -Math.PI / 2),
            _ => Transform.Identity
        };

        // Only the basis vectors are taken from the rotation. The origin is then chosen so that
        // OfPoint(center) lands exactly on sheetCenter.
        Transform transformOffset = Transform.Identity;
        transformOffset.BasisX = transformRotation.BasisX;
        transformOffset.BasisY = transformRotation.BasisY;
        transformOffset.BasisZ = transformRotation.BasisZ;
        transformOffset.Origin = sheetCenter - transformRotation.OfPoint(center);

        return transformOffset;
    }

    /// <summary>
    /// Получает разницу в размещении видовых экранов на листах.
    /// </summary>
    /// <param name="doc">Документ.</param>
    /// <param name="sourceSheetId">ID исходного листа.</param>
    /// <param name="targetSheetId">ID целевого листа.</param>
    /// <returns>Разница в размещении видовых экранов на листах.</returns>
    private static XYZ GetTitleBlockOffset(Document doc, ElementId sourceSheetId, ElementId targetSheetId)
    {
        // Yields target minus source. When neither sheet has a title block, both positions are
        // Zero and the result is Zero.
        var sourceTitleBlockPosition = GetTitleBlockPosition(doc, sourceSheetId);
        var targetTitleBlockPosition = GetTitleBlockPosition(doc, targetSheetId);

        return targetTitleBlockPosition - sourceTitleBlockPosition;
    }

    /// <summary>
    /// Получает позицию штампа для указанного листа.
    /// </summary>
    /// <param name="doc">Документ.</param>
    /// <param name="sheetId">ID листа.</param>
    /// <returns>Координаты вставки семейства штампа, если ничего не найдено - XYZ.Zero.</returns>
    private static XYZ GetTitleBlockPosition(Document doc, ElementId sheetId)
    {
        // Пытаемся получить семейства для указанного листа у которых категория - штамп
        var collector = new FilteredElementCollector(doc, sheetId).OfClass(typeof(FamilyInstance))
            .Cast<FamilyInstance>().Where(fi =>
                fi.Symbol.Family.FamilyCategory.Id == new ElementId(BuiltInCategory.OST_TitleBlocks)).ToList();

        // A sheet without a title block counts as positioned at the origin.
        if (collector.Count == 0)
            return XYZ.Zero;

        if (collector.Count == 1)
            return (collector[0].Location as LocationPoint)?.Point;
        
        // В случае, если несколько штампов
        // Берем наиболее близкий к точке XYZ(0, 0, 0)
        return (collector.OrderBy(tb => (tb.Location as LocationPoint)?.Point.DistanceTo(XYZ.Zero)).First().Location as LocationPoint)
            ?.Point;
    }

    /// <summary>
    /// Получает разницу начал обзора видов.
    /// </summary>
    /// <param name="sourceView">Исходный вид.</param>
    /// <param name="targetView">Целевой вид.</param>
    /// <returns>XYZ разница начал обзора видов.</returns>
    private static XYZ GetViewPlaneOriginDifference(View sourceView, View targetView)
    {
        // Projecting onto the source view's right and up directions gives in-plane components and
        // drops depth.
        var diff = targetView.Origin - sourceView.Origin;
        var x = diff.DotProduct(sourceView.RightDirection);
        var y = diff.DotProduct(sourceView.UpDirection);
        var z = 0d;

        return new XYZ(x, y, z);
    }

    /// <summary>
    /// Поиск
    /// </summary>
    private void Search()
    {
        // Only the top-level items in SheetGroups are filtered.
        foreach (IBrowserItem sheetGroup in SheetGroups)
        {
            SearchInGroup(sheetGroup);
        }

        OnPropertyChanged(nameof(Search));
    }

    /// <summary>
    /// Поиск по элементам
    /// </summary>
    /// <param name="browserItem">Элемент</param>
    private void SearchInGroup(IBrowserItem browserItem)
    {
        if (string.IsNullOrEmpty(SearchString))
        {
            browserItem.IsVisible = true;
        }
        else
        {
            // Case-insensitive ordinal substring test, so "a1" matches "Sheet A1".
            var containsSearchString = browserItem.Name.IndexOf(SearchString, StringComparison.OrdinalIgnoreCase) >= 0;
            browserItem.IsVisible = containsSearchString;
        }
    }

    /// <summary>
    /// Выбранные виды
    /// </summary>
    private IEnumerable<IBrowserItem> GetCheckedViews()
    {
        // Hidden items are excluded, so checked items filtered out by search count neither toward
        // SelectedViewsCount nor in the command guards.
        return SheetGroups.Where(i => i.IsChecked && i.IsVisible);
    }

    /// <summary>
    /// Изменение статуса выбора для всех видов
    /// </summary>
    /// <param name="checkStatus">Статус выбора. True - для всех поставить выбор видов.</param>
    private void ChangeCheckStatus(bool checkStatus)
    {
        foreach (var sheetGroup in SheetGroups)
        {
            // Only visible items change, so Check All after a search affects only the matching
            // items.
            if (sheetGroup.IsVisible)
                sheetGroup.IsChecked = checkStatus;
        }
    }
}

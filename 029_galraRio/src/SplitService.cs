/*
 * Splits Revit walls and columns vertically into stacked pieces and then optionally shifts the
 * offsets at the joints, all inside one transaction group. Split picks an ordered list of
 * horizontal cut elements from the context type. These are selected levels, reference planes,
 * floors and beams, or synthetic cuts computed per element from a maximum height, an exact height
 * or a piece count. The list goes to SplitWallsWhile or SplitColumnsWhile, which repeatedly cut
 * one piece at a time, append the new upper piece and flag the bottom and top pieces. Wall cuts
 * rebind constraints to levels found in the shared level list and re-trim any profile sketch,
 * column cuts split at a fraction of the centerline, and failures are reported to the result
 * service and skipped.
 */
namespace galraRio;

using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Context;
using Enums;
using global::RenbeRia.Utils;
using ModPlusAPI;
using Wrappers;

/// <summary>
/// Сервис разрезания конструкций
/// </summary>
public class SplitService
{
    private readonly Document _doc;
    /// <summary>
    /// Set from the context in every mode except by-levels and never cleared, so a by-levels run
    /// keeps whatever an earlier call stored. Only the non-level branch of the wall Split reads it,
    /// and it throws when this is null.
    /// </summary>
    private WallTopBound? _wallTopBound;
    private readonly ModPlusAPI.Services.ResultService _resultService;
    /// <summary>
    /// Every level the caller supplies, used by the nearest-level lookups as constraint candidates,
    /// independent of which levels were ticked as cut elements.
    /// </summary>
    private readonly List<LevelWrapper> _allLevels;
    /// <summary>
    /// Added directly to elevations when building sketch trimming planes and passed to the offset
    /// increase methods after splitting; both offsets at zero turn the offset step off.
    /// </summary>
    private readonly double _topOffset;
    private readonly double _bottomOffset;

    /// <summary>
    /// Инициализирует новый экземпляр класса <see cref="SplitService" />
    /// </summary>
    /// <param name="uiApplication">UIApplication</param>
    /// <param name="resultService">ResultService</param>
    /// <param name="allLevels">Все уровни</param>
    /// <param name="topOffset">Дополнительное смещение верха</param>
    /// <param name="bottomOffset">Дополнительное смещение низа</param>
    public SplitService(UIApplication uiApplication, ModPlusAPI.Services.ResultService resultService, List<LevelWrapper> allLevels, double topOffset, double bottomOffset)
    {
        _resultService = resultService;
        _allLevels = allLevels;
        _topOffset = topOffset;
        _bottomOffset = bottomOffset;
        // Every transaction, group and sketch edit in this class runs against this document.
        _doc = uiApplication.ActiveUIDocument.Document;
    }

    /// <summary>
    /// Разрезает элементы
    /// </summary>
    /// <param name="walls">Стены</param>
    /// <param name="columns">Колонны</param>
    /// <param name="context">Контекст разрезания</param>
    public void Split(List<WallWrapper> walls, List<ColumnWrapper> columns, IPartContext context)
    {
        // The many per-cut and per-offset transactions below are assimilated into one group named
        // after the plugin, so the whole run becomes a single undo entry.
        InvokeInTransactionGroup(Language.GetPluginLocalName(ModPlusConnector.Instance), () =>
        {
            switch (context)
            {
                case ByLevelsContext byLevelsContext:
                    {
                        // Only ticked levels are used, sorted bottom to top, because the split
                        // loops try cut elements in list order and restart from the first after
                        // every success.
                        var allSelectedLevels = byLevelsContext.Levels
                            .Where(l => l.IsChecked)
                            .OrderBy(l => l.Z)
                            .ToList();
                        // SplitWallsWhile appends new pieces to this same list instance, so the
                        // later IncreaseOffsets call sees every piece without reassigning walls.
                        if (walls.Any())
                            SplitWalls(walls, allSelectedLevels);
                        if (columns.Any())
                            SplitColumns(columns, allSelectedLevels);

                        break;
                    }

                case ByReferencePlanesContext referencePlanesContext:
                    {
                        // Must be stored before splitting because wall cuts by anything other than
                        // a level need it to bind the tops.
                        _wallTopBound = referencePlanesContext.WallTopBound;
                        var allSelectedReferencePlanes = referencePlanesContext.ReferencePlanes
                            .OrderBy(p => p.Z)
                            .ToList();
                        if (walls.Any())
                            SplitWalls(walls, allSelectedReferencePlanes);
                        if (columns.Any())
                            SplitColumns(columns, allSelectedReferencePlanes);

                        break;
                    }

                case ByElementsContext byElementsContext:
                    {
                        _wallTopBound = byElementsContext.WallTopBound;
                        // Floors and beams are merged into one list and sorted together by
                        // elevation, so slabs and beams interleave in cutting order.
                        var allSelectedElements = byElementsContext.Floors
                            .OfType<ISplitByElement>()
                            .Concat(byElementsContext.Beams)
                            .OrderBy(l => l.Z)
                            .ToList();
                        if (walls.Any())
                            SplitWallsWhile(walls, allSelectedElements);
                        if (columns.Any())
                            SplitColumnsWhile(columns, allSelectedElements);

                        break;
                    }

                case MaximumHeightContext maximumHeightContext:
                    {
                        _wallTopBound = maximumHeightContext.WallTopBound;
                        var allWalls = new List<WallWrapper>();
                        var allColumns = new List<ColumnWrapper>();
                        // The context value is converted with MmToFt before it is compared with
                        // element heights taken from the model.
                        double maximumHeight = NumericExtensions.MmToFt(maximumHeightContext.MaximumHeight);
                        // Each element gets its own cut list, since the cuts are spaced from that
                        // element's own bottom and top, and is split alone in a one-item list.
                        foreach (var wall in walls)
                        {
                            var splitByElements = GetCustomSplitByElements(wall, maximumHeight);
                            // Elements that need no cut are not added, so they drop out of the
                            // lists handed to IncreaseOffsets.
                            if (splitByElements.Any())
                                allWalls.AddRange(SplitWallsWhile(new List<WallWrapper> { wall }, splitByElements));
                        }

                        foreach (var column in columns)
                        {
                            var splitByElements = GetCustomSplitByElements(column, maximumHeight);
                            if (splitByElements.Any())
                                allColumns.AddRange(SplitColumnsWhile(new List<ColumnWrapper> { column }, splitByElements));
                        }

                        // Replaces the input lists with the collected pieces so that offset
                        // increases apply only to elements handled in this mode.
                        walls = allWalls;
                        columns = allColumns;

                        break;
                    }

                case ExactHeightContext exactHeightContext:
                    {
                        _wallTopBound = exactHeightContext.WallTopBound;
                        var allWalls = new List<WallWrapper>();
                        var allColumns = new List<ColumnWrapper>();
                        double exactHeight = NumericExtensions.MmToFt(exactHeightContext.ExactHeight);
                        // Decides where the shorter leftover piece ends up when the height is not
                        // a whole multiple of the exact height.
                        var remainderOffset = exactHeightContext.RemainderOffset;
                        foreach (var wall in walls)
                        {
                            var splitByElements = GetCustomSplitByElements(wall, exactHeight, remainderOffset);
                            if (splitByElements.Any())
                                allWalls.AddRange(SplitWallsWhile(new List<WallWrapper> { wall }, splitByElements));
                        }

                        foreach (var column in columns)
                        {
                            var splitByElements = GetCustomSplitByElements(column, exactHeight, remainderOffset);
                            if (splitByElements.Any())
                                allColumns.AddRange(SplitColumnsWhile(new List<ColumnWrapper> { column }, splitByElements));
                        }

                        walls = allWalls;
                        columns = allColumns;

                        break;
                    }

                case CountContext countContext:
                    {
                        _wallTopBound = countContext.WallTopBound;
                        var allWalls = new List<WallWrapper>();
                        var allColumns = new List<ColumnWrapper>();
                        // A count of one gives a step equal to the full height and so no cuts; a
                        // count of zero gives an infinite step and also no cuts.
                        int count = countContext.Count;
                        foreach (var wall in walls)
                        {
                            var splitByElements = GetCustomSplitByElements(wall, count);
                            if (splitByElements.Any())
                                allWalls.AddRange(SplitWallsWhile(new List<WallWrapper> { wall }, splitByElements));
                        }

                        foreach (var column in columns)
                        {
                            var splitByElements = GetCustomSplitByElements(column, count);
                            if (splitByElements.Any())
                                allColumns.AddRange(SplitColumnsWhile(new List<ColumnWrapper> { column }, splitByElements));
                        }

                        walls = allWalls;
                        columns = allColumns;

                        break;
                    }
            }

            // Runs for every mode inside the same group, after all cuts have been made.
            IncreaseOffsets(walls, columns);
        });
    }

    private void SplitWalls(List<WallWrapper> walls, List<LevelWrapper> levels)
    {
        // These four overloads only upcast the wrappers so that levels and reference planes share
        // the generic split loops.
        SplitWallsWhile(walls, levels.Select(l => (ISplitByElement)l).ToList());
    }

    private void SplitColumns(List<ColumnWrapper> columns, List<LevelWrapper> levels)
    {
        SplitColumnsWhile(columns, levels.Select(l => (ISplitByElement)l).ToList());
    }

    private void SplitWalls(List<WallWrapper> walls, List<ReferencePlaneWrapper> referencePlanes)
    {
        SplitWallsWhile(walls, referencePlanes.Select(l => (ISplitByElement)l).ToList());
    }

    private void SplitColumns(List<ColumnWrapper> columns, List<ReferencePlaneWrapper> referencePlanes)
    {
        SplitColumnsWhile(columns, referencePlanes.Select(l => (ISplitByElement)l).ToList());
    }

    private void InvokeInTransactionGroup(string transactionName, Action action)
    {
        // Assimilate merges the committed inner transactions into the group's single entry.
        using (var tg = new TransactionGroup(_doc, transactionName))
        {
            tg.Start();
            action();
            tg.Assimilate();
        }
    }

    /// <summary>
    /// Each pass walks the cut elements in order and, for each, the walls in order. The first
    /// successful cut appends the upper piece and breaks out of both loops, because adding to a
    /// List during its foreach would make the enumerator throw. A new pass then starts from the
    /// first cut element. Ending depends on CanBeSplittedBy rejecting every remaining pair, and the
    /// pass counter throws OverflowException after one million passes. The same list instance is
    /// returned.
    /// </summary>
    private List<WallWrapper> SplitWallsWhile(List<WallWrapper> walls, List<ISplitByElement> splitByElements)
    {
        bool whileCondition;
        int stepCount = 0;

        do
        {
            stepCount++;
            if (stepCount > 1000000)
                throw new OverflowException();

            whileCondition = false;

            foreach (var levelWrapper in splitByElements)
            {
                // Stops trying later cut elements once this pass has already modified the list.
                if (whileCondition)
                    break;

                foreach (var wall in walls)
                {
                    if (wall.CanBeSplittedBy(levelWrapper))
                    {
                        var splittedWall = Split(wall, levelWrapper);
                        // A failed cut returns null after being reported, and the loop moves on to
                        // the next wall.
                        if (splittedWall != null)
                        {
                            // Flag bookkeeping keeps the lowest piece as BottomPart and only the
                            // newest upper piece as TopPart. Example: W cut at 3 makes W bottom
                            // and P1 top; P1 cut at 6 loses TopPart without gaining BottomPart,
                            // and P2 becomes top, leaving P1 as a middle piece.
                            if (!wall.BottomPart && !wall.TopPart)
                                wall.BottomPart = true;

                            if (wall.TopPart)
                                wall.TopPart = false;

                            splittedWall.TopPart = true;
                            wall.Splited = true;
                            splittedWall.Splited = true;
                            walls.Add(splittedWall);
                            whileCondition = true;

                            break;
                        }
                    }
                }
            }
        }
        while (whileCondition);

        return walls;
    }

    /// <summary>
    /// Uses the same pass-and-restart scheme as SplitWallsWhile, with the same flag updates. It
    /// also records how far each new upper piece must be raised when the cut element has thickness.
    /// </summary>
    private List<ColumnWrapper> SplitColumnsWhile(List<ColumnWrapper> columns, List<ISplitByElement> splitByElements)
    {
        bool whileCondition;
        int stepCount = 0;
        // Pairs of a new upper piece and the thickness it must be lifted by, applied only after
        // all cutting is finished.
        var columnOffsetsToIncrease = new List<(ColumnWrapper Column, double Offset)>();
        do
        {
            stepCount++;
            if (stepCount > 1000000)
                throw new OverflowException();

            whileCondition = false;

            foreach (var levelWrapper in splitByElements)
            {
                if (whileCondition)
                    break;

                foreach (var column in columns)
                {
                    if (column.CanBeSplittedBy(levelWrapper))
                    {
                        var splittedColumn = Split(column, levelWrapper);
                        if (splittedColumn != null)
                        {
                            if (!column.BottomPart && !column.TopPart)
                                column.BottomPart = true;

                            if (column.TopPart)
                                column.TopPart = false;

                            splittedColumn.TopPart = true;
                            column.Splited = true;
                            splittedColumn.Splited = true;
                            columns.Add(splittedColumn);
                            whileCondition = true;

                            // Floors and beams give their thickness, so the upper piece starts at
                            // their top face; levels, reference planes and computed cuts give zero
                            // and are not recorded.
                            var offsetToIncrease = levelWrapper switch
                            {
                                FloorWrapper floorWrapper => floorWrapper.Thickness,
                                BeamWrapper beamWrapper => beamWrapper.Thickness,
                                _ => 0
                            };
                            if (offsetToIncrease > 0)
                                columnOffsetsToIncrease.Add((splittedColumn, offsetToIncrease));

                            break;
                        }
                    }
                }
            }
        }
        while (whileCondition);

        // Each lift runs in its own transaction inside the outer group and raises the bottom
        // offset by the recorded thickness.
        foreach (var tuple in columnOffsetsToIncrease)
        {
            var column = tuple.Column;
            var offset = tuple.Offset;
            using (var t = new Transaction(_doc, "Increase column offset"))
            {
                t.Start();
                column.IncreaseBottomOffset(offset);
                t.Commit();
            }
        }

        return columns;
    }

    /// <summary>
    /// Returns the new upper piece. The original wall becomes the lower piece and is rebound in
    /// place, and any profile sketch is removed before duplicating and rebuilt afterwards. On any
    /// exception it reports the error and returns null.
    /// </summary>
    private WallWrapper? Split(WallWrapper wall, ISplitByElement splitByElement)
    {
        try
        {
            // Для обеспечения корректного редактирования сначала удалим и запомним эскиз - и только после этого разделим
            var sourceSketchProfile = wall.GetCopySketchProfile();
            WallWrapper result;
            using (var t = new Transaction(_doc, "Split wall"))
            {
                t.Start();
                WarningSwallower.Set(t);
                wall.RemoveProfileSketch();
                // The duplicate becomes the upper piece and the original wall stays as the lower
                // piece.
                result = wall.Duplicate();
                if (splitByElement is LevelWrapper levelWrapper)
                {
                    // The upper piece starts exactly at the level with no offset.
                    result.SetBottomConstraint(levelWrapper);
                    result.SetBottomOffset(0);

                    // With an unconnected height, the upper piece keeps the part above the level.
                    // Example: bottom 0, height 10, level at 4 gives 10 - (4 - 0) = 6.
                    if (result.TopConstraint == null)
                        result.SetUserHeight(wall.UserHeight - (splitByElement.Z - wall.GetBottomZ()));
                    else
                        result.SetTopConstraint(wall.TopConstraint);

                    // The lower piece is changed only after its UserHeight and bottom were read
                    // above, because those reads depend on the old top.
                    wall.SetTopConstraint(levelWrapper);
                    wall.SetTopOffset(0);
                }
                else
                {
                    if (_wallTopBound == null)
                        throw new NullReferenceException("WallTopBound not set");
                    
                    // Top
                    double oldTopZ = result.GetTopZ();
                    // For floors and beams the upper piece starts at their top face, Z plus
                    // thickness, while the lower piece still ends at Z. This leaves a gap equal to
                    // the thickness.
                    var bottomZ = splitByElement switch
                    {
                        FloorWrapper floorWrapper => floorWrapper.Z + floorWrapper.Thickness,
                        BeamWrapper beamWrapper => beamWrapper.Z + beamWrapper.Thickness,
                        _ => splitByElement.Z
                    };
                    // Prefers the closest level at or below the start height and falls back to the
                    // closest level overall. Example: start 12.5 with levels 0, 10 and 20 binds to
                    // 10 with offset 2.5; with only a level at 15 it binds to 15 with offset -2.5.
                    var nearestBelowLevel = GetNearestBelowLevel(bottomZ) ?? GetNearestLevel(bottomZ);
                    result.SetBottomConstraint(nearestBelowLevel);
                    // Both branches store the same signed difference, bottomZ minus the level
                    // elevation.
                    if (bottomZ > nearestBelowLevel.Z)
                        result.SetBottomOffset(bottomZ - nearestBelowLevel.Z);
                    else
                        result.SetBottomOffset(-(nearestBelowLevel.Z - bottomZ));

                    // Bottom
                    switch (_wallTopBound)
                    {
                        // Nearest level
                        case WallTopBound.NearestLevel:
                            {
                                // The lower piece's top is bound to the level closest to the cut
                                // and offset by the signed distance. Example: cut at 10.3 with
                                // levels 0, 10 and 20 gives level 10, offset 0.3.
                                var nearestLevel = GetNearestLevel(splitByElement.Z);
                                wall.SetTopConstraint(nearestLevel);
                                if (splitByElement.Z > nearestLevel.Z)
                                    wall.SetTopOffset(splitByElement.Z - nearestLevel.Z);
                                else
                                    wall.SetTopOffset(-(nearestLevel.Z - splitByElement.Z));

                                // The upper piece keeps the original top elevation, rebound to the
                                // level closest to it.
                                nearestLevel = GetNearestLevel(oldTopZ);
                                result.SetTopConstraint(nearestLevel);
                                if (oldTopZ > nearestLevel.Z)
                                    result.SetTopOffset(oldTopZ - nearestLevel.Z);
                                else
                                    result.SetTopOffset(-(nearestLevel.Z - oldTopZ));
                                break;
                            }

                        // Nearest above level
                        case WallTopBound.NearestAboveLevel:
                            {
                                // Only a level strictly above qualifies, so the offset is zero or
                                // negative; with no such level the piece falls back to an
                                // unconnected height.
                                var nearestAboveLevel = GetNearestAboveLevel(splitByElement.Z);
                                if (nearestAboveLevel != null)
                                {
                                    wall.SetTopConstraint(nearestAboveLevel);
                                    wall.SetTopOffset(-(nearestAboveLevel.Z - splitByElement.Z));
                                }
                                else
                                {
                                    wall.SetUserHeight(splitByElement.Z - wall.GetBottomZ());
                                }

                                nearestAboveLevel = GetNearestAboveLevel(oldTopZ);
                                if (nearestAboveLevel != null)
                                {
                                    result.SetTopConstraint(nearestAboveLevel);
                                    result.SetTopOffset(-(nearestAboveLevel.Z - oldTopZ));
                                }
                                else
                                {
                                    // Uses the upper piece's bottom as already set above, so this
                                    // must stay after the bottom constraint and offset calls.
                                    result.SetUserHeight(oldTopZ - result.GetBottomZ());
                                }

                                break;
                            }

                        // Unbounded
                        case WallTopBound.Unbound:
                            // Both pieces become unconnected, with heights measured from their
                            // current bottoms up to the cut and up to the old top.
                            wall.SetUserHeight(splitByElement.Z - wall.GetBottomZ());
                            result.SetUserHeight(oldTopZ - result.GetBottomZ());
                            break;

                        default:
                            // Thrown inside the try, so an unknown mode is reported like any
                            // failed cut and the wall is left unsplit for this cut element.
                            throw new ArgumentOutOfRangeException(nameof(_wallTopBound), $"Unsupported wall bound option {_wallTopBound}");
                    }
                }

                // Atempt to recreate profile sketch
                if (sourceSketchProfile.Any())
                {
                    // Both pieces get a sketch again if the original had one; the actual trimming
                    // happens after commit, because sketch changes are only visible once the
                    // document has updated.
                    wall.CreateProfileSketch();
                    result.CreateProfileSketch();
                }

                t.Commit();
            }

            // Изменение эскиза стены сработает только после обновления документа, поэтому внутри транзакции нельзя проверить результат
            // Для корректного редактирования необходимо сделать сначала профиль первой стены - изменить его, а только потом делать выборку
            // всех отрезков новой - сделав предварительно копию эскиза
            if (sourceSketchProfile.Any())
            {
                // The lower piece is trimmed at its top plus the top offset, and below at its
                // bottom only when the bottom offset is negative. The upper piece is trimmed at
                // its own top and at its bottom plus the bottom offset.
                var belowZ = _bottomOffset < 0 ? _bottomOffset : 0;
                EditSketch(wall, GetPlane(wall.GetTopZ() + _topOffset), GetPlane(wall.GetBottomZ() + belowZ), sourceSketchProfile);
                EditSketch(result, GetPlane(result.GetTopZ()), GetPlane(result.GetBottomZ() + _bottomOffset), sourceSketchProfile);
            }

            return result;
        }
        catch (Exception ex)
        {
            // The message key depends on the type of cut element, and the wall id is attached so
            // the user can find the element that was not split.
            if (splitByElement is LevelWrapper)
                _resultService.Add($"{Language.GetItem("err1")} {splitByElement.Id}: {ex.Message}", wall.Id.ToString(), ModPlusAPI.Enums.ResultItemType.CompleteWithErrors);
            else if (splitByElement is ReferencePlaneWrapper)
                _resultService.Add($"{Language.GetItem("err2")} {splitByElement.Id}: {ex.Message}", wall.Id.ToString(), ModPlusAPI.Enums.ResultItemType.CompleteWithErrors);
            else if (splitByElement is FloorWrapper)
                _resultService.Add($"{Language.GetItem("err10")} {splitByElement.Id}: {ex.Message}", wall.Id.ToString(), ModPlusAPI.Enums.ResultItemType.CompleteWithErrors);
            else if (splitByElement is BeamWrapper)
                _resultService.Add($"{Language.GetItem("err11")} {splitByElement.Id}: {ex.Message}", wall.Id.ToString(), ModPlusAPI.Enums.ResultItemType.CompleteWithErrors);
            else
                _resultService.Add(Language.GetItem("err3") + ": " + ex.Message, wall.Id.ToString(), ModPlusAPI.Enums.ResultItemType.CompleteWithErrors);

            return null;
        }
    }

    /// <summary>
    /// Replaces the wall's sketch with the saved profile clipped to the horizontal band between the
    /// two planes. Crossing lines are cut at the planes, and the crossing points are joined to
    /// close each loop. Only straight lines can be clipped: other curve types that cross a plane
    /// throw. The wall is then flagged so the later offset step skips it.
    /// </summary>
    private void EditSketch(WallWrapper wall, Plane abovePlane, Plane belowPlane, List<List<Curve>> sourceSketchProfile)
    {
        double aboveZ = abovePlane.Origin.Z;
        double belowZ = belowPlane.Origin.Z;

        var sketch = (Sketch)_doc.GetElement(wall.GetSketchId());
        using (var sketchEdit = new SketchEditScope(_doc, "Cut wall sketch"))
        {
            sketchEdit.Start(sketch.Id);

            using (var t = new Transaction(_doc, "Modify sketch"))
            {
                t.Start();

                // Удаляем старые линии
                foreach (var curveToDelete in sketch
                             .Profile
                             .OfType<CurveArray>()
                             .SelectMany(ca => ca.OfType<Curve>()))
                {
                    // Every current sketch curve is deleted first, since the loops are rebuilt
                    // entirely from the copy taken before the split.
                    _doc.Delete(curveToDelete.Reference.ElementId);
                }

                // Копируем
                foreach (var curveList in sourceSketchProfile)
                {
                    var newCurves = new List<Curve>();
                    var intersectionAboveCurves = new List<XYZ>();
                    var intersectionBelowCurves = new List<XYZ>();
                    foreach (var curve in curveList)
                    {
                        var endPoint0 = curve.GetEndPoint(0);
                        var endPoint1 = curve.GetEndPoint(1);

                        if (endPoint0.Z > aboveZ && endPoint1.Z > aboveZ) // Пропускаем курву, если все её точки выше среза
                            continue;

                        if (endPoint0.Z < belowZ && endPoint1.Z < belowZ) // Пропускаем курву, если все её точки ниже среза
                            continue;

                        // Both endpoints inside or on the band keep the curve as it is; anything
                        // else crosses a plane and must be clipped.
                        if (endPoint0.Z <= aboveZ && endPoint1.Z <= aboveZ && endPoint0.Z >= belowZ && endPoint1.Z >= belowZ) // Курва полностью в срезе
                        {
                            newCurves.Add(curve);
                        }
                        else
                        {
                            if (curve is Line line)
                            {
                                var splittedLine = line;
                                if (endPoint0.Z > aboveZ || endPoint1.Z > aboveZ)
                                {
                                    // Each crossing of the top plane is remembered so the cut edge
                                    // along that plane can be drawn later.
                                    var intersectionAbove = splittedLine.GetLinePlaneIntersection(abovePlane, out _);
                                    intersectionAboveCurves.Add(intersectionAbove);
                                    // When one end lies exactly on the plane and the other above
                                    // it, nothing inside remains, so only the crossing point is
                                    // kept.
                                    if (endPoint0.Z == aboveZ || endPoint1.Z == aboveZ)
                                        continue;

                                    // Keeps the part from the endpoint below the plane up to the
                                    // crossing point.
                                    splittedLine = endPoint0.Z < aboveZ
                                        ? Line.CreateBound(endPoint0, intersectionAbove)
                                        : Line.CreateBound(endPoint1, intersectionAbove);
                                }

                                // Endpoints are re-read because the line may already have been
                                // clipped at the top. Example: a line from -2 to 12 with the band
                                // 0 to 10 becomes -2 to 10 and then 10 to 0.
                                endPoint0 = splittedLine.GetEndPoint(0);
                                endPoint1 = splittedLine.GetEndPoint(1);
                                if (endPoint0.Z < belowZ || endPoint1.Z < belowZ)
                                {
                                    var intersectionBelow = splittedLine.GetLinePlaneIntersection(belowPlane, out _);
                                    intersectionBelowCurves.Add(intersectionBelow);
                                    splittedLine = endPoint0.Z < belowZ
                                        ? Line.CreateBound(endPoint1, intersectionBelow)
                                        : Line.CreateBound(endPoint0, intersectionBelow);
                                }

                                newCurves.Add(splittedLine);
                            }
                            else
                            {
                                throw new InvalidOperationException("Cannot process not line sketch curve");
                            }
                        }
                    }

                    // Create intersections
                    for (var i = 1; i < intersectionAboveCurves.Count; i += 2)
                        newCurves.Add(Line.CreateBound(intersectionAboveCurves[i - 1], intersectionAboveCurves[i]));

                    for (var i = 1; i < intersectionBelowCurves.Count; i += 2)
                        newCurves.Add(Line.CreateBound(intersectionBelowCurves[i - 1], intersectionBelowCurves[i]));

                    // Ordering + Create
                    newCurves.Orient();
                    foreach (var newCurveToCreate in newCurves)
                    {
                        // Curves are recreated as model curves on the original sketch plane,
                        // inside the sketch edit scope.
                        _doc.Create.NewModelCurve(newCurveToCreate, sketch.SketchPlane);
                    }
                }

                t.Commit();
            }

            sketchEdit.Commit(new WarningSwallower());
        }

        // Marks the wall so IncreaseWallOffsets skips it, because its extent now comes from the
        // trimmed sketch.
        wall.SketchApplied = true;
    }

    /// <summary>
    /// Splits the column at the point where its centerline meets the cut plane, inside one
    /// transaction. On failure it reports the error and returns null, so the split loop tries the
    /// next column.
    /// </summary>
    private ColumnWrapper? Split(ColumnWrapper column, ISplitByElement splitByElement)
    {
        try
        {
            ColumnWrapper result;
            using (var t = new Transaction(_doc, "Split column"))
            {
                t.Start();
                WarningSwallower.Set(t);
                column.Centerline.GetLinePlaneIntersection(splitByElement.Plane, out var intersectionParameter);
                var parameter1 = column.GetStartParameter();
                var parameter2 = column.GetEndParameter();
                // Converts the intersection parameter into a fraction from start to end. Example:
                // start 0, end 12 and intersection 3 give 0.25.
                double parameter0IsStart = (intersectionParameter - parameter1) / (parameter2 - parameter1);
                result = column.Split(parameter0IsStart);
                t.Commit();
            }

            return result;
        }
        catch (Exception ex)
        {
            if (splitByElement is LevelWrapper)
                _resultService.Add($"{Language.GetItem("err4")} {splitByElement.Id}: {ex.Message}", column.Id.ToString(), ModPlusAPI.Enums.ResultItemType.CompleteWithErrors);
            else if (splitByElement is ReferencePlaneWrapper)
                _resultService.Add($"{Language.GetItem("err5")} {splitByElement.Id}: {ex.Message}", column.Id.ToString(), ModPlusAPI.Enums.ResultItemType.CompleteWithErrors);
            else if (splitByElement is FloorWrapper)
                _resultService.Add($"{Language.GetItem("err13")} {splitByElement.Id}: {ex.Message}", column.Id.ToString(), ModPlusAPI.Enums.ResultItemType.CompleteWithErrors);
            else if (splitByElement is BeamWrapper)
                _resultService.Add($"{Language.GetItem("err14")} {splitByElement.Id}: {ex.Message}", column.Id.ToString(), ModPlusAPI.Enums.ResultItemType.CompleteWithErrors);
            else
                _resultService.Add(Language.GetItem("err6") + ": " + ex.Message, column.Id.ToString(), ModPlusAPI.Enums.ResultItemType.CompleteWithErrors);

            return null;
        }
    }

    private void IncreaseOffsets(List<WallWrapper> walls, List<ColumnWrapper> columns)
    {
        // When both offsets are zero, no per-element transactions are started at all.
        if (_topOffset != 0 || _bottomOffset != 0)
        {
            IncreaseWallOffsets(walls);
            IncreaseColumnOffsets(columns);
        }
    }

    private void IncreaseWallOffsets(List<WallWrapper> walls)
    {
        // When the two offsets are within 0.1 of each other and positive, the walls are processed
        // in reverse list order.
        if (Math.Abs(_topOffset - _bottomOffset) < 0.1 && _topOffset > 0)
            walls.Reverse();

        // Only split walls count, and sketch-trimmed walls are left out because their extent was
        // already set by EditSketch.
        foreach (var wall in walls.Where(w => !w.SketchApplied && w.Splited))
        {
            using (var t = new Transaction(_doc, "Set offsets"))
            {
                t.Start();
                // When the wall rejects the offsets, an info message is added and the empty
                // transaction still commits.
                if (wall.CanIncreaseOffsets(_topOffset, _bottomOffset))
                {
                    if (wall.TopConstraint == null)
                    {
                        // With an unconnected height, the top piece shrinks by the top offset and
                        // every other piece grows by it. Example: offset 1 and height 10 give 9
                        // for the top piece and 11 for the others.
                        var newUserHeight = wall.TopPart ? wall.UserHeight - _topOffset : wall.UserHeight + _topOffset;
                        wall.SetUserHeight(newUserHeight);
                    }
                    else
                    {
                        // With a top constraint, the top piece keeps its original top and only
                        // pieces below a joint are extended.
                        if (!wall.TopPart)
                            wall.IncreaseTopOffset(_topOffset);
                    }

                    // The bottom piece keeps its original base; every piece above a joint has its
                    // base shifted by the bottom offset.
                    if (!wall.BottomPart)
                        wall.IncreaseBottomOffset(_bottomOffset);
                }
                else
                {
                    _resultService.Add(Language.GetItem("err7"), wall.Id.ToString(), ModPlusAPI.Enums.ResultItemType.Info);
                }

                t.Commit();
            }
        }
    }

    /// <summary>
    /// Mirrors the wall rules: the top piece keeps its top and the bottom piece keeps its base. A
    /// failed increase only adds an info message, and pieces already lifted by a slab or beam
    /// thickness are shifted further.
    /// </summary>
    private void IncreaseColumnOffsets(List<ColumnWrapper> columns)
    {
        foreach (var column in columns.Where(c => c.Splited))
        {
            using (var t = new Transaction(_doc, "Set column offsets"))
            {
                t.Start();
                if (column.CanIncreaseOffsets(_topOffset, _bottomOffset))
                {
                    if (!column.TopPart)
                    {
                        if (!column.IncreaseTopOffset(_topOffset))
                        {
                            _resultService.Add(Language.GetItem("err9"), column.Id.ToString(), ModPlusAPI.Enums.ResultItemType.Info);
                        }
                    }
                    
                    if (!column.BottomPart)
                    {
                        if (!column.IncreaseBottomOffset(_bottomOffset))
                        {
                            _resultService.Add(Language.GetItem("err8"), column.Id.ToString(), ModPlusAPI.Enums.ResultItemType.Info);
                        }
                    }
                }
                else
                {
                    _resultService.Add(Language.GetItem("err7"), column.Id.ToString(), ModPlusAPI.Enums.ResultItemType.Info);
                }

                t.Commit();
            }
        }
    }

    /// <summary>
    /// Linear scan with NaN as the "nothing found yet" marker, so the first level always wins the
    /// first comparison. Ties keep the earlier level in the list, and an empty list returns null.
    /// </summary>
    private LevelWrapper? GetNearestLevel(double z)
    {
        LevelWrapper? nearestLevel = null;
        double nearestDistance = double.NaN;
        foreach (var level in _allLevels)
        {
            var distance = Math.Abs(z - level.Z);
            if (double.IsNaN(nearestDistance) || distance < nearestDistance)
            {
                nearestDistance = distance;
                nearestLevel = level;
            }
        }

        return nearestLevel;
    }

    private LevelWrapper? GetNearestAboveLevel(double z)
    {
        LevelWrapper? level = null;
        double minDistance = double.NaN;
        // Only levels strictly above count. Example: with levels 0, 10 and 20 and z = 10, this
        // returns 20.
        foreach (var l in _allLevels.Where(l => l.Z > z))
        {
            var distance = Math.Abs(z - l.Z);
            if (double.IsNaN(minDistance) || distance < minDistance)
            {
                minDistance = distance;
                level = l;
            }
        }

        return level;
    }

    private LevelWrapper? GetNearestBelowLevel(double z)
    {
        LevelWrapper? level = null;
        double minDistance = double.NaN;
        // A level exactly at z counts as below. Example: with levels 0, 10 and 20 and z = 10, this
        // returns 10.
        foreach (var l in _allLevels.Where(l => l.Z <= z))
        {
            var distance = Math.Abs(z - l.Z);
            if (double.IsNaN(minDistance) || distance < minDistance)
            {
                minDistance = distance;
                level = l;
            }
        }

        return level;
    }

    private Plane GetPlane(double z)
    {
        // Horizontal plane through the given elevation; EditSketch uses its origin Z and
        // intersects sketch lines with it.
        return Plane.CreateByNormalAndOrigin(XYZ.BasisZ, new XYZ(0, 0, z));
    }

    /// <summary>
    /// Spaces cuts evenly so that no piece exceeds the maximum, using ceiling(height / maximum)
    /// equal pieces. Example: height 10 and maximum 3 give 4 pieces of 2.5, with cuts 2.5, 5 and
    /// 7.5 above the bottom. A height at or below the maximum yields no cuts.
    /// </summary>
    private List<ISplitByElement> GetCustomSplitByElements(ISplitElement element, double maximumHeight)
    {
        var result = new List<ISplitByElement>();
        var startZ = element.GetBottomZ();
        var endZ = element.GetTopZ();
        var diff = Math.Abs(endZ - startZ);
        if (diff > maximumHeight)
        {
            var cutCount = Math.Ceiling(diff / maximumHeight);
            var adjustCutCountHeight = diff / cutCount;
            var step = adjustCutCountHeight;
            while (step < diff)
            {
                result.Add(new CustomSplitByElement(startZ + step));
                step += adjustCutCountHeight;
            }
        }

        return result;
    }

    /// <summary>
    /// Places a cut every exactHeight from the bottom and remembers the distance from the last cut
    /// to the top. Example: height 10 and exact 3 give cuts at 3, 6 and 9 with 1 left over; at
    /// height 9 the leftover is 3 and nothing is shifted.
    /// </summary>
    private List<ISplitByElement> GetCustomSplitByElements(ISplitElement element, double exactHeight, RemainderOffset remainderOffset)
    {
        var result = new List<ISplitByElement>();
        var startZ = element.GetBottomZ();
        var endZ = element.GetTopZ();
        var diff = Math.Abs(endZ - startZ);
        if (diff > exactHeight)
        {
            double lastDiff = 0;
            double step = exactHeight;
            while (step < diff)
            {
                result.Add(new CustomSplitByElement(startZ + step));
                lastDiff = diff - step;
                step += exactHeight;
            }

            // The shortfall is handed to MoveDown. With RemainderOffset.ToBottom every cut moves,
            // so in the example above the cuts become 1, 4 and 7 and the short piece sits at the
            // bottom. Any other value leaves the short piece at the top.
            if (lastDiff < exactHeight)
            {
                var offset = exactHeight - lastDiff;
                if (remainderOffset == RemainderOffset.ToBottom)
                {
                    foreach (var element1 in result.OfType<CustomSplitByElement>())
                    {
                        element1.MoveDown(offset);
                    }
                }
                else if (remainderOffset == RemainderOffset.ToMiddle)
                {
                    // ToMiddle moves only the cuts from index Count / 2 onward. Example: cuts 3, 6
                    // and 9 with shortfall 2 become 3, 4 and 7, giving pieces 3, 1, 3 and 3.
                    for (int i = result.Count / 2; i < result.Count; i++)
                    {
                        var current = result[i];
                        var customSplitByElement = (CustomSplitByElement)current;
                        customSplitByElement.MoveDown(offset);
                    }
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Divides the height into count equal pieces, placing a cut every step while still below the
    /// top. Example: height 9 and count 3 give cuts at 3 and 6.
    /// </summary>
    private List<ISplitByElement> GetCustomSplitByElements(ISplitElement element, int count)
    {
        var result = new List<ISplitByElement>();
        var startZ = element.GetBottomZ();
        var endZ = element.GetTopZ();
        var diff = Math.Abs(endZ - startZ);
        var step = diff / count;
        double miniStep = step;
        while (miniStep < diff)
        {
            result.Add(new CustomSplitByElement(startZ + miniStep));
            miniStep += step;
        }

        return result;
    }
}

/*
 * Groups child geometries and forwards selection, hover, drawing, moving, grip editing and hit
 * queries to them, combining their answers. The list constructor clones each non-null input into
 * Children through one shared old-to-new map. It then calls DrawingDocument.RestoreDependencies
 * with that map and finally mirrors relations between every pair of children. Bounding box,
 * center, nearest point and placement state are recomputed from the children on each call, so
 * nothing is cached. SetPoint is refused, so points have to be set on each child.
 */
namespace ModPlusAPI.DrawingControl.Geometry;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Interfaces;
using Enums;
using ModPlusAPI.Enums;
using System.ComponentModel;
using System.Linq;
using Point = System.Windows.Point;

/// <summary>
///     Композитная геометрия (группа геометрий)
/// </summary>
public class CompositeGeometryImpl : BaseGeometry, ICompositeGeometry, INotifyPropertyChanged
{
    /// <inheritdoc />
    public CompositeGeometryImpl()
    {
        Name = "CompositeGeometry";
    }

    /// <inheritdoc />
    public CompositeGeometryImpl(List<IGeometry> childrenList)
    {
        Name = "CompositeGeometry";

        // A null or empty list leaves the group without children, the same as the parameterless
        // constructor.
        if (childrenList is { Count: > 0 })
        {
            // One map is shared by every Clone call, so each clone registers its old-to-new pair
            // in the same place and RestoreDependencies can translate references from one child to
            // another; a fresh map per child would lose those cross-child links.
            var oldToNewGeometryMap = new Dictionary<IGeometry, IGeometry>();

            foreach (var child in childrenList)
            {
                // Null entries are skipped, so Children can end up shorter than the input list.
                if (child == null) continue;

                var newChildGeometry = child.Clone(ref oldToNewGeometryMap); // копируем объект, 
                // но зависимостей пока нет, надо их разобрать... потенциально неуспешно
                Children.Add(newChildGeometry);

            }

            // Здесь, если есть устаревшие зависимости - они появятся в списке dependnecies старых объектов
            DrawingDocument.RestoreDependencies(oldToNewGeometryMap, new List<IGeometry>() { this }, true);

            // Здесь, если есть устаревшие зависимости - они появятся в списке dependnecies нового объекта
            foreach (var child in Children)
            {
                // Runs only after dependencies are restored, because the back relations are built
                // from each child's Dependencies; nested children of composite children are
                // handled by the recursion inside _CreateTwoWayRelation.
                _CreateTwoWayRelation(Children, child);
            }
        }
    }


    #region override from BaseGeometry

    /// <inheritdoc />
    public override bool IsInitialized => true;

    /// <summary>
    ///     Точка геометрии в глобальных координатах
    /// </summary>
    public Point CenterPnt
    {
        get
        {
            // The box is recomputed on every get. For example, a box from (0,0) to (4,2) gives the
            // center (2,1).
            BoundBox(out var botLeftPnt, out var topRightPnt);

            var center = botLeftPnt;
            center += (topRightPnt - botLeftPnt) / 2;

            return center;
        }
    }

    /// <inheritdoc />
    public override ICompositeGeometry CompositeGeometry => this;
    /// <summary>
    ///     Все составляющие геометрии
    /// </summary>
    public List<IGeometry> Children { get; } = new();

    /// <inheritdoc />
    public override bool IsSelected
    {
        get => base.IsSelected;
        set
        {
            // The group's own flag is set first and then copied to each non-null child, so the
            // children always follow the group when it is selected or deselected.
            base.IsSelected = value;
            foreach (var child in Children)
            {
                if (child == null) continue;
                child.IsSelected = value;
            }
        }
    }

    /// <inheritdoc />
    public override bool IsMouseHover
    {
        get => base.IsMouseHover;
        set
        {
            base.IsMouseHover = value;
            foreach (var child in Children)
            {
                if (child == null) continue;
                child.IsMouseHover = value;
            }
        }
    }

    /// <inheritdoc />
    public override void BoundBox(out Point botLeftPnt, out Point topRightPnt)
    {
        // Each extreme has its own initialized flag, so the first non-null child sets all four
        // values regardless of comparison. Later children only widen the box through the tolerant
        // DLT/DGT checks. Boxes (0,0)-(2,2) and (1,-1)-(5,1) give (0,-1)-(5,2). With no non-null
        // children the result is (0,0)-(0,0).
        var boundMinXInited = false;
        double boundMinX = 0;
        var boundMaxXInited = false;
        double boundMaxX = 0;
        var boundMinYInited = false;
        double boundMinY = 0;
        var boundMaxYInited = false;
        double boundMaxY = 0;
        foreach (var child in Children)
        {
            if (child == null) continue;
            child.BoundBox(out var childBotLeftPnt, out var childTopRightPnt);
            if (!boundMinXInited || MathUtils.DLT(childBotLeftPnt.X, boundMinX))
            {
                if (!boundMinXInited)
                    boundMinXInited = true;
                boundMinX = childBotLeftPnt.X;
            }

            if (!boundMaxXInited || MathUtils.DGT(childTopRightPnt.X, boundMaxX))
            {
                if (!boundMaxXInited)
                    boundMaxXInited = true;
                boundMaxX = childTopRightPnt.X;
            }

            if (!boundMinYInited || MathUtils.DLT(childBotLeftPnt.Y, boundMinY))
            {
                if (!boundMinYInited)
                    boundMinYInited = true;
                boundMinY = childBotLeftPnt.Y;
            }

            if (!boundMaxYInited || MathUtils.DGT(childTopRightPnt.Y, boundMaxY))
            {
                if (!boundMaxYInited)
                    boundMaxYInited = true;
                boundMaxY = childTopRightPnt.Y;
            }
        }

        botLeftPnt = new Point(boundMinX, boundMinY);
        topRightPnt = new Point(boundMaxX, boundMaxY);
    }

    /// <inheritdoc />
    public override void DoDragDrop(Point dragDropGlobalPoint, IDrawingInfo? drawingInfo)
    {
        // The drop point is treated as the new center, and the offset is target minus current
        // center. A center of (2,1) dropped at (5,1) gives the offset (3,0), which moves every
        // child 3 along X while keeping dependencies, since false is passed.
        var centerPnt = CenterPnt;
        var dragOffsetVal = dragDropGlobalPoint - centerPnt;
        // Any non-zero offset on X or Y moves the group; an offset whose components are both
        // zero leaves it in place.
        if (!MathUtils.DEQ(dragOffsetVal.X, 0) || !MathUtils.DEQ(dragOffsetVal.Y, 0))
        {
            Move(dragOffsetVal, drawingInfo, false);
        }
    }

    /// <inheritdoc />
    public override void Draw(ICoordinateSystem cs, ISelectionDisplayParameters selectionParameters, DrawingContext dc)
    {
        foreach (var child in Children)
        {
            if (child == null) continue;
            child.Draw(cs, selectionParameters, dc);
        }
    }

    /// <inheritdoc />
    public override Dictionary<IGeometryGripPoint, Point> GetGripPoints()
    {
        // Grips from all children are merged into one dictionary. Dictionary.Add throws
        // ArgumentException if two children return the same grip key.
        var grds = new Dictionary<IGeometryGripPoint, Point>();
        foreach (var child in Children)
        {
            if (child == null) continue;
            var childrenGrds = child.GetGripPoints();
            foreach (var childGrip in childrenGrds.Keys)
            {
                grds.Add(childGrip, childrenGrds[childGrip]);
            }
        }

        return grds;
    }

    /// <inheritdoc />
    public override Point GetNearestPoint(Point globalPnt)
    {
        // Each child's nearest point is collected, and the one closest to globalPnt is kept. A tie
        // keeps the earlier child, because DLT needs a strictly smaller distance. With no non-null
        // children the result is (0,0).
        var childrenPnt = new List<Point>();
        foreach (var child in Children)
        {
            if (child == null) continue;
            childrenPnt.Add(child.GetNearestPoint(globalPnt));
        }

        var initialized = false;
        double lengthVal = 0;
        var result = new Point(0, 0);
        foreach (var pnt in childrenPnt)
        {
            if (!initialized)
            {
                lengthVal = (pnt - globalPnt).Length;
                result = pnt;
                initialized = true;
            }
            else
            {
                var l = (pnt - globalPnt).Length;
                if (MathUtils.DLT(l, lengthVal))
                {
                    lengthVal = l;
                    result = pnt;
                }
            }
        }

        return result;
    }

    /// <inheritdoc />
    public override PlacementInAreaState GetPlacementState(Rect rectangle)
    {
        // A child reporting PartialOutside ends the scan at once, and a mix of Inside and Outside
        // children also gives PartialOutside. All Inside gives Inside. Otherwise, including an
        // empty group, the result is Outside.
        var insideFound = false;
        var outsideFound = false;

        foreach (var geometry in Children)
        {
            if (geometry == null) continue;
            var geomState = geometry.GetPlacementState(rectangle);
            if (geomState == PlacementInAreaState.PartialOutside)
            {
                return PlacementInAreaState.PartialOutside;
            }

            if (geomState == PlacementInAreaState.Inside)
            {
                if (!insideFound)
                    insideFound = true;
            }
            else if (geomState == PlacementInAreaState.Outside)
            {
                if (!outsideFound)
                    outsideFound = true;
            }

            if (insideFound && outsideFound)
                return PlacementInAreaState.PartialOutside;
        }

        return insideFound ? PlacementInAreaState.Inside : PlacementInAreaState.Outside;
    }

    /// <inheritdoc />
    public override bool Move(Vector moveOffset, IDrawingInfo? drawingInfo, bool bRemoveDependencies)
    {
        var result = true;
        foreach (var child in Children)
        {
            if (child == null) continue;
            // Every child is moved even after one returns false; the result reports whether all
            // of them succeeded.
            result = child.Move(moveOffset, drawingInfo, bRemoveDependencies) && result;
        }

        return result;
    }

    /// <inheritdoc />
    // ReSharper disable once RedundantNameQualifier
    public override bool SetGripPoint(IGeometryGripPoint gripPntInfo, Point gripGlobalPoint, IDrawingInfo? drawingInfo = null, IGeometry? geomUnderPnt = null)
    {
        // The grip is offered to the children in order and applied by the first one that accepts
        // it; the later children are not tried.
        if (gripPntInfo == null) return false;
        foreach (var child in Children)
        {
            if (child == null) continue;
            if (child.SetGripPoint(gripPntInfo, gripGlobalPoint, drawingInfo, geomUnderPnt))
                return true;
        }

        return false;
    }

    /// <inheritdoc />
    // ReSharper disable once RedundantNameQualifier
    public override bool SetPoint(Point globalPoint, bool bInit, IDrawingInfo? drawingInfo = null, IGeometry? geomUnderPnt = null)
    {
        // сделать нельзя, необходимо устанавливать для каждого дочернего компонента отдельно ввиду разной последовательности добавления опорных точек дочерних компонентов
        return false;
    }

    /// <inheritdoc />
    protected override IGeometry CloneGeometry(ref Dictionary<IGeometry, IGeometry>? oldToNewGeometryMap)
    {
        // The new group registers itself in the map before its children are cloned, so nested
        // clones land in the same map. When the map is null, nothing is registered and the
        // children are still cloned.
        var newThis = new CompositeGeometryImpl();
        newThis.CopyProperties(this);
        oldToNewGeometryMap?.Add(this, newThis);

        if (Children != null)
        {
            foreach (var child in Children)
            {
                if (child == null) continue;

                var newChild = child.Clone(ref oldToNewGeometryMap);
                newThis.Children.Add(newChild);
            }
        }

        return newThis;
    }

    /// <inheritdoc />
    public override List<string> GetDisplayGeometryProperties()
    {
        // The group exposes no display properties of its own; each call returns a new empty list.
        return new List<string>();
    }

    /// <inheritdoc />
    public override IGeometryRelation? GetRelation(Point pointOnGeom)
    {
        // The first non-null relation from the children, in list order, is returned.
        foreach (var childGeometry in Children)
        {
            var rel = childGeometry?.GetRelation(pointOnGeom);
            if (rel != null) return rel;
        }

        return null;
    }

    /// <inheritdoc />
    public override bool GetPointOnGeometry(IGeometryRelation? geomRelation, out Point pointOnGeom)
    {
        // Out arguments are written even by children that fail, so on a false result pointOnGeom
        // holds whatever the last tried child wrote, or (0,0) when there is no non-null child.
        pointOnGeom = new Point(0, 0);
        foreach (var childGeometry in Children)
        {
            if (childGeometry == null) continue;

            if (childGeometry.GetPointOnGeometry(geomRelation, out pointOnGeom)) return true;
        }

        return false;
    }

    #endregion

    public override void OnDependencyFired(IGeometry geom)
    {

    }

    /// <summary>
    /// For geom, first recurses into its own children when it is composite, so nested leaves are
    /// processed too. Then, for every other entry of the top-level list, it mirrors geom's
    /// relations onto that entry. Every ordered pair is visited, so both A onto B and B onto A
    /// happen.
    /// </summary>
    private static void _CreateTwoWayRelation(
        List<IGeometry> geometryList,
        IGeometry geom)
    {
        if (geometryList == null) return;
        if (geom == null) return;

        var compositeGeometry = geom.CompositeGeometry;
        if (compositeGeometry != null)
        {
            foreach (var child in compositeGeometry.Children)
            {
                if (child == null) continue;
                _CreateTwoWayRelation(geometryList: geometryList, geom: child);
            }
        }

        foreach (var otherGeometry in geometryList)
        {
            if (otherGeometry == null) continue;

            if (ReferenceEquals(otherGeometry, geom)) continue;

            _CreateTwoWayRelation(geomWithExistedRelations: geom, geomForBackRelation: otherGeometry);
        }
    }

    /// <summary>
    /// Copies relations that point from geomWithExistedRelations to geomForBackRelation back in the
    /// other direction. A composite target is first descended into so that its leaves receive the
    /// relations. Example: if line A's dependency names line B at point (3,0) and B has grip 1 at
    /// (3,0), then B gets, under grip index 1, the relation A.GetRelation((3,0)).
    /// </summary>
    private static void _CreateTwoWayRelation(
        IGeometry geomWithExistedRelations,
        IGeometry geomForBackRelation)
    {
        if (geomWithExistedRelations == null) return;
        if (geomForBackRelation == null) return;
        if (ReferenceEquals(geomForBackRelation, geomWithExistedRelations)) return;

        var compositeGeometry = geomForBackRelation.CompositeGeometry;
        if (compositeGeometry != null)
        {
            foreach (var child in compositeGeometry.Children)
            {
                if (child == null) continue;
                _CreateTwoWayRelation(geomWithExistedRelations: geomWithExistedRelations, geomForBackRelation: child);
            }
        }

        foreach (var keyIndex in geomWithExistedRelations.Dependencies.Keys)
        {
            var relations = geomWithExistedRelations.Dependencies[keyIndex];
            if (relations == null) continue;
            foreach (var relation in relations)
            {
                if (relation == null) continue;

                // Relations are matched by GeometryGuid; only those naming the target geometry are
                // mirrored.
                if (geomForBackRelation.GeometryGuid != relation.GeometryGuid) continue;

                // The relation is resolved to a point on the target, and that point is then
                // matched against the target's grip points within tolerance.
                if (!geomForBackRelation.GetPointOnGeometry(relation, out var pnt)) continue;

                var gripDict = geomForBackRelation.GetGripPoints();
                if (gripDict == null) continue;

                var bFound = false;
                IGeometryGripPoint? foundGeomGripPoint = null;
                foreach (var geomGripPoint in gripDict.Keys)
                {
                    if (geomGripPoint == null) continue;
                    var geomPnt = gripDict[geomGripPoint];

                    // ReSharper disable once RedundantNameQualifier
                    if (MathUtils.DEQ(pnt.X, geomPnt.X) && MathUtils.DEQ(pnt.Y, geomPnt.Y))
                    {
                        bFound = true;
                        foundGeomGripPoint = geomGripPoint;
                        break;
                    }
                }

                // A relation whose point does not coincide with any grip is skipped, because back
                // relations are stored per grip index.
                if (!bFound || foundGeomGripPoint == null) continue;

                // Both a missing key and a null list are replaced with an empty list before
                // adding.
                if (!geomForBackRelation.Dependencies.ContainsKey(foundGeomGripPoint.GripIndex))
                    geomForBackRelation.Dependencies[foundGeomGripPoint.GripIndex] =
                        new List<IGeometryRelation>();

                if (geomForBackRelation.Dependencies[foundGeomGripPoint.GripIndex] == null)
                    geomForBackRelation.Dependencies[foundGeomGripPoint.GripIndex] =
                        new List<IGeometryRelation>();

                var deps = geomForBackRelation.Dependencies[foundGeomGripPoint.GripIndex];

                // The check by source Guid stops a second relation from being added for the same
                // grip when the pair is visited again.
                var existedDependency = deps.FirstOrDefault(r => r.GeometryGuid == geomWithExistedRelations.GeometryGuid);
                if (existedDependency != null) continue;

                // The back relation is created by the source geometry at the shared point; when
                // the source returns null, nothing is added.
                var newRel = geomWithExistedRelations.GetRelation(pnt);
                if (newRel == null) continue;
                        
                geomForBackRelation.Dependencies[foundGeomGripPoint.GripIndex].Add(newRel);
            }
        }
    }
}

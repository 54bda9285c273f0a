/*
 * Finds and tidies up wall intersections for a Revit wall-processing view model. GetIntersections
 * collects, for one wall, intersections from three sources: Revit's end joins, its geometry joins,
 * and the curve-end search in IntersectionUtils. A wall found by a join is removed from the
 * curve-end lists so those lists add only the walls that were not otherwise matched.
 * RemoveMatchingBySameWallsIntersections and UnionIntersections then edit the shared
 * WallsIntersections.Value list in place. The first drops entries with the same set of walls, and
 * the second merges entries that are close together and share a wall. IsUnderOrAbove stops
 * vertically stacked walls from counting as intersections.
 */
namespace jalviTec.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Models;
    using RenbeRia;
    using jalviTec.Revit;
    using Reinforcement.Common.Utils;

    public partial class MainViewModel : BaseViewModel
    {
                /// <summary>
                /// Returns entries that each pair advancedWall with one other wall and a point. The
                /// same pair can appear more than once, because a wall may be found both at an end
                /// join and as a geometry join.
                /// </summary>
                private List<WallsIntersection> GetIntersections(
            AdvancedWall advancedWall,
            ICollection<ElementId> selectedWallsIds)
        {
            var intersections = new List<WallsIntersection>();

            // The 0 and 1 passed here pick the begin and end of the wall, matching the end indices
            // used with get_ElementsAtJoin and GetEndPoint below.
            var wallsMaxIntersectedByBeginPoint = IntersectionUtils.GetElementsIntersectedWithCurveByEnd(
                advancedWall,
                AllAdvancedWalls,
                0);

            var wallsMaxIntersectedByEndPoint = IntersectionUtils.GetElementsIntersectedWithCurveByEnd(
                advancedWall,
                AllAdvancedWalls,
                1);

            // The cast throws InvalidCastException if the wall's Location is not a LocationCurve.
            var locationCurve = (LocationCurve)advancedWall.Wall.Location;

            // Elements that Revit has joined at the begin end of the wall's location curve.
            var joinedElementsByBeginPoint = locationCurve.get_ElementsAtJoin(0);
            foreach (var element in joinedElementsByBeginPoint.OfType<Element>()
                         .Where(WallsSelectionFilter.IsAllowableElement))
            {
                if (element.Id == advancedWall.Wall.Id)
                {
                    continue;
                }

                if (!selectedWallsIds.Contains(element.Id))
                {
                    continue;
                }

                // Parallel walls, and walls that lie wholly above or below this one, are not
                // counted as intersecting.
                if (advancedWall.IsParallelTo(element) || IsUnderOrAbove(advancedWall, element))
                {
                    continue;
                }

                // First throws if the joined wall is not in AllAdvancedWalls. The point used is
                // the begin point of the location curve.
                intersections.Add(
                    new WallsIntersection(
                        new[] { advancedWall, AllAdvancedWalls.First(aw => aw.Wall.Id == element.Id) },
                        locationCurve.Curve.GetEndPoint(0)));
                // The wall is removed from the begin list so the fallback loop below does not add
                // it a second time.
                if (wallsMaxIntersectedByBeginPoint.Any(w => w.Id == element.Id))
                    wallsMaxIntersectedByBeginPoint.Remove(
                        wallsMaxIntersectedByBeginPoint.First(w => w.Id == element.Id));
            }

            // Same filtering as the begin-end loop, applied to the end with index 1.
            var joinedElementsByEndPoint = locationCurve.get_ElementsAtJoin(1);
            foreach (var element in joinedElementsByEndPoint.OfType<Element>()
                         .Where(WallsSelectionFilter.IsAllowableElement))
            {
                if (element.Id == advancedWall.Wall.Id)
                {
                    continue;
                }

                if (!selectedWallsIds.Contains(element.Id))
                {
                    continue;
                }

                if (advancedWall.IsParallelTo(element) || IsUnderOrAbove(advancedWall, element))
                {
                    continue;
                }

                intersections.Add(
                    new WallsIntersection(
                        new[] { advancedWall, AllAdvancedWalls.First(aw => aw.Wall.Id == element.Id) },
                        locationCurve.Curve.GetEndPoint(1)));
                if (wallsMaxIntersectedByEndPoint.Any(w => w.Id == element.Id))
                    wallsMaxIntersectedByEndPoint.Remove(
                        wallsMaxIntersectedByEndPoint.First(w => w.Id == element.Id));
            }

            // Geometry joins can link walls at places other than their location-curve ends, so the
            // point is computed from the two location lines.
            var joinedElementIds = JoinGeometryUtils.GetJoinedElements(
                ModPlus.UiApplication.ActiveUIDocument.Document,
                advancedWall.Wall);
            foreach (var elementId in joinedElementIds)
            {
                var element = ModPlus.UiApplication.ActiveUIDocument.Document.GetElement(elementId);
                if (element == null || !WallsSelectionFilter.IsAllowableElement(element))
                {
                    continue;
                }

                if (element.Id == advancedWall.Wall.Id)
                {
                    continue;
                }

                if (!selectedWallsIds.Contains(element.Id))
                {
                    continue;
                }

                if (advancedWall.IsParallelTo(element) || IsUnderOrAbove(advancedWall, element))
                {
                    continue;
                }

                // Unlike the join loops above, a wall missing from AllAdvancedWalls is skipped
                // here rather than throwing.
                var joinedAw = AllAdvancedWalls.FirstOrDefault(aw => aw.Wall.Id == element.Id);
                if (joinedAw is null)
                {
                    continue;
                }

                // A null result means the two location lines give no point, and the wall is then
                // skipped.
                var intersectionPoint = IntersectionUtils.GetIntersectionPoint(advancedWall.LocationLine, joinedAw.LocationLine);
                
                if (intersectionPoint is null)
                {
                    continue;
                }

                intersections.Add(new WallsIntersection(new[] { advancedWall, joinedAw }, intersectionPoint));
                // A geometry-joined wall is removed from both end lists, since it already has its
                // own entry.
                if (wallsMaxIntersectedByBeginPoint.Any(w => w.Id == element.Id))
                    wallsMaxIntersectedByBeginPoint.Remove(
                        wallsMaxIntersectedByBeginPoint.First(w => w.Id == element.Id));
                if (wallsMaxIntersectedByEndPoint.Any(w => w.Id == element.Id))
                    wallsMaxIntersectedByEndPoint.Remove(
                        wallsMaxIntersectedByEndPoint.First(w => w.Id == element.Id));
            }

            // Walls still in the begin list were not matched by any join and are added at the
            // begin point of advancedWall's location line, without the selection or parallel
            // checks.
            foreach (var wall in wallsMaxIntersectedByBeginPoint)
            {
                intersections.Add(
                    new WallsIntersection(
                        new[] { advancedWall, (AdvancedWall)wall },
                        advancedWall.LocationLine.GetEndPoint(0)));
            }

            foreach (var wall in wallsMaxIntersectedByEndPoint)
            {
                intersections.Add(
                    new WallsIntersection(
                        new[] { advancedWall, (AdvancedWall)wall },
                        advancedWall.LocationLine.GetEndPoint(1)));
            }

            return intersections;
        }

                /// <summary>
                /// Removes entries that have the same set of wall ids, keeping the one met first as
                /// i. After each removal the scan restarts from the beginning, because RemoveAt
                /// shifts the indices. It repeats until a full pass removes nothing. For example,
                /// with {A,B} at index 0 and {B,A} at index 3, index 3 is removed. Single-wall
                /// entries are never compared.
                /// </summary>
                private void RemoveMatchingBySameWallsIntersections()
        {
            bool needStartCheckAgain;
            do
            {
                needStartCheckAgain = false;
                var stopAllIterations = false;
                for (var i = 0; i < WallsIntersections.Value.Count; i++)
                {
                    if (stopAllIterations)
                    {
                        break;
                    }

                    var intersection = WallsIntersections.Value[i];
                    if (intersection.Elements.Count == 1)
                    {
                        continue;
                    }

                    for (var j = 0; j < WallsIntersections.Value.Count; j++)
                    {
                        if (stopAllIterations)
                        {
                            break;
                        }

                        if (i == j)
                        {
                            continue;
                        }

                        var secondIntersection = WallsIntersections.Value[j];
                        if (secondIntersection.Elements.Count == 1)
                        {
                            continue;
                        }

                        // SetEquals ignores order and repeated ids, so {A,B} matches {B,A}.
                        var firstElementIds = new HashSet<ElementId>(intersection.Elements.Select(w => w.Id));
                        if (firstElementIds.SetEquals(
                                secondIntersection.Elements.Select(w => w.Id)))
                        {
                            stopAllIterations = true;
                            needStartCheckAgain = true;
                            WallsIntersections.Value.RemoveAt(j);
                        }
                    }
                }
            } while (needStartCheckAgain);
        }

        /// <summary>
        /// Merges into entry i every other entry j that is close enough, shares a wall with it, and
        /// does not consist only of parallel pairs. Merged entries are set to null during the scan
        /// so the indices stay stable, and they are removed at the end.
        /// </summary>
        private void UnionIntersections()
        {
            for (var i = 0; i < WallsIntersections.Value.Count; i++)
            {
                // An earlier i may already have absorbed and nulled this entry.
                if (WallsIntersections.Value[i] is null)
                {
                    continue;
                }

                var intersection = WallsIntersections.Value[i];
                if (intersection.Elements.Count == 1)
                {
                    continue;
                }

                for (var j = 0; j < WallsIntersections.Value.Count; j++)
                {
                    if (i == j)
                    {
                        continue;
                    }

                    var secondIntersection = WallsIntersections.Value[j];
                    if (secondIntersection is null)
                    {
                        continue;
                    }

                    if (secondIntersection.Elements.Count == 1)
                    {
                        continue;
                    }

                    // The threshold is the smallest half-width among all walls of both entries.
                    // For example, widths 0.4 and 0.2 give halves of 0.2 and 0.1, so the threshold
                    // is 0.1.
                    var minWidth = new List<double>
                    {
                        intersection.Elements.Select(w => w.Width / 2).Min(),
                        secondIntersection.Elements.Select(w => w.Width / 2).Min()
                    }.Min();

                    // Distance is measured with Z set to zero, so only the plan position counts.
                    if (intersection.IntersectionPointWithZeroZ.DistanceTo(secondIntersection.IntersectionPointWithZeroZ) > minWidth)
                    {
                        continue;
                    }

                    // Entries are merged only if they share at least one wall.
                    if (!intersection.HasAnyElement(secondIntersection.Elements.Select(e => e.Id).ToList()))
                    {
                        continue;
                    }

                    // Counts the cross pairs of distinct walls that are parallel. When this count
                    // equals the number of walls in the first entry, the two entries are not
                    // merged.
                    var parallelElementsCount = 0;
                    foreach (var wall in intersection.Elements)
                    {
                        foreach (var sWall in secondIntersection.Elements)
                        {
                            if (wall.Id == sWall.Id)
                            {
                                continue;
                            }

                            if (wall.IsParallelTo(sWall))
                                parallelElementsCount++;
                        }
                    }

                    if (intersection.Elements.Count == parallelElementsCount)
                    {
                        continue;
                    }

                    // Entry i grows here, so later j comparisons in this loop use the enlarged
                    // wall set.
                    foreach (var w in secondIntersection.Elements)
                    {
                        if (!intersection.HasElement(w.Id))
                            intersection.AddElement(w);
                    }

                    // The absorbed entry's point is kept on the merged entry before j is cleared.
                    intersection.AddIntersectionPoint(WallsIntersections.Value[j].IntersectionPoint);
                    WallsIntersections.Value[j] = null;
                }
            }

            // Walking backwards lets RemoveAt run without shifting the indices that are still to
            // be visited.
            for (int i = WallsIntersections.Value.Count - 1; i >= 0; i--)
            {
                if (WallsIntersections.Value[i] is null)
                    WallsIntersections.Value.RemoveAt(i);
            }
        }

                /// <summary>
                /// Returns true when the vertical ranges of the two solids do not overlap or only
                /// touch. For example, a wall from 0 to 3 and another from 3 to 6 gives wallMaxZ 3
                /// &lt;= 3, so the result is true. An element that is not a Wall always gives
                /// false.
                /// </summary>
                private bool IsUnderOrAbove(AdvancedWall wall, Element checkedElement)
        {
            if (checkedElement is not Wall w)
            {
                return false;
            }
            
            // Z values come from tessellated solid edges and are rounded to two decimals, so 2.998
            // and 3.001 both become 3.00 and count as touching.
            var wallAllGeometrySolidZPoints = wall.Geometry.WallSolid.Edges
                .OfType<Edge>().SelectMany(e => e.Tessellate()).Select(p => Math.Round(p.Z, 2)).ToList();

            var wallMinZ = wallAllGeometrySolidZPoints.Min();
            var wallMaxZ = wallAllGeometrySolidZPoints.Max();

            var checkedElementGeometrySolidZPoints = w.GetSolid().Edges
                .OfType<Edge>().SelectMany(e => e.Tessellate()).Select(p => Math.Round(p.Z, 2)).ToList();

            var checkedElementMinZ = checkedElementGeometrySolidZPoints.Min();
            var checkedElementMaxZ = checkedElementGeometrySolidZPoints.Max();

            // This wall starts at or above the top of the checked wall.
            if (wallMinZ >= checkedElementMaxZ)
            {
                return true;
            }

            // This wall ends at or below the bottom of the checked wall.
            if (wallMaxZ <= checkedElementMinZ)
            {
                return true;
            }

            return false;
        }
    }
}

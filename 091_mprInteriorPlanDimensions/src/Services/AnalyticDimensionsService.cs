/*
 * Turns candidate analytic dimensions for a floor plan into mapped dimensions that carry the wall,
 * opening and grid references a dimension line is drawn through. Callers run Filter, then
 * GetMapped, then FilterMapped, then GetResultMappedDimensions, because each step reads the lists
 * or properties the previous step left behind. Filtering drops candidates that hug a wall or
 * nearly repeat another. Mapping searches the shared wall list for crossing walls, joined walls,
 * openings and grids, and keeps only faces cut by the view's cut plane. The last steps drop mapped
 * dimensions that repeat each other or reuse a wall already dimensioned.
 */
namespace mprInteriorPlanDimensions.Services;

using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Configurations;
using Models;
using Models.Wrappers;
using ModPlusAPI;
using ModPlusAPI.Windows;
using Utils;
using RenbeRia.Utils;
using Constants = Configurations.Constants;

/// <summary>
/// Analytic dimensions service
/// </summary>
public class AnalyticDimensionsService
{
    private readonly FloorWallsConfiguration _configuration;

    /// <summary>
    /// Not readonly because Filter replaces this list through a ref parameter with the filtered
    /// copy built by RemoveAlmostSame.
    /// </summary>
    private List<AnalyticDimension> _analyticDimensionsByWallLength;

    /// <summary>
    /// Also reassigned by Filter; this is the only list that RemoveTooClose thins and the only one
    /// given the second mapping pass.
    /// </summary>
    private List<AnalyticDimension> _analyticDimensionsThrough;

    /// <summary>
    /// Shared pool searched for crossing walls, joined walls and nearest walls on each side; its
    /// wrappers also hold the opening faces cached by GetOpeningsFacesFromParallelWall.
    /// </summary>
    private readonly List<LinearWallWrapper> _allWalls;

    private readonly List<LinearGridWrapper> _advancedGrids;

    private readonly UIApplication _uiApplication;

    /// <summary>
    /// Elevation of the active plan view's cut plane; FilterFaces keeps only faces whose Z range
    /// spans this value.
    /// </summary>
    private readonly double _cutPlanZ;

    /// <summary>
    /// Model-space distance reused as the closeness threshold by RemoveTooClose, RemoveAlmostSame,
    /// the second mapping pass (twice this value) and RemoveMappedWithSameLength (five times this
    /// value).
    /// </summary>
    private readonly double _offset;

    private readonly Options _options;

    /// <summary>
    /// Initializes a new instance of the <see cref="AnalyticDimensionsService"/> class.
    /// </summary>
    /// <param name="analyticDimensionsByWallLength">Analytic dimensions by wall length </param>
    /// <param name="analyticDimensionsThrough">Analytic dimensions througth</param>
    /// <param name="allWalls">All appropriate walls</param>
    /// <param name="advancedGrids">Grids</param>
    /// <param name="configuration">Configuration</param>
    public AnalyticDimensionsService(
        List<AnalyticDimension> analyticDimensionsByWallLength,
        List<AnalyticDimension> analyticDimensionsThrough,
        List<LinearWallWrapper> allWalls,
        List<LinearGridWrapper> advancedGrids,
        FloorWallsConfiguration configuration,
        UIApplication uiApplication)
    {
        _allWalls = allWalls;
        _analyticDimensionsByWallLength = analyticDimensionsByWallLength;
        _analyticDimensionsThrough = analyticDimensionsThrough;
        _advancedGrids = advancedGrids;
        _configuration = configuration;
        // The active view must be a ViewPlan: the cast throws InvalidCastException for any other
        // view type.
        var activeView = uiApplication.ActiveUIDocument.Document.ActiveView;
        _cutPlanZ = GeometryHelpers.GetViewPlanCutPlaneElevation((ViewPlan)activeView);
        // The configured first offset is a paper distance in millimetres, so it is converted with
        // MmToFt and multiplied by the view scale; for example 5 mm at scale 100 gives about
        // 0.0164 ft × 100 ≈ 1.64 ft in the model.
        _offset = configuration.FloorWallsFirstOffset.MmToFt() * uiApplication.ActiveUIDocument.ActiveGraphicalView.Scale;
        // ComputeReferences must be on so that faces taken from this geometry carry references a
        // dimension can attach to; the options are used only when reading wall geometry for
        // openings.
        _options = new Options
        {
            DetailLevel = ViewDetailLevel.Fine,
            ComputeReferences = true,
            IncludeNonVisibleObjects = false
        };
        _uiApplication = uiApplication;
    }

    /// <summary>
    /// Mapped dimensions getted througt
    /// </summary>
    public List<MappedDimension> ThroughMappedDimensions { get; private set; }

    /// <summary>
    /// Mapped dimensions getted by wall length 
    /// </summary>
    public List<MappedDimension> ByWallLengthMappedDimensions { get; private set; }

    /// <summary>
    /// Filtering
    /// </summary>
    public void Filter()
    {
        // Too-close candidates are removed before grouping, so a removed candidate can never be
        // picked as the winner of a near-duplicate group.
        RemoveTooClose(ref _analyticDimensionsThrough);
        RemoveAlmostSame(ref _analyticDimensionsThrough);
        RemoveAlmostSame(ref _analyticDimensionsByWallLength);
    }

    /// <summary>
    /// Mapping
    /// </summary>
    public void GetMapped()
    {
        // The flag turns on the second pass that attaches extra nearby parallel walls, and only
        // through dimensions get it.
        ThroughMappedDimensions = GetMappedCrossCutting(_analyticDimensionsThrough, true);
        ByWallLengthMappedDimensions = GetMappedCrossCutting(_analyticDimensionsByWallLength, false);
    }

    /// <summary>
    /// FilterMapped
    /// </summary>
    public void FilterMapped()
    {
        // The lists keep their length; rejected entries become null, and GetResultMappedDimensions
        // and HasParallelWallInMappedDimensions skip nulls.
        RemoveMappedWithSameLength(ThroughMappedDimensions);
        RemoveMappedWithSameLength(ByWallLengthMappedDimensions);
    }

    #region Filtering
    /// <summary>
    /// Removes a candidate when its origin point lies closer than _offset to the location-line
    /// plane of either nearest wall; a missing nearest wall on one side simply skips that test.
    /// </summary>
    private void RemoveTooClose(ref List<AnalyticDimension> analyticDimensions)
    {
        // Iterating backwards keeps RemoveAt from shifting entries that have not been checked yet.
        for (int i = analyticDimensions.Count - 1; i >= 0; i--)
        {
            var analyticDimension = analyticDimensions[i];
            if ((analyticDimension.NearestLeftWall != null && analyticDimension.NearestLeftWall.LocationLinePlane
                    .DistanceTo(analyticDimension.OriginPoint) < _offset) ||
                (analyticDimension.NearestRightWall != null && analyticDimension.NearestRightWall.LocationLinePlane
                    .DistanceTo(analyticDimension.OriginPoint) < _offset))
            {
                analyticDimensions.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Groups near-duplicate candidates and keeps one per group; processed entries are set to null
    /// in the input list so they are not grouped again, and the survivors are collected into a new
    /// list that replaces the caller's list.
    /// </summary>
    private void RemoveAlmostSame(ref List<AnalyticDimension> analyticDimensions)
    {
        var newDims = new List<AnalyticDimension>();

        for (var i = 0; i < analyticDimensions.Count; i++)
        {
            var analyticDimensionA = analyticDimensions[i];
            if (analyticDimensionA == null)
                continue;

            var similarDimensions = new List<AnalyticDimension>();

            for (var j = 0; j < analyticDimensions.Count; j++)
            {
                var analyticDimensionB = analyticDimensions[j];
                if (analyticDimensionB == null)
                    continue;

                // Only the candidate itself is skipped by Id; entries already claimed by a group
                // are null and were skipped above.
                if (analyticDimensionB.Id.Equals(analyticDimensionA.Id))
                    continue;

                // Near-duplicates are parallel, have the same intersection-line length (compared
                // exactly with Equals) and the same number of intersection points, and their
                // intersection-line centres lie closer than _offset.
                if (analyticDimensionB.WallOrientation.IsParallelTo(analyticDimensionA.WallOrientation) &&
                    analyticDimensionB.IntersectionLine.Length.Equals(analyticDimensionA.IntersectionLine.Length) &&
                    analyticDimensionB.AllIntersectionPoints.Count.Equals(analyticDimensionA.AllIntersectionPoints.Count) &&
                    analyticDimensionB.IntersectionLine.GetCenterPoint().DistanceTo(analyticDimensionA.IntersectionLine.GetCenterPoint()) <
                    _offset)
                {
                    if (analyticDimensionB.SameNearestLeftWall(analyticDimensionA) &&
                        analyticDimensionB.SameNearestRightWall(analyticDimensionA))
                    {
                        similarDimensions.Add(analyticDimensionB);
                        // Nulling here means this candidate belongs to at most one group and never
                        // starts its own group later.
                        analyticDimensions[j] = null;
                    }
                }
            }

            if (similarDimensions.Any())
            {
                // The group always contains the starting candidate as its last member.
                similarDimensions.Add(analyticDimensionA);
                analyticDimensions[i] = null;

                var filteredDim = FilterSimilarDimensions(similarDimensions);
                if (filteredDim != null)
                {
                    newDims.Add(filteredDim);
                }
            }
            else
            {
                // A candidate with no near-duplicate is kept as it is.
                newDims.Add(analyticDimensionA);
                analyticDimensions[i] = null;
            }
        }

        analyticDimensions = newDims;
    }
    
    /// <summary>
    /// Picks the group member with the most room on both sides: for each member, the nearest wall
    /// midpoints on its left and right are found among all walls, and their two distances to the
    /// dimension plane are averaged. For example, distances of 2 ft and 4 ft give 3 ft, and 1 ft
    /// and 6 ft give 3.5 ft, so the second member wins.
    /// </summary>
    private AnalyticDimension FilterSimilarDimensions(List<AnalyticDimension> similarDimensions)
    {
        var distances = new List<double>();
        foreach (var similarDimension in similarDimensions)
        {
            var leftWalls = _allWalls.Where(similarDimension.IsLeft).ToList();
            var rightWalls = _allWalls.Where(w => !similarDimension.IsLeft(w)).ToList();
            if (rightWalls.Any() && leftWalls.Any())
            {
                leftWalls.Sort((w1, w2) => similarDimension.Plane.DistanceTo(w1.MidPoint).CompareTo(similarDimension.Plane.DistanceTo(w2.MidPoint)));
                rightWalls.Sort((w1, w2) => similarDimension.Plane.DistanceTo(w1.MidPoint).CompareTo(similarDimension.Plane.DistanceTo(w2.MidPoint)));
                distances.Add(
                    (similarDimension.Plane.DistanceTo(leftWalls.First().MidPoint) +
                    similarDimension.Plane.DistanceTo(rightWalls.First().MidPoint)) / 2);
            }
            else
            {
                // A member with walls on only one side scores 0, so it loses to any member that
                // has walls on both sides.
                distances.Add(0);
            }
        }
        // IndexOf returns the first maximum, so on a tie the earlier group member is kept.
        return similarDimensions[distances.IndexOf(distances.Max())];
    }

    /// <summary>
    /// Builds one mapped dimension per candidate from the references it can collect: outer faces of
    /// crossing walls, optional opening faces, end faces from joined walls, and optional grids.
    /// Candidates left with no reference at all are dropped.
    /// </summary>
    private List<MappedDimension> GetMappedCrossCutting(
        List<AnalyticDimension> analyticDimensions, bool checkInAvailableOffset)
    {
        var result = new List<MappedDimension>();
        
        try
        {
            foreach (var analyticDimension in analyticDimensions)
            {
                var mappedDimension = new MappedDimension { AnalyticDimension = analyticDimension };
                // координаты осей размера
                var selectedFaces = new List<PlanarFaceWrapper>();

                foreach (var wall in _allWalls)
                {
                    // A wall qualifies when its orientation is parallel to the dimension's wall
                    // direction and its location line meets the dimension's intersection line
                    // according to IntersectToByMovingZ.
                    if (analyticDimension.WallDirection.IsParallelTo(wall.Wall.Orientation) &&
                        analyticDimension.IntersectionLine.IntersectToByMovingZ(wall.LocationLine))
                    {
                        var wallFaces = wall.Faces.OfType<PlanarFaceWrapper>().Where(
                            f => f.Normal.IsParallelTo(wall.Wall.Orientation)).ToList();
                        if (wallFaces.Count > 1)
                        {
                            // After sorting across, the first and last faces are the wall's two
                            // outer faces; a wall with fewer than two such faces adds nothing.
                            wallFaces.SortAcross();
                            selectedFaces.Add(wallFaces.First());
                            selectedFaces.Add(wallFaces.Last());
                        }
                    }
                }

                if (_configuration.FloorWallsDimOpenings)
                {
                    var openingFaces = GetOpeningsFacesFromParallelWall(analyticDimension.BasicWall, analyticDimension);
                    // The opening list returned is the wall's cached list, so the filtering
                    // removals also change what later calls for this wall receive.
                    FilterFacesByDistanceBetween(openingFaces);
                    selectedFaces.AddRange(openingFaces);
                }

                selectedFaces.AddRange(GetSideFacesFromParallelWall(analyticDimension.BasicWall, mappedDimension));
                // Recording the basic wall lets the second pass and GetResultMappedDimensions see
                // that this wall is already dimensioned.
                mappedDimension.ParallelWalls.Add(analyticDimension.BasicWall);
                if (_configuration.FloorWallsDimGrids)
                {
                    // выбор сеток
                    foreach (var grid in _advancedGrids)
                    {
                        // When the basic wall is in the active document but the grid is not, the
                        // grid line is transformed with the grid's own element transform;
                        // otherwise it is transformed with the basic wall's.
                        if (analyticDimension.BasicWall.SelectedElement.Document.Equals(_uiApplication.ActiveUIDocument.Document) &&
                            !grid.SelectedElement.Document.Equals(_uiApplication.ActiveUIDocument.Document))
                        {
                            if (grid.Direction.IsParallelTo(analyticDimension.WallOrientation) &&
                                analyticDimension.BasicWall.SelectedElement.TransformLine(analyticDimension.IntersectionLine)
                                    .IntersectToByMovingZ(grid.SelectedElement.TransformLine((Line)grid.Curve)))
                            {
                                // Grid references go straight onto the dimension without passing
                                // through FilterFaces.
                                analyticDimension.References.Add(grid.Reference);     
                            }
                        }
                        else
                        {
                            if (grid.Direction.IsParallelTo(analyticDimension.WallOrientation) &&
                                analyticDimension.BasicWall.SelectedElement.TransformLine(analyticDimension.IntersectionLine)
                                    .IntersectToByMovingZ(analyticDimension.BasicWall.SelectedElement.TransformLine((Line)grid.Curve)))
                            {
                                analyticDimension.References.Add(grid.Reference);     
                            }
                        }
                    }
                }

                // Drops faces not cut by the view's cut plane and faces that lie in the same plane
                // as an earlier face.
                var finalSelectedFaces = FilterFaces(selectedFaces);

                analyticDimension.References.AddRange(finalSelectedFaces.Select(f => f.Face.Reference));

                // References also count anything already on the analytic dimension and any grid
                // added above, so a dimension with only grid references is kept.
                if (analyticDimension.References.Any())
                {
                    result.Add(mappedDimension);
                }
            }

            if (checkInAvailableOffset)
            {
                foreach (var mappedDimension in result)
                {
                    var selectedFaces = new List<PlanarFaceWrapper>();
                    // Допускаем расположение стены дальше чем стена размера
                    var offset = _offset * 2;
                    
                    // Index 0 is skipped, and a wall is attached only if its location-line plane
                    // lies within twice _offset of the origin point, so walls slightly beyond the
                    // dimension's own wall can still be reached.
                    for (int i = 1; i < mappedDimension.AnalyticDimension.LeftWalls.Count; i++)
                    {
                        var wall = mappedDimension.AnalyticDimension.LeftWalls[i];
                        // The check sees ParallelWalls added earlier in this pass, so each wall
                        // joins at most one dimension, and dimensions earlier in the result win.
                        if (wall.LocationLinePlane.DistanceTo(mappedDimension.AnalyticDimension.OriginPoint) < offset &&
                            !HasParallelWallInMappedDimensions(result, wall))
                        {
                            mappedDimension.ParallelWalls.Add(wall);
                            selectedFaces.AddRange(GetSideFacesFromParallelWall(wall, mappedDimension));
                            if (_configuration.FloorWallsDimOpenings)
                            {
                                selectedFaces.AddRange(GetOpeningsFacesFromParallelWall(wall, mappedDimension.AnalyticDimension));
                            }
                        }
                    }

                    for (int i = 1; i < mappedDimension.AnalyticDimension.RightWalls.Count; i++)
                    {
                        var wall = mappedDimension.AnalyticDimension.RightWalls[i];
                        if (wall.LocationLinePlane.DistanceTo(mappedDimension.AnalyticDimension.OriginPoint) < offset &&
                            !HasParallelWallInMappedDimensions(result, wall))
                        {
                            mappedDimension.ParallelWalls.Add(wall);
                            selectedFaces.AddRange(GetSideFacesFromParallelWall(wall, mappedDimension));
                            if (_configuration.FloorWallsDimOpenings)
                            {
                                selectedFaces.AddRange(GetOpeningsFacesFromParallelWall(wall, mappedDimension.AnalyticDimension));
                            }
                        }
                    }

                    var finalSelectedFaces = FilterFaces(selectedFaces);

                    // Here the opening faces are not thinned by FilterFacesByDistanceBetween; only
                    // FilterFaces is applied.
                    mappedDimension.AnalyticDimension.References.AddRange(finalSelectedFaces.Select(f => f.Face.Reference));
                }
            }
        }
        catch (Exception exception)
        {
            // Any exception is shown to the user, and the dimensions mapped up to that point are
            // still returned.
            ExceptionBox.Show(exception);
        }

        return result;
    }

    /// <summary>
    /// Keeps faces cut by the view's cut plane and collapses faces that lie in one plane: a kept
    /// face removes every other face whose centre lies within Constants.Tolerance of its plane.
    /// </summary>
    private List<PlanarFaceWrapper> FilterFaces(
        List<PlanarFaceWrapper> selectedFaces)
    {
        var tolerance = Constants.Tolerance;
        var faces = selectedFaces.Where(face => 
            face.MinZ <= _cutPlanZ && face.MaxZ >= _cutPlanZ).ToList();

        var result = new List<PlanarFaceWrapper>();
        bool hasDuplicates;
        // The first pass handles every face and nulls it, so the second pass finds nothing left
        // and the loop ends; the list order decides which of several coplanar faces survives.
        do
        {
            hasDuplicates = faces.Any(f => f != null);
            for (int iFace = 0; iFace < faces.Count; iFace++)
            {
                var face = faces[iFace];
                if (face == null)
                    continue;

                result.Add(face);
                
                for (int jFace = 0; jFace < faces.Count; jFace++)
                {
                    if (iFace == jFace)
                        continue;

                    if (faces[jFace] == null) continue;
                    // For example, two faces of collinear walls lying in one plane yield only the
                    // face that comes first.
                    if (face.Plane.DistanceTo(faces[jFace].CenterPoint) < tolerance)
                        faces[jFace] = null;
                }

                faces[iFace] = null;
            }
        } while (hasDuplicates);

        return result;
    }

    /// <summary>
    /// Works in place on the sorted list: when two neighbouring faces are closer than the
    /// configured minimum wall width, the shorter one is removed and the scan starts again.
    /// </summary>
    private void FilterFacesByDistanceBetween(List<PlanarFaceWrapper> selectedFaces)
    {
        var offset = _configuration.FloorWallsMinWallWidth.MmToFt();
        selectedFaces.SortAcross();
        bool hasDuplicates = false;
        do
        {
            for (int i = 0; i < selectedFaces.Count - 1; i++)
            {
                var a = selectedFaces[i];
                var b = selectedFaces[i + 1];
                var distance = a.Plane.DistanceTo(b.CenterPoint);
                // For example, a minimum width of 100 mm is about 0.328 ft, so faces 0.2 ft apart
                // are too close; when both faces have the same length, the second one is removed.
                if (distance < offset)
                {
                    hasDuplicates = true;
                    if (a.Length < b.Length)
                        selectedFaces.RemoveAt(i);
                    else
                        selectedFaces.RemoveAt(i + 1);

                    // The scan restarts from the start, because the removal changes the neighbour
                    // of the face before it.
                    break;
                }

                // Reset after each pair that is far enough apart, so the do loop stops once a full
                // scan finds no close pair; lists with fewer than two faces exit at once.
                hasDuplicates = false;
            }
        } while (hasDuplicates && selectedFaces.Count > 1);
    }

    /// <summary>
    /// Of two mapped dimensions with equal intersection-line length, parallel orientation and an
    /// origin within five times _offset of the other's plane, the one with fewer references is set
    /// to null; on equal counts the outer entry at index i is dropped.
    /// </summary>
    private void RemoveMappedWithSameLength(List<MappedDimension> mappedDims)
    {
        for (int i = 0; i < mappedDims.Count; i++)
        {
            if (mappedDims[i] == null)
                continue;
            var analyticDimA = mappedDims[i].AnalyticDimension;
            
            for (int j = 0; j < mappedDims.Count; j++)
            {
                if (i == j)
                    continue;

                if (mappedDims[j] == null)
                    continue;
                var analyticDimB = mappedDims[j].AnalyticDimension;

                if (analyticDimA.IntersectionLine.Length.Equals(analyticDimB.IntersectionLine.Length) &&
                    analyticDimA.WallOrientation.IsParallelTo(analyticDimB.WallOrientation))
                {
                    // offset - is minimal distance because of iteration in previous method
                    if (analyticDimA.Plane.DistanceTo(analyticDimB.OriginPoint) < _offset * 5)
                    {
                        if (analyticDimA.References.Count > analyticDimB.References.Count)
                        {
                            mappedDims[j] = null;
                        }
                        else
                        {
                            mappedDims[i] = null;
                        }
                    }
                }
            }
        }
    }

    #endregion
    
    #region Finding parallel walls
    /// <summary>
    /// Collects the walls joined at the start of the wall's location curve (end 0), keeping only
    /// walls found in the shared wall list and never the wall itself.
    /// </summary>
    private List<LinearWallWrapper> GetLeftEndsAdjoinWalls(LinearWallWrapper wall)
    {
        var result = new List<LinearWallWrapper>();
        var elementArray = ((LocationCurve)wall.Wall.Location).get_ElementsAtJoin(0);
        if (elementArray != null)
        {
            foreach (Element element in elementArray)
            {
                var orientetedWall = _allWalls.FirstOrDefault(i => i.IsMatch(element.Id));

                if (orientetedWall == null || orientetedWall.Wall.Id == wall.Wall.Id)
                    continue;
                result.Add(orientetedWall);
            }
        }

        return result;
    }

    /// <summary>
    /// Same as the start-end lookup, but for the walls joined at end 1 of the location curve.
    /// </summary>
    private List<LinearWallWrapper> GetRightEndsAdjoinWalls(LinearWallWrapper wall)
    {
        var result = new List<LinearWallWrapper>();
        
        var elementArray = ((LocationCurve)wall.Wall.Location).get_ElementsAtJoin(1);
        if (elementArray != null)
        {
            foreach (Element element in elementArray)
            {
                var orientetedWall = _allWalls.FirstOrDefault(i => i.IsMatch(element.Id));
                if (orientetedWall == null || orientetedWall.Wall.Id == wall.Wall.Id)
                    continue;

                result.Add(orientetedWall);
            }
        }

        return result;
    }

    /// <summary>
    /// Finds one end reference for each end of the wall. From the walls joined at that end, it
    /// takes their faces whose normals run along the wall; the start end uses the face nearest the
    /// wall midpoint, and the end-1 side uses the farthest.
    /// </summary>
    private List<PlanarFaceWrapper> GetSideFacesFromParallelWall(LinearWallWrapper wall, MappedDimension mappedDimension)
    {
        var result = new List<PlanarFaceWrapper>();
        var leftEndsAdjoinWalls = GetLeftEndsAdjoinWalls(wall);
        var faces = new List<PlanarFaceWrapper>();
        if (leftEndsAdjoinWalls.Any())
        {
            foreach (var leftEndsAdjoinWall in leftEndsAdjoinWalls)
            {
                // Joined walls already listed as perpendicular walls of this dimension are
                // skipped.
                if (!mappedDimension.PerpendicularWalls.HasWallInListById(leftEndsAdjoinWall))
                {
                    foreach (var face in leftEndsAdjoinWall.Faces.OfType<PlanarFaceWrapper>())
                    {
                        if (face.Normal.IsParallelTo(wall.LocationLine.Direction))
                        {
                            faces.Add(face);
                        }
                    }
                }
            }
        }

        if (faces.Any())
        {
            result.Add(faces.OrderBy(f => f.Plane.DistanceTo(wall.MidPoint)).First());
        }
        else if (!leftEndsAdjoinWalls.Any())
        {
            result.Add(wall.Faces.
                OfType<PlanarFaceWrapper>().OrderBy(f => f.Plane.DistanceTo(wall.MidPoint)).First());
        }

        var rightEndsAdjoinWalls = GetRightEndsAdjoinWalls(wall);

        var faces2 = new List<PlanarFaceWrapper>();
        if (rightEndsAdjoinWalls.Any())
        {
            foreach (var rightEndsAdjoinWall in rightEndsAdjoinWalls)
            {
                if (!mappedDimension.PerpendicularWalls.HasWallInListById(rightEndsAdjoinWall))
                {
                    foreach (var face in rightEndsAdjoinWall.Faces.OfType<PlanarFaceWrapper>())
                    {
                        if (face.Normal.IsParallelTo(wall.LocationLine.Direction))
                        {
                            faces2.Add(face);
                        }
                    }
                }
            }
        }

        if (faces2.Any())
        {
            result.Add(faces2.OrderBy(f => f.Plane.DistanceTo(wall.MidPoint)).Last());
        }
        else if (!rightEndsAdjoinWalls.Any())
        {
            // The fallback takes the wall's own face farthest from its midpoint, with no check of
            // the face normal.
            result.Add(wall.Faces.
                OfType<PlanarFaceWrapper>().OrderBy(f => f.Plane.DistanceTo(wall.MidPoint)).Last());
        }

        return result;
    }

    /// <summary>
    /// Collects planar faces of the wall's solids that were generated by family instances or
    /// openings and face along the dimension's wall direction. The result is cached on the wall, so
    /// the direction test uses the dimension passed on the first call for that wall.
    /// </summary>
    private List<PlanarFaceWrapper> GetOpeningsFacesFromParallelWall(
        LinearWallWrapper wall, AnalyticDimension analyticDimension)
    {
        if (wall.OpeningFaces != null)
            return wall.OpeningFaces;

        wall.OpeningFaces = new List<PlanarFaceWrapper>();
        var geomElem = wall.Wall.get_Geometry(_options);
        if (geomElem != null)
            geomElem = geomElem.GetTransformed(Transform.Identity);
        if (geomElem != null)
        {
            foreach (var geomObj in geomElem)
            {
                if (!(geomObj is Solid solid))
                    continue;
                foreach (var planarFace in solid.Faces.OfType<PlanarFace>())
                {
                    // Any exception for a face skips only that face; the remaining faces are still
                    // checked.
                    try
                    {
                        var ges = wall.Wall.GetGeneratingElementIds(planarFace);
                        foreach (var geId in ges)
                        {
                            // Faces the wall generates for itself are skipped.
                            if (wall.Id == geId)
                                continue;

                            var element = wall.Wall.Document.GetElement(geId);
                            if ((element is FamilyInstance || element is Opening) &&
                                planarFace.FaceNormal.IsParallelTo(analyticDimension.WallDirection))
                                wall.OpeningFaces.Add(new PlanarFaceWrapper(planarFace));
                        }
                    }
                    catch
                    {
                        // ignore
                    }
                }
            }
        }

        return wall.OpeningFaces;
    }

    /// <summary>
    /// Compares by wall Id across all non-null mapped dimensions, including walls attached in the
    /// second mapping pass.
    /// </summary>
    private bool HasParallelWallInMappedDimensions(
        List<MappedDimension> mappedDimensions, LinearWallWrapper advancedWall)
    {
        foreach (var mappedDimension in mappedDimensions)
        {
            if (mappedDimension == null)
                continue;
            foreach (var linearWall in mappedDimension.ParallelWalls)
            {
                if (linearWall.Wall.Id == advancedWall.Wall.Id)
                    return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Needs GetMapped to have run first, because AddRange throws ArgumentNullException on a null
    /// list. Through dimensions are all copied, null entries included, and a by-wall-length
    /// dimension is added only if its basic wall is not already a parallel wall in the result.
    /// </summary>
    public List<MappedDimension> GetResultMappedDimensions()
    {
        var result = new List<MappedDimension>();
        result.AddRange(ThroughMappedDimensions);
        foreach (var mappedDimension in ByWallLengthMappedDimensions)
        {
            if (mappedDimension == null)
                continue;
            
            if (!HasParallelWallInMappedDimensions(result, mappedDimension.AnalyticDimension.BasicWall))
            {
                result.Add(mappedDimension);
            }
        }

        return result;
    }
    #endregion
}

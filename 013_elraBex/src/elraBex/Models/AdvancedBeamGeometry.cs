/*
 * Derives working geometry for a Revit beam: a main solid, an axis line through the section
 * centre, a cross-section profile and its type, a rectangular size label and area, and the lowest
 * Z. TryGetGeometryData must run first and succeed, because each step reads the results of the
 * previous one: the work solid feeds the axis line, the axis line feeds the profile loop, the loop
 * feeds the profile type, and the rectangular profile feeds the size text. Any exception during
 * this is shown in an exception box and reported as failure.
 */
namespace elraBex.Models;

using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.IFC;
using RenbeRia.Utils;
using ModPlusAPI;
using ModPlusAPI.Windows;
using elraBex.Enums;

public class AdvancedBeamGeometry
{
    /// <summary>
    /// Distances between opposite sides, set only when GetProfileType handles a loop that is not a
    /// plain rectangle.
    /// </summary>
    private Line _firstMiddleLine;
    private Line _secondMiddleLine;
    /// <summary>
    /// Largest solids taken from the family symbol geometry and from the instance geometry; both
    /// must be found before a work solid can be built.
    /// </summary>
    private Solid _symbolSolid;
    private Solid _modelSolid;
    private Plane _crossSectionPlane;
    private BoundingBoxXYZ _bb;

    /// <summary>
    /// Stay Undefined and NaN until TryGetGeometryData gets far enough to set them;
    /// CrossSectionArea is in square millimetres.
    /// </summary>
    public BeamProfileType ProfileType { get; private set; } = BeamProfileType.Undefined;
    public double CrossSectionArea { get; private set; } = double.NaN;

    public AdvancedBeamGeometry(AdvancedBeam advancedBeam)
    {
        AdvancedBeam = advancedBeam;
    }

    public AdvancedBeam AdvancedBeam { get; }
    public Line LongitudinalCentroidLine { get; private set; }
    public XYZ FaceOrientation { get; private set; }
    public XYZ HandOrientation { get; private set; }
    public Solid Solid { get; private set; }
    public CurveLoop ProfileCurveLoop { get; private set; }
    public RectangularProfile RectangularProfile { get; private set; }
    public string DisplaySize { get; private set; }

    /// <summary>
    /// Built once from the axis line and then cached, so it must be read only after
    /// TryGetGeometryData has set LongitudinalCentroidLine.
    /// </summary>
    public Plane CrossSectionPlane => _crossSectionPlane ??=
        Plane.CreateByNormalAndOrigin(LongitudinalCentroidLine.Direction, LongitudinalCentroidLine.GetCenterPoint());

    public double LowerZ { get; private set; }

    public bool TryGetGeometryData(bool useSymbolGeometry, out string errorMessage)
    {
        try
        {
            FaceOrientation = AdvancedBeam.Beam.FacingOrientation;
            HandOrientation = AdvancedBeam.Beam.HandOrientation;
            _symbolSolid = GetMainSolid(GetAllSolids(true).ToList());
            _modelSolid = GetMainSolid(GetAllSolids(false).ToList());
            if (_symbolSolid is null || _modelSolid is null)
            {
                errorMessage = Language.GetItem("e3");
                return false;
            }

            Solid = ConstructWorkSolid(useSymbolGeometry);
            if (Solid is null)
            {
                errorMessage = Language.GetItem("e4");
                return false;
            }

            var elementCurveLine = (Line)((LocationCurve)AdvancedBeam.Beam.Location).Curve;
            var solidCentroid = Solid.ComputeCentroid();
            // When the beam axis runs along FaceOrientation, a probe along it would run
            // lengthwise, so HandOrientation is used to cross the section instead.
            var intersectionOrientation = elementCurveLine.Direction.IsParallelTo(FaceOrientation)
                ? HandOrientation
                : FaceOrientation;
            var tmpLine = Solid.GetInsideLine(Line.CreateBound(
                solidCentroid - intersectionOrientation * 1000.0,
                solidCentroid + intersectionOrientation * 1000.0));
            if (tmpLine is null)
            {
                // If the probe through the centroid misses the solid, for example with a hollow
                // section, a second probe 300 mm back along the axis is tried.
                tmpLine = Solid.GetInsideLine(Line.CreateBound(
                    solidCentroid - intersectionOrientation * 1000.0 - elementCurveLine.Direction * 300.0.MmToFt(),
                    solidCentroid + intersectionOrientation * 1000.0 - elementCurveLine.Direction * 300.0.MmToFt()));
            }

            XYZ centralPoint;

            if (tmpLine is null)
            {
                centralPoint = solidCentroid;
            }
            else
            {
                centralPoint = tmpLine.Evaluate(0.5, true);
                // The middle of the inside segment is kept only while it stays within 20 mm of the
                // centroid; a segment from 0 to 400 mm gives a midpoint at 200 mm, and a larger
                // offset falls back to the centroid.
                if (centralPoint.DistanceTo(solidCentroid) > 20.0.MmToFt())
                    centralPoint = solidCentroid;
            }

            // The probe reaches one location-curve length to each side of the central point, so it
            // spans the whole solid before being clipped to it.
            LongitudinalCentroidLine = Reinforcement.Common.Utils.GeomUtils.GetInsideLine(Solid, Line.CreateBound(
                centralPoint - elementCurveLine.Direction * elementCurveLine.Length,
                centralPoint + elementCurveLine.Direction * elementCurveLine.Length), true);

            ProfileCurveLoop = GetProfileCurveLoop();
            if (ProfileCurveLoop is null)
            {
                errorMessage = Language.GetItem("e6");
                return false;
            }

            ProfileType = GetProfileType();
            if (ProfileType == BeamProfileType.Undefined)
            {
                errorMessage = Language.GetItem("e6");
                return false;
            }

            RectangularProfile = RectangularProfile.CreateRectangularProfile(this);
            if (RectangularProfile is null)
            {
                errorMessage = Language.GetItem("e6");
                return false;
            }

            DisplaySize = GetProfileDisplaySizeAndCrossSectionArea();

            // Lowest Z over all points of the work solid, in feet.
            LowerZ = Solid.GetAllPoint().Select(p => p.Z).Min();
        }
        catch (Exception exception)
        {
            exception.ShowInExceptionBox();
            errorMessage = null;
            return false;
        }

        errorMessage = null;
        return true;
    }

    public Outline GetExtraOutline(Transform transform)
    {
        // The bounding box is read once in model coordinates and cached for later calls.
        _bb ??= AdvancedBeam.Beam.get_BoundingBox(null);

        // Corners are moved into the transform's local space, the diagonal is extended by 200 mm,
        // and the result is mapped back, so the margin is applied along that space.
        var min = transform is null ? _bb.Min : transform.Inverse.OfPoint(_bb.Min);
        var max = transform is null ? _bb.Max : transform.Inverse.OfPoint(_bb.Max);

        var line = Line.CreateBound(min, max).GetExtended(200.0.MmToFt())
            .CreateTransformed(transform ?? Transform.Identity);

        return new Outline(line.GetEndPoint(0), line.GetEndPoint(1));
    }

    private BeamProfileType GetProfileType()
    {
        // Profiles with arcs or ellipses are not classified at all.
        if (ProfileCurveLoop.Any(c => c is Arc) ||
            ProfileCurveLoop.Any(c => c is Ellipse))
        {
            return BeamProfileType.Undefined;
        }

        if (ProfileCurveLoop.IsRectangular(ProfileCurveLoop.GetPlane()))
        {
            var curves = ProfileCurveLoop.ToList();

            // A square has perimeter equal to four times any side: sides of 1 ft give 4 against a
            // perimeter of 4, while a 1 by 2 ft loop gives 4 or 8 against 6 and is a rectangle.
            return Math.Abs(curves.First().Length * 4 - ProfileCurveLoop.GetExactLength()) < 0.01
                ? BeamProfileType.Square
                : BeamProfileType.Rectangle;
        }

        // Loops with extra vertices are measured by their longest line, the longest line parallel
        // to it, and exactly two lines perpendicular to both.
        var curvesByLengthDesc =
            ProfileCurveLoop.OrderByDescending(c => c.Length).ToList();

        var lineWithMaxLength = curvesByLengthDesc.FirstOrDefault() as Line;
        if (lineWithMaxLength is null)
            return BeamProfileType.Undefined;

        curvesByLengthDesc.RemoveAt(0);
        var parallelLineWithMaxLength = curvesByLengthDesc.FirstOrDefault(l => l is Line li &&
                                                                               li.IsParallelTo(lineWithMaxLength))
            as Line;
        if (parallelLineWithMaxLength is null)
            return BeamProfileType.Undefined;

        var perpendicularCurves =
            curvesByLengthDesc.Where(l => l is Line li && li.IsPerpendicularTo(lineWithMaxLength) &&
                                          li.IsPerpendicularTo(parallelLineWithMaxLength)).Cast<Line>().ToList();
        if (perpendicularCurves.Count != 2)
            return BeamProfileType.Undefined;

        // The centre of the parallel side is projected onto the longest side's direction; the
        // segment from that foot to the centre has the distance between the two sides as its
        // length.
        var centerPoint = parallelLineWithMaxLength.GetCenterPoint();
        var projectDistance =
            lineWithMaxLength.Direction.DotProduct(centerPoint - lineWithMaxLength.GetEndPoint(0));
        var origin = lineWithMaxLength.GetEndPoint(0) + lineWithMaxLength.Direction * projectDistance;
        _firstMiddleLine = Line.CreateBound(origin, centerPoint);

        centerPoint = perpendicularCurves[1].GetCenterPoint();
        projectDistance =
            perpendicularCurves[0].Direction.DotProduct(centerPoint - perpendicularCurves[0].GetEndPoint(0));
        origin =
            perpendicularCurves[0].GetEndPoint(0) + perpendicularCurves[0].Direction * projectDistance;
        _secondMiddleLine = Line.CreateBound(origin, centerPoint);

        // Both distances are compared within 0.01 ft to tell a square from a rectangle.
        return Math.Abs(_firstMiddleLine.Length - _secondMiddleLine.Length) < 0.01
            ? BeamProfileType.Square
            : BeamProfileType.Rectangle;
    }

    private IEnumerable<Solid> GetAllSolids(bool useSymbolGeometry)
    {
        // Fine detail without references; invisible objects are excluded.
        var geometryElementOptions = new Options
        {
            ComputeReferences = false,
            DetailLevel = ViewDetailLevel.Fine,
            IncludeNonVisibleObjects = false
        };

        // Solids are yielded lazily, so nothing is read until the caller enumerates.
        var beamElementGeometry = AdvancedBeam.Beam.get_Geometry(geometryElementOptions);
        if (beamElementGeometry is null)
            yield break;

        // Symbol mode reads each instance's family symbol geometry and places it with the instance
        // transform, rather than using the instance's own geometry.
        if (useSymbolGeometry)
        {
            foreach (var o in beamElementGeometry)
            {
                if (o is GeometryInstance gi)
                {
                    var doc = gi.GetDocument();
                    var symbolGeometryId = gi.GetSymbolGeometryId();
                    var instGeometry = doc.GetElement(symbolGeometryId.SymbolId).get_Geometry(geometryElementOptions)
                        .GetTransformed(gi.Transform);

                    foreach (var instGeometryObj in instGeometry)
                    {
                        // Only solids with positive volume are yielded; empty solids are skipped.
                        if (instGeometryObj is Solid { Volume: > 0 } solid)
                            yield return solid;
                    }
                }
            }
        }
        else
        {
            var elementGeometry = beamElementGeometry.GetTransformed(Transform.Identity);
            if (elementGeometry is null)
                yield break;

            foreach (var geometryObj in elementGeometry)
            {
                if (geometryObj is Solid { Volume: > 0 } solid)
                    yield return solid;
            }
        }
    }

    // Get the main solid from list of solids (main solid - solid with longest edge)
    private Solid GetMainSolid(List<Solid> solids)
    {
        // With no solids FirstOrDefault gives null, and a single solid is returned without
        // measuring edges.
        if (solids.Count > 1)
        {
            var tuples = new List<Tuple<Solid, double>>();
            foreach (var s in solids)
            {
                // Only straight edges count; a solid with no straight edges scores zero.
                var lineMaxLength = 0.0;

                foreach (Edge edge in s.Edges)
                {
                    if (edge.AsCurve() is Line l)
                    {
                        if (l.Length > lineMaxLength)
                            lineMaxLength = l.Length;
                    }
                }

                tuples.Add(new Tuple<Solid, double>(s, lineMaxLength));
            }

            tuples.Sort((s1, s2) => s1.Item2.CompareTo(s2.Item2));

            return tuples.Last().Item1;
        }
        else
        {
            return solids.FirstOrDefault();
        }
    }

    private Solid ConstructWorkSolid(bool useSymbolGeometry)
    {
        Solid workSolid;
        if (useSymbolGeometry)
        {
            // End faces are split by normal: ourPlanes face against the beam direction,
            // otherPlanes along it.
            var ourPlanes = new List<Plane>();
            var otherPlanes = new List<Plane>();
            var beamCurveLine = (Line)((LocationCurve)AdvancedBeam.Beam.Location).Curve;
            var beamDirection = beamCurveLine.Direction;
            foreach (var planarFace in _modelSolid.Faces.OfType<PlanarFace>()
                         .Where(f => f.FaceNormal.IsParallelTo(beamDirection)))
            {
                if (planarFace.FaceNormal.DotProduct(beamDirection) > 0)
                    otherPlanes.Add(Plane.CreateByNormalAndOrigin(planarFace.FaceNormal, planarFace.Origin));
                else if (planarFace.FaceNormal.DotProduct(beamDirection.Negate()) > 0)
                    ourPlanes.Add(Plane.CreateByNormalAndOrigin(planarFace.FaceNormal, planarFace.Origin));
            }

            // Distances are measured from the first end of the location line, extended by 100 in
            // the curve's units.
            var pt = beamCurveLine.GetExtended(100).GetEndPoint(0);
            // The nearest start-facing plane and the farthest end-facing plane are the model
            // solid's two ends; if either list is empty, First or Last throws and the caller's
            // catch reports it.
            var firstPlane = ourPlanes.OrderBy(p => p.ProjectOnto(pt).DistanceTo(pt)).First();
            var secondPlane = otherPlanes.OrderBy(p => p.ProjectOnto(pt).DistanceTo(pt)).Last();
            // Normals are flipped so each cut keeps the part between the two ends, trimming the
            // union of both solids to the model solid's length.
            firstPlane = Plane.CreateByNormalAndOrigin(firstPlane.Normal.Negate(), firstPlane.Origin);
            secondPlane = Plane.CreateByNormalAndOrigin(secondPlane.Normal.Negate(), secondPlane.Origin);

            workSolid = GeometryUtils.GetUnionSolid([_modelSolid, _symbolSolid], false);
            workSolid = BooleanOperationsUtils.CutWithHalfSpace(workSolid, firstPlane);
            workSolid = BooleanOperationsUtils.CutWithHalfSpace(workSolid, secondPlane);
        }
        else
        {
            workSolid = _modelSolid;
        }

        return workSolid;
    }

    private CurveLoop GetProfileCurveLoop()
    {
        var curveLoops = new List<CurveLoop>();
        // Eleven sections are taken at 0%, 10%, up to 100% of the axis length.
        var step = LongitudinalCentroidLine.Length / 10;
        for (var i = 0; i < 11; i++)
        {
            var origin = LongitudinalCentroidLine.GetEndPoint(0) + LongitudinalCentroidLine.Direction * (step * i);
            var plane = Plane.CreateByNormalAndOrigin(LongitudinalCentroidLine.Direction, origin);
            // A null result, as can happen at the last section at the far end, is skipped.
            var cutWithHalfSpace = BooleanOperationsUtils.CutWithHalfSpace(Solid, plane);
            if (cutWithHalfSpace is null)
                continue;

            foreach (Face face in cutWithHalfSpace.Faces)
            {
                // Only planar faces square to the axis are section faces.
                if (face is PlanarFace planarFace &&
                    planarFace.FaceNormal.IsParallelTo(LongitudinalCentroidLine.Direction))
                {
                    CurveLoop curveLoopWithMaxArea = null;
                    foreach (var curveLoopOfFace in planarFace.GetEdgesAsCurveLoops())
                    {
                        if (curveLoopWithMaxArea == null)
                        {
                            curveLoopWithMaxArea = curveLoopOfFace;
                            continue;
                        }

                        // Loops are compared by perimeter, so the outer boundary of a face is kept
                        // rather than any opening inside it.
                        var area = curveLoopOfFace.GetExactLength();
                        if (curveLoopWithMaxArea.GetExactLength() < area)
                            curveLoopWithMaxArea = curveLoopOfFace;
                    }

                    if (curveLoopWithMaxArea is null)
                        continue;

                    try
                    {
                        // Collinear lines are merged and the curves reoriented; if rebuilding the
                        // loop fails, the unmerged loop is kept.
                        var curves = curveLoopWithMaxArea.ToList().MergeStraightLines(false);
                        curves.Orient(1e-09);
                        curveLoopWithMaxArea = CurveLoop.Create(curves);
                    }
                    catch (Exception)
                    {
                        // ignore
                    }

                    curveLoops.Add(curveLoopWithMaxArea);
                }
            }
        }

        // The loop with the largest area wins, ties going to the shorter perimeter; loops whose
        // area could not be computed get NaN, which sorts after every number. With no loops the
        // result is null.
        var curveLoopByAreaDesc = curveLoops.OrderByDescending(GetCurveLoopAreaSafe)
            .ThenBy(l => l.GetExactLength());

        return curveLoopByAreaDesc.FirstOrDefault();
    }

    private double GetCurveLoopAreaSafe(CurveLoop curveLoop)
    {
        try
        {
            // Area in square feet of the single loop; any failure yields NaN instead of an
            // exception.
            return ExporterIFCUtils.ComputeAreaOfCurveLoops([ curveLoop ]);
        }
        catch
        {
            return double.NaN;
        }
    }

    private string GetProfileDisplaySizeAndCrossSectionArea()
    {
        switch (ProfileType)
        {
            case BeamProfileType.Square:
            case BeamProfileType.Rectangle:
                // Side lengths are converted to millimetres and rounded to whole numbers, ties to
                // even, so 300.5 gives 300 and 299.5 gives 300.
                var width = (int)Math.Round(RectangularProfile.HorizontalLine.Length.FtToMm(),
                    0, MidpointRounding.ToEven);
                var height = (int)Math.Round(RectangularProfile.VerticalLine.Length.FtToMm(),
                    0, MidpointRounding.ToEven);
                // Area comes from the rounded sides: 300 by 500 mm gives 150000 and the text
                // 300x500.
                CrossSectionArea = Math.Round((double)width * height);
                return DisplaySize = $"{width}x{height}";
            case BeamProfileType.Undefined:
            case BeamProfileType.LShaped:
            default:
                // Other profile types throw here; TryGetGeometryData catches the exception and
                // returns false.
                throw new ArgumentOutOfRangeException();
        }
    }
}

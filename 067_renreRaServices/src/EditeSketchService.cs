/*
 * Rewrites the sketched profile of Revit walls so that finishing walls take the outline of a key
 * wall. EditeSketchForFinishingWalls walks each group of wrappers held by a RoomWrapper.
 * ProcessEditSketchFinishingWalls treats the first wrapper as the key wall and gets its profile
 * loops and plane, either from a face of its solid (linked straight walls) or from a copy of its
 * sketch. For each other wrapper it may first create a profile sketch, then calls EditSketch,
 * which moves the loops onto the target's sketch plane, clips them to the target's height and
 * length, and replaces the sketch curves. The public EditeSketch overloads replace a sketch's
 * curves with given loops without any clipping. Sketch edits run as a Transaction nested in a
 * SketchEditScope, and most failures are caught and written to the shared ResultService.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Autodesk.Revit.Exceptions;
using RenbeRia.Utils;
using ModPlusAPI;
using ModPlusAPI.Enums;
using ModPlusAPI.Services;
using renreRa.Helpers;
using renreRa.Models;
using InvalidOperationException = System.InvalidOperationException;

namespace renreRa.Services
{
    /// <summary>
    /// Service for redact wall sketch
    /// </summary>
    public class EditeSketchService
    {
        private readonly Document _doc;
        /// <summary>
        /// Revit's minimum curve length. Closing segments shorter than this are skipped, because
        /// Revit cannot create a curve that short.
        /// </summary>
        private readonly double _shortCurveTolerance;
        /// <summary>
        /// Shared collector that receives the error entries from every method here, keyed by
        /// element id.
        /// </summary>
        private readonly ResultService _resultService;

        /// <summary>
        /// Constructor to consume service
        /// </summary>
        /// <param name="doc">Instance of <see cref="Document"/></param>
        /// <param name="resultService">Instance of <see cref="ResultService"/></param>
        public EditeSketchService(Document doc, ResultService resultService)
        {
            _doc = doc;
            // Read once per service instance from the running application, so every edit done by
            // this instance uses the same tolerance.
            _shortCurveTolerance = RenbeRia.ModPlus.UiApplication.Application.ShortCurveTolerance;
            _resultService = resultService;
        }

        /// <summary>
        /// Processing of edit sketch for finishing walls
        /// </summary>
        /// <param name="roomWrapper">Instance of <see cref="RoomWrapper"/></param>
        public void EditeSketchForFinishingWalls(RoomWrapper roomWrapper)
        {
            // Each group is handed over as a whole. Its first element is the key wall and the rest
            // are walls whose sketches get rewritten.
            foreach (List<WallWrapper> wallsForEditSketch in roomWrapper.WallsForEditSketch)
            {
                ProcessEditSketchFinishingWalls(wallsForEditSketch);
            }
        }

        /// <summary>
        /// Convenience overload for callers that do not need to know whether the element has to be
        /// recreated.
        /// </summary>
        public bool EditeSketch(ElementId elementId, ElementId sketchId, IList<CurveLoop> curveLoops)
        {
            return EditeSketch(elementId, sketchId, curveLoops, out _);
        }

        /// <summary>
        /// Replaces every curve of the sketch with the curves of curveLoops, moved onto the sketch
        /// plane. Returns true on success. Returns false with shouldRecreateElement set when Revit
        /// forbids the modification. Returns false with an msg22 entry on any other failure,
        /// including an empty curveLoops, where First throws.
        /// </summary>
        public bool EditeSketch(
            ElementId elementId,
            ElementId sketchId,
            IList<CurveLoop> curveLoops,
            out bool shouldRecreateElement)
        {
            shouldRecreateElement = false;
            try
            {
                // The cast assumes sketchId refers to a Sketch. Anything else throws and is
                // reported by the general catch.
                var sketch = (Sketch)_doc.GetElement(sketchId);
                var sketchPlane = sketch.SketchPlane.GetPlane();
                // Only the first loop defines the source plane. All loops share the translation
                // computed from it.
                var planeFromSource = curveLoops.First().GetPlane();
                var translationTransform = CalculateTranslation(planeFromSource, sketchPlane);
                // The scope must be started before the Transaction is opened. Revit only allows
                // sketch members to change inside an active SketchEditScope.
                using (var sketchEditScope = new SketchEditScope(_doc, "Cut wall sketch"))
                {
                    sketchEditScope.Start(sketch.Id);

                    using (var t = new Transaction(_doc, "Modify sketch"))
                    {
                        // Failures in this transaction go to the shared FailureProcessor with
                        // modal handling forced, and are cleared if the transaction rolls back.
                        var failureOptions = t.GetFailureHandlingOptions();
                        failureOptions.SetFailuresPreprocessor(FailureProcessor.Instance);
                        failureOptions.SetForcedModalHandling(true);
                        failureOptions.SetClearAfterRollback(true);
                        t.SetFailureHandlingOptions(failureOptions);
                        t.Start();

                        // Existing sketch curves are deleted before the new ones are added, so the
                        // new curves are never caught by this loop. Each profile curve's Reference
                        // points at the model curve element that owns it.
                        foreach (
                            var curve in
                            sketch
                                .Profile
                                .OfType<CurveArray>()
                                .SelectMany(ca => ca.OfType<Curve>()))
                        {
                            _doc.Delete(curve.Reference.ElementId);
                        }

                        List<Curve> newTransformedCurves = new List<Curve>();

                        foreach (var cv in curveLoops)
                        {
                            foreach (var item in cv)
                            {
                                // The transform is a pure translation, so shapes and lengths are
                                // kept and only the position moves onto the sketch plane.
                                var transformedCurve = item.CreateTransformed(translationTransform);
                                newTransformedCurves.Add(transformedCurve);
                            }
                        }

                        foreach (var @new in newTransformedCurves)
                        {
                            // Creating model curves on the sketch's own SketchPlane is what makes
                            // them members of the sketch being edited.
                            _doc.Create.NewModelCurve(@new, sketch.SketchPlane);
                        }

                        // A failed commit is reported and the method returns before the scope is
                        // committed.
                        if (t.Commit() != TransactionStatus.Committed)
                        {
                            _resultService.Add(Language.GetItem("msg22"), elementId.ToString(), ResultItemType.Error);
                            return false;
                        }
                    }

                    // Warnings raised when the edited sketch is finished are handed to
                    // WarningSwallower.
                    sketchEditScope.Commit(new WarningSwallower());
                }

                return true;
            }
            catch (ModificationForbiddenException)
            {
                // Dependent research
                // https://forums.autodesk.com/t5/revit-api-forum/sketcheditscope-error-when-modifying-sketch-after-using/m-p/7879919#M34347
                shouldRecreateElement = true;
                // No result entry is added here. The caller decides what to do through
                // shouldRecreateElement.
                return false;
            }
            catch
            {
                // Any other exception, from Revit or from an empty or non-planar loop list, ends
                // up here as msg22 for the element.
                _resultService.Add(Language.GetItem("msg22"), elementId.ToString(), ResultItemType.Error);
                return false;
            }
        }

        /// <summary>
        /// Requires at least two wrappers. Index 0 is the key wall whose profile is copied, and
        /// indices 1 and onward are the walls to edit.
        /// </summary>
        private void ProcessEditSketchFinishingWalls(IList<WallWrapper> finishingWallWrappers)
        {
            // Может произойти такое если несколько стен с отделкой имеют одну базовую стену
            if (finishingWallWrappers[1].Wall.IsValidObject == false)
                return;

            /*
             * При поиске это была ключевая стена
             */
            var keyWallWrapper = finishingWallWrappers.First();

            // Both values come from one of the two branches below and are reused unchanged for
            // every target wall.
            Plane planeFromSource;
            List<List<Curve>> sketchProfileFromSource;

            // Only the second wrapper is checked, and the result applies to every following
            // wrapper. If it already has a sketch, none of them get a new one.
            bool isSketchProfileCreated = finishingWallWrappers[1].GetSketchId() != ElementId.InvalidElementId;

            // A linked key wall with a straight curve takes its profile from the solid face lying
            // on its boundary line. Any other key wall uses a copy of its own sketch profile.
            if (keyWallWrapper.IsFromLink && keyWallWrapper.Curve is Line)
            {
                // For stacked walls, the face is searched on the union of the member solids,
                // skipping members without a solid, so one face spans the whole stack.
                var wallFace = keyWallWrapper.StackedWallMembers.Any()
                    ? FindFaceByBoundaryLine(
                        GeometryUtils.GetUnionSolid(
                            finishingWallWrappers.First()
                                .StackedWallMembers.Select(w => w.Solid)
                                .Where(s => s != null)
                                .ToList(),
                            false),
                        keyWallWrapper.BoundaryCurve)
                    : FindFaceByBoundaryLine(keyWallWrapper.Solid, keyWallWrapper.BoundaryCurve);

                // No matching face means no source profile, so the whole group is left untouched.
                if (wallFace is null)
                    return;

                // Each face edge loop becomes one profile loop. The outer boundary and any
                // openings are all kept.
                var curveLoops = wallFace.GetEdgesAsCurveLoops();

                // A single rectangular loop is the same as a plain wall outline, so there is
                // nothing to copy and the group is skipped.
                if (curveLoops.Count == 1 && curveLoops.First().IsRectangular(wallFace.GetPlane()))
                    return;
                
                sketchProfileFromSource = curveLoops
                    .Select(loop => loop.ToList())
                    .ToList();

                // The plane's normal and origin come from the face, so CalculateTranslation later
                // moves the curves from the face onto each target sketch plane.
                planeFromSource = Plane.CreateByNormalAndOrigin(wallFace.FaceNormal, wallFace.Origin);
            }
            else
            {
                // An empty copied profile means the key wall has no sketch to transfer, so the
                // group is skipped.
                sketchProfileFromSource = keyWallWrapper.GetCopySketchProfile();

                if (sketchProfileFromSource.Any() == false)
                    return;

                // Sketch for first wall is already exists, because was copied
                var sketch = (Sketch)_doc.GetElement(keyWallWrapper.GetSketchId());
                // The copied curves lie on this plane, which is used as the source of the
                // translation to each target.
                planeFromSource = sketch.SketchPlane.GetPlane();
            }

            foreach (var stackedElement in finishingWallWrappers.Skip(1))
            {
                if (isSketchProfileCreated == false)
                {
                    // A sketch must exist before EditSketch reads targetWall.GetSketchId. It is
                    // created in its own committed transaction first.
                    CreateProfileSketch(stackedElement.Wall);
                }

                // The same profile list is passed to every target. For linked sources EditSketch
                // sorts it in place, so later targets get the already sorted list.
                EditSketch(stackedElement, keyWallWrapper.IsFromLink, sketchProfileFromSource, planeFromSource);
            }
        }

        /// <summary>
        /// Moves the source loops onto the target's sketch plane. Each curve is then clipped
        /// between the target's minimum and maximum Z, and between two planes across the wall's
        /// ends. New segments are added where cuts left gaps, and the result replaces the sketch's
        /// curves. Any error, including a non-line curve that needs cutting, is reported as msg17
        /// for the target wall.
        /// </summary>
        private void EditSketch(
            WallWrapper targetWall,
            bool isFromLink,
            List<List<Curve>> sourceSketchProfile,
            Plane sourcePlane)
        {
            double lineParameter = 0;

            try
            {
                if (isFromLink)
                {
                    // Sorts loops by total curve length, longest first. The longest loop, normally
                    // the outer boundary, then gets the extra end handling that only runs for the
                    // first loop.
                    sourceSketchProfile.Sort((a, b) => b.Sum(c => c.Length).CompareTo(a.Sum(c => c.Length)));
                }

                var targetSketch = (Sketch)_doc.GetElement(targetWall.GetSketchId());
                var targetSketchPlane = targetSketch.SketchPlane.GetPlane();
                // The translation moves source points straight onto the target sketch plane, so
                // every curve below is compared in the target's coordinates.
                var translation = CalculateTranslation(sourcePlane, targetSketchPlane);
                var maxZPlane = GeometryHelper.GetPlane(targetWall.GetMaxZ());
                var minZPlane = GeometryHelper.GetPlane(targetWall.GetMinZ());
                // These two heights bound the kept part of the profile. Curves are cut to the band
                // minZ..maxZ.
                double maxZ = maxZPlane.Origin.Z;
                double minZ = minZPlane.Origin.Z;
                var sketch = (Sketch)_doc.GetElement(targetWall.GetSketchId());

                var startPoint = targetWall.Curve.GetEndPoint(0);
                var endPoint = targetWall.Curve.GetEndPoint(1);
                // Direction of the chord from the wall curve's start to its end. Only the
                // endpoints are used, so an arc wall is treated by its chord.
                var axis = (endPoint - startPoint).Normalize();
                // The two planes face each other along the axis, one at each wall end. Together
                // they mark the wall's length, and the IsInside tests below keep material between
                // them.
                var startPlane = Plane.CreateByNormalAndOrigin(axis, startPoint);
                var endPlane = Plane.CreateByNormalAndOrigin(-axis, endPoint);

                using (var sketchEditScope = new SketchEditScope(_doc, "Cut wall sketch"))
                {
                    sketchEditScope.Start(sketch.Id);

                    using (var t = new Transaction(_doc, "Modify sketch"))
                    {
                        var failureOptions = t.GetFailureHandlingOptions();
                        failureOptions.SetFailuresPreprocessor(FailureProcessor.Instance);
                        failureOptions.SetForcedModalHandling(true);
                        failureOptions.SetClearAfterRollback(true);
                        t.SetFailureHandlingOptions(failureOptions);
                        t.Start();

                        foreach (
                            var curve in 
                            sketch
                                .Profile
                                .OfType<CurveArray>()
                                .SelectMany(ca => ca.OfType<Curve>()))
                        {
                            _doc.Delete(curve.Reference.ElementId);
                        }

                        // Marks the first loop after sorting, the only one that gets the
                        // linked-wall end correction.
                        bool isFirst = true;

                        // the list of final profile curves
                        var sketchProfileCurvesList = new List<Curve>();

                        #region Processing up and down

                        // Each loop is clipped on its own. The closing segments made from its cut
                        // points are built only from that loop's own points.
                        foreach (var profile in sourceSketchProfile)
                        {
                            // Cut points on the end planes. The start plane's points go into
                            // lowerPointsList and the end plane's into upperPointsList.
                            var upperPointsList = new List<XYZ>();
                            var lowerPointsList = new List<XYZ>();
                            // Despite its name, this collects every curve that survives the height
                            // clipping, plus the new caps along minZ and maxZ.
                            var upperCurves = new List<Curve>();
                            var upperUpPoints = new List<XYZ>();
                            var lowerLowPoints = new List<XYZ>();

                            foreach (var profileCurve in profile)
                            {
                                var cutCurve = profileCurve.CreateTransformed(translation);
                                var point1 = cutCurve.GetEndPoint(0);
                                var point2 = cutCurve.GetEndPoint(1);

                                // Example: with minZ 0 and maxZ 10, a segment from Z 12 to Z 15 is
                                // dropped entirely.
                                if (point1.Z > maxZ && point2.Z > maxZ || point1.Z < minZ && point2.Z < minZ)
                                {
                                    // if both points are above Z or below Z, then the segment falls into the cut, therefore it is not placed in the contour
                                    continue;
                                }

                                if (point1.Z <= maxZ && point2.Z <= maxZ && point1.Z >= minZ && point2.Z >= minZ)
                                {
                                    // if both points are between the lower and the upper Z, then the segment is inside the contour, it is not cut and placed in the contour
                                    upperCurves.Add(cutCurve);
                                    continue;
                                }

                                // the current line of the section
                                if (!(cutCurve is Line line))
                                {
                                    throw new InvalidOperationException("Cannot process not line sketch curve");
                                }

                                // A crossing counts only when the in-range endpoint is more than
                                // 0.0001 from maxZ. A segment that just touches maxZ is not split.
                                // Example: from Z 12 to Z 8 with maxZ 10 gives a cut point at Z
                                // 10, and the line becomes Z 8 to Z 10.
                                if (point1.Z > maxZ && Math.Abs(maxZ - point2.Z) > 0.0001 
                                    || point2.Z > maxZ && Math.Abs(point1.Z - maxZ) > 0.0001)
                                {
                                    var up = GeometryUtils.GetLinePlaneIntersection(line, maxZPlane, out lineParameter);

                                    // Each cut point on the top is saved so gaps along the top
                                    // edge can be closed later.
                                    upperUpPoints.Add(up);
                                    line = Line.CreateBound(point1.Z < maxZ ? point1 : point2, up);
                                }

                                // Endpoints are read again because the line may have just been
                                // shortened at the top. The bottom test must use the trimmed line.
                                point1 = line.GetEndPoint(0);
                                point2 = line.GetEndPoint(1);

                                // The same rule as at the top. The endpoint that is not below minZ
                                // is kept, and the point at minZ is saved for the bottom cap.
                                if (point1.Z < minZ && Math.Abs(minZ - point2.Z) > 0.0001
                                    || point2.Z < minZ && Math.Abs(minZ - point1.Z) > 0.0001)
                                {
                                    var low = GeometryUtils.GetLinePlaneIntersection(line, minZPlane, out lineParameter);

                                    lowerLowPoints.Add(low);
                                    line = Line.CreateBound(point1.Z > minZ ? point1 : point2, low);
                                }

                                upperCurves.Add(line);
                            }

                            // After sorting along the wall axis, neighbouring cut points pair up
                            // as the two ends of one gap. Pairs are (0,1), (2,3) and so on, and an
                            // odd last point gets no segment.
                            upperUpPoints = GeometryHelper.SortAlongAxis(upperUpPoints, axis);

                            for (var i = 1; i < upperUpPoints.Count; i += 2)
                            {
                                if (upperUpPoints[i - 1].DistanceTo(upperUpPoints[i]) < _shortCurveTolerance)
                                {
                                    continue;
                                }

                                upperCurves.Add(Line.CreateBound(upperUpPoints[i - 1], upperUpPoints[i]));
                            }

                            lowerLowPoints = GeometryHelper.SortAlongAxis(lowerLowPoints, axis);

                            // Bottom cut points are paired the same way to close gaps along minZ.
                            for (var i = 1; i < lowerLowPoints.Count; i += 2)
                            {
                                if (lowerLowPoints[i - 1].DistanceTo(lowerLowPoints[i]) < _shortCurveTolerance)
                                {
                                    continue;
                                }

                                upperCurves.Add(Line.CreateBound(lowerLowPoints[i - 1], lowerLowPoints[i]));
                            }

                            #region Processing start and end

                            foreach (var upperCurve in upperCurves)
                            {
                                var upperPoint1 = upperCurve.GetEndPoint(0);
                                var upperPoint2 = upperCurve.GetEndPoint(1);

                                // A curve is dropped when both of its endpoints fail the IsInside
                                // test for the same end plane.
                                if (!GeometryHelper.IsInside(upperPoint1, startPlane) && !GeometryHelper.IsInside(upperPoint2, startPlane)
                                    || (!GeometryHelper.IsInside(upperPoint1, endPlane) && !GeometryHelper.IsInside(upperPoint2, endPlane)))
                                {
                                    continue;
                                }

                                // Curves that pass both end-plane tests at both endpoints are kept
                                // unchanged.
                                if (GeometryHelper.IsInside(upperPoint1, startPlane) && GeometryHelper.IsInside(upperPoint1, endPlane)
                                                                     && GeometryHelper.IsInside(upperPoint2, startPlane) &&
                                                                     GeometryHelper.IsInside(upperPoint2, endPlane))
                                {
                                    sketchProfileCurvesList.Add(upperCurve);
                                    continue;
                                }

                                // Only lines can be trimmed at an end plane. Any other curve here
                                // aborts the wall.
                                if (!(upperCurve is Line upperLine))
                                {
                                    throw new InvalidOperationException("Cannot process not line sketch curve");
                                }

                                // Trims at the start plane, keeping the endpoint that passes the
                                // test. The cut point is saved so start-side gaps can be closed in
                                // pairs.
                                if (!GeometryHelper.IsInside(upperPoint1, startPlane) || !GeometryHelper.IsInside(upperPoint2, startPlane))
                                {
                                    var start = GeometryUtils.GetLinePlaneIntersection(upperLine, startPlane, out lineParameter);
                                    lowerPointsList.Add(start);

                                    upperLine = !GeometryHelper.IsInside(upperPoint1, startPlane)
                                        ? Line.CreateBound(upperPoint2, start)
                                        : Line.CreateBound(upperPoint1, start);
                                }

                                // Endpoints are read again so the end-plane test uses the line
                                // already trimmed at the start.
                                upperPoint1 = upperLine.GetEndPoint(0);
                                upperPoint2 = upperLine.GetEndPoint(1);

                                // The same trimming at the end plane, with the cut point saved in
                                // upperPointsList.
                                if (!GeometryHelper.IsInside(upperPoint1, endPlane) || !GeometryHelper.IsInside(upperPoint2, endPlane))
                                {
                                    var end = GeometryUtils.GetLinePlaneIntersection(upperLine, endPlane, out lineParameter);
                                    upperPointsList.Add(end);

                                    upperLine = !GeometryHelper.IsInside(upperPoint1, endPlane) ? Line.CreateBound(upperPoint2, end) : Line.CreateBound(upperPoint1, end);
                                }

                                sketchProfileCurvesList.Add(upperLine);
                            }

                            // Closes the gaps on the start plane from cut points taken two at a
                            // time in the order they were added. They are not sorted, unlike the
                            // height caps.
                            for (var i = 1; i < lowerPointsList.Count; i += 2)
                            {
                                if (lowerPointsList[i - 1].DistanceTo(lowerPointsList[i]) < _shortCurveTolerance)
                                {
                                    continue;
                                }

                                sketchProfileCurvesList.Add(Line.CreateBound(lowerPointsList[i - 1], lowerPointsList[i]));
                            }

                            // Closes the gaps on the end plane the same way.
                            for (var i = 1; i < upperPointsList.Count; i += 2)
                            {
                                if (upperPointsList[i - 1].DistanceTo(upperPointsList[i]) < _shortCurveTolerance)
                                {
                                    continue;
                                }

                                sketchProfileCurvesList.Add(Line.CreateBound(upperPointsList[i - 1], upperPointsList[i]));
                            }

                            // Extra pass for the first, longest loop of a linked source. The
                            // profile line that GeometryHelper picks near each end plane is
                            // removed. Each line connected to it is cut back to the end plane and
                            // kept from the cut point to its farther endpoint, and the new cut
                            // points are joined in pairs.
                            if (isFromLink && isFirst)
                            {
                                var sketchLines = sketchProfileCurvesList.OfType<Line>().ToList();
                                // The point lists are reused here. They are cleared so that only
                                // the cut points from this pass are paired below.
                                lowerPointsList.Clear();
                                upperPointsList.Clear();

                                if (GeometryHelper.TryGetClosestParallelLine(startPlane, sketchLines, out var closestLineToStart))
                                {
                                    foreach (var line in GeometryHelper.GetConnectedLines(closestLineToStart, sketchLines))
                                    {
                                        var int2 = GeometryUtils.GetLinePlaneIntersection(line, startPlane, out lineParameter);
                                        // The segment runs from the cut point to whichever
                                        // endpoint is farther from it, so the part beyond the end
                                        // plane is dropped.
                                        var l1 = Line.CreateBound(int2,
                                            line.GetEndPoint(0).DistanceTo(int2) >
                                            line.GetEndPoint(1).DistanceTo(int2)
                                                ? line.GetEndPoint(0)
                                                : line.GetEndPoint(1));
                                        lowerPointsList.Add(int2);

                                        // Both the connected line and the chosen closest line are
                                        // removed. The closest line's removal repeats on every
                                        // pass, which has no effect after the first.
                                        sketchProfileCurvesList.Remove(line);
                                        sketchProfileCurvesList.Remove(closestLineToStart);
                                        sketchProfileCurvesList.Add(l1);
                                    }

                                }

                                // The list is read again so the end-plane search sees the lines
                                // already replaced at the start plane.
                                sketchLines = sketchProfileCurvesList.OfType<Line>().ToList();

                                if (GeometryHelper.TryGetClosestParallelLine(endPlane, sketchLines, out closestLineToStart))
                                {
                                    foreach (var line in GeometryHelper.GetConnectedLines(closestLineToStart, sketchLines))
                                    {
                                        var int2 = GeometryUtils.GetLinePlaneIntersection(line, endPlane, out lineParameter);
                                        var l1 = Line.CreateBound(int2,
                                            line.GetEndPoint(0).DistanceTo(int2) >
                                            line.GetEndPoint(1).DistanceTo(int2)
                                                ? line.GetEndPoint(0)
                                                : line.GetEndPoint(1));
                                        upperPointsList.Add(int2);

                                        sketchProfileCurvesList.Remove(line);
                                        sketchProfileCurvesList.Remove(closestLineToStart);
                                        sketchProfileCurvesList.Add(l1);
                                    }
                                }

                                // Joins the new start-plane cut points in pairs, skipping pairs
                                // closer than the short-curve tolerance.
                                for (var i = 1; i < lowerPointsList.Count; i += 2)
                                {
                                    if (lowerPointsList[i - 1].DistanceTo(lowerPointsList[i]) < _shortCurveTolerance)
                                    {
                                        continue;
                                    }

                                    sketchProfileCurvesList.Add(Line.CreateBound(lowerPointsList[i - 1], lowerPointsList[i]));
                                }

                                for (var i = 1; i < upperPointsList.Count; i += 2)
                                {
                                    if (upperPointsList[i - 1].DistanceTo(upperPointsList[i]) < _shortCurveTolerance)
                                    {
                                        continue;
                                    }

                                    sketchProfileCurvesList.Add(Line.CreateBound(upperPointsList[i - 1], upperPointsList[i]));
                                }
                            }

                            isFirst = false;

                            #endregion
                        }

                        #endregion

                        // A linked-source profile that fails the wall-profile check is discarded.
                        // The transaction is rolled back and the scope cancelled, so the sketch
                        // keeps its old curves.
                        if (isFromLink && !sketchProfileCurvesList.IsValidWallProfile())
                        {
                            t.RollBack();
                            sketchEditScope.Cancel();
                            _resultService.Add(Language.GetItem("msg17"), targetWall.Id.ToString(), ResultItemType.Error);
                            return;
                        }

                        if (isFromLink)
                        {
                            // Only linked-source profiles go through BreakOverlappingLines before
                            // the model curves are created.
                            sketchProfileCurvesList = sketchProfileCurvesList.BreakOverlappingLines();
                        }

                        foreach (var curve in sketchProfileCurvesList)
                        {
                            _doc.Create.NewModelCurve(curve, sketch.SketchPlane);
                        }

                        // A failed commit is reported as msg17. The sketch edit scope is then
                        // still committed below.
                        if (t.Commit() != TransactionStatus.Committed)
                        {
                            _resultService.Add(Language.GetItem("msg17"), targetWall.Id.ToString(), ResultItemType.Error);
                        }

                    }

                    sketchEditScope.Commit(new WarningSwallower());
                }
            }
            catch
            {

                // Any exception from the clipping, from Revit or from the helpers is reported as
                // msg17 for this wall. Other walls in the group are still processed.
                _resultService.Add(Language.GetItem("msg17"), targetWall.Id.ToString(), ResultItemType.Error);
            }
        }

        /// <summary>
        /// Wraps Wall.CreateProfileSketch in a transaction of its own. The commit status is not
        /// checked.
        /// </summary>
        private void CreateProfileSketch(Wall wall)
        {
            using (var t = new Transaction(_doc, "Create sketch"))
            {
                t.Start();
                wall.CreateProfileSketch();
                t.Commit();
            }
        }

        /// <summary>
        /// The translation vector runs from the source plane's origin to its projection on the
        /// target plane. If ProjectOnto returns the orthogonal projection, the move is along the
        /// target's normal only. Example: a target plane through x = 5 with normal along X and a
        /// source origin (2,3,4) give the translation (3,0,0).
        /// </summary>
        private Transform CalculateTranslation(Plane sourcePlane, Plane targetPlane)
        {
            var sourceSketchOrigin = sourcePlane.Origin;
            return Transform.CreateTranslation(GeometryUtils.ProjectOnto(targetPlane, sourcePlane.Origin).Subtract(sourceSketchOrigin));
        }

        /// <summary>
        /// Returns the first planar, non-horizontal face of the solid whose plane holds the
        /// boundary line's start point. Returns null for a null solid or when no face matches.
        /// </summary>
        private static PlanarFace FindFaceByBoundaryLine(Solid wallSolid, Curve boundaryLine)
        {
            if (wallSolid is null)
                return null;

            foreach (PlanarFace face in wallSolid.Faces.OfType<PlanarFace>())
            {
                var faceNormal = face.FaceNormal;
                // Faces whose normal is parallel to Z are the wall's top and bottom, which cannot
                // hold the vertical profile, so they are skipped.
                if (GeometryUtils.IsParallelTo(faceNormal, XYZ.BasisZ, 1e-09))
                    continue;

                var facePlane = Plane.CreateByNormalAndOrigin(faceNormal, face.Origin);
                // Only the boundary's start point is tested. A projection that moves it less than
                // 0.0001 means the point lies on this face's plane.
                var projectedFacePoint = GeometryUtils.ProjectOnto(facePlane, boundaryLine.GetEndPoint(0));

                // Допуск здесь важен, иначе может быть найдена не та грань
                if (projectedFacePoint != null && projectedFacePoint.DistanceTo(boundaryLine.GetEndPoint(0)) < 0.0001)
                {
                    return face;
                }
            }

            // Null makes ProcessEditSketchFinishingWalls skip the whole group.
            return null;
        }

    }
}

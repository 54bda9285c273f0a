/*
 * Works out which neighbouring walls, columns, floors and other beams touch a single beam in a
 * Revit model. It does this by probing with short helper lines and checking where they enter and
 * leave each element's solid. FindRelations runs three passes in a fixed order: contacts beyond
 * each end of the centroid line (beams, walls, columns), supports meeting the beam's underside
 * (walls, columns), then floors resting on its top. Results accumulate in this object's properties
 * and lists, which GetAllRelativeElementsForSpans reads back. Lengths are in Revit internal feet,
 * so each 0.01 tolerance is about 3 mm.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using elraBex.Models.RelativeElements;
using Reinforcement.Common.Utils;
using RenbeRia.Utils;
using ModPlusAPI.Windows;
using static Autodesk.Revit.DB.Line;

namespace elraBex.Models
{
    public class AdvancedBeamRelations
    {
        /// <summary>
        /// The beam whose relations are collected; every probe line is built from its centroid
        /// line, profile or solid.
        /// </summary>
        private readonly AdvancedBeam _advancedBeam;

        /// <summary>
        /// All four lists start empty here so the finders can add to them and callers never see
        /// null; the eight end properties stay null until a match is found.
        /// </summary>
        public AdvancedBeamRelations(AdvancedBeam advancedBeam)
        {
            _advancedBeam = advancedBeam;
            UpperFloors = new List<RelativeFloor>();
            LowerColumns = new List<RelativeColumn>();
            LowerTransverseWalls = new List<RelativeWall>();
            LowerLongitudinalWalls = new List<RelativeWall>();
        }

        public RelativeWall StartWall { get; private set; }

        public RelativeColumn StartColumn { get; private set; }

        public AdvancedBeam StartBeam { get; private set; }

        /// <summary>
        /// Set instead of StartBeam when the touching beam is perpendicular; one pass sets at most
        /// one of the two because the start search stops at its first match.
        /// </summary>
        public AdvancedBeam StartPerpendicularBeam { get; private set; }

        public RelativeWall EndWall { get; private set; }

        public RelativeColumn EndColumn { get; private set; }

        public AdvancedBeam EndBeam { get; private set; }

        /// <summary>
        /// Counterpart of StartPerpendicularBeam for the end, exclusive with EndBeam within one
        /// pass.
        /// </summary>
        public AdvancedBeam EndPerpendicularBeam { get; private set; }

        public List<RelativeFloor> UpperFloors { get; }

        /// <summary>
        /// Lower walls whose location line is not parallel to the beam, which includes oblique
        /// walls as well as square ones.
        /// </summary>
        public List<RelativeWall> LowerTransverseWalls { get; }

        public List<RelativeWall> LowerLongitudinalWalls { get; }

        public List<RelativeColumn> LowerColumns { get; }

        /// <summary>
        /// Any stops at the first non-null element, so the lists are not enumerated in full.
        /// </summary>
        public bool HasRelationsForSpans => GetAllRelativeElementsForSpans().Any();

        /// <summary>
        /// The lists are only ever appended to, so calling this twice on the same object adds each
        /// found element again, while end properties keep earlier values unless a new match
        /// overwrites them.
        /// </summary>
        public void FindRelations(
            IList<RelativeWall> walls,
            IList<RelativeColumn> columns,
            IList<RelativeFloor> floors,
            IList<AdvancedBeam> beams)
        {
            // An exception in any pass is shown to the user and swallowed, so results from earlier
            // passes are kept and later passes are skipped.
            try
            {
                FindEndRelations(
                    beams, FindEndRelationsToBeams,
                    walls, FindEndRelationsToWalls,
                    columns, FindEndRelationsToColumns);

                FindRelationsToLowerElements(
                    walls, FindRelationsToLowerWalls,
                    columns, FindRelationsToLowerColumns);

                FindRelationsToUpperFloors(floors);
            }
            catch (Exception exception)
            {
                ExceptionBox.ShowInExceptionBox(exception);
            }
        }

        /// <summary>
        /// Yields in a fixed order (start column, start wall, end column, end wall, then lower
        /// columns, lower longitudinal walls and lower transverse walls), skipping nulls; beams and
        /// upper floors are not included.
        /// </summary>
        public IEnumerable<BaseRelativeElement> GetAllRelativeElementsForSpans()
        {
            if (StartColumn != null) yield return StartColumn;

            if (StartWall != null) yield return StartWall;

            if (EndColumn != null) yield return EndColumn;

            if (EndWall != null) yield return EndWall;

            foreach (var column in LowerColumns.Where(c => c != null))
            {
                yield return column;
            }

            foreach (var wall in LowerLongitudinalWalls.Where(w => w != null))
            {
                yield return wall;
            }

            foreach (var wall in LowerTransverseWalls.Where(w => w != null))
            {
                yield return wall;
            }
        }

        // поиск связей к нижерасположенным конструкциям
        private void FindRelationsToLowerElements(
            IEnumerable<RelativeWall> walls,
            Action<IEnumerable<RelativeWall>, List<Tuple<Line, XYZ>>> processWallsAction,
            IEnumerable<RelativeColumn> columns,
            Action<IEnumerable<RelativeColumn>, List<Tuple<Line, XYZ>>> processColumnsAction)
        {
            // Sample points along the centroid line at a 100 mm step, finer than the 1000 mm step
            // used for floors.
            var divide = _advancedBeam
                .Geometry.LongitudinalCentroidLine
                .Divide(100.0.MmToFt());

            var helpLines = new List<Tuple<Line, XYZ>>();
            // Probe half-length is 1.1 times the longest profile edge; for example, a 300×600 mm
            // section gives 660 mm above and below each point, so the vertical probe spans the
            // whole beam depth.
            var maxLength = _advancedBeam
                .Geometry.RectangularProfile.Rectangle
                .Select(c => c.Length).Max() * 1.1;
            foreach (var xyz in divide)
            {
                var line = CreateBound(xyz - XYZ.BasisZ * maxLength, xyz + XYZ.BasisZ * maxLength);
                // Points where the vertical probe has no segment inside the beam solid get no
                // probe.
                var helpLine = _advancedBeam.Geometry.Solid.GetInsideLine(line);
                if (helpLine == null)
                    continue;

                var p1 = helpLine.GetEndPoint(0);
                var p2 = helpLine.GetEndPoint(1);
                // Keeps the full probe with the lower end of its in-beam segment, the beam's
                // underside at that point, which the wall and column finders compare against.
                helpLines.Add(new Tuple<Line, XYZ>(line, p1.Z < p2.Z ? p1 : p2));
            }

            processWallsAction(walls, helpLines);
            processColumnsAction(columns, helpLines);
        }

        private void FindRelationsToLowerWalls(IEnumerable<RelativeWall> walls, List<Tuple<Line, XYZ>> helpLines)
        {
            const double tol = 0.01;

            var beamLine = _advancedBeam.Geometry.LongitudinalCentroidLine;
            Line wallLocationLine;
            foreach (var relativeWall in walls)
            {
                // Only walls whose location curve is a straight Line take part; any other location
                // or curve type is skipped.
                if (!(relativeWall.Element.Location is LocationCurve lc) ||
                    !((wallLocationLine = lc.Curve as Line) != null))
                    continue;

                // The parallel test decides the list before either contact test runs.
                var collection = wallLocationLine.IsParallelTo(beamLine) ? LowerLongitudinalWalls : LowerTransverseWalls;
                // First test: if the beam's centroid line crosses the wall solid and both ends of
                // that inside segment pass IsPointBelongs for the beam line, the wall is counted
                // without probing.
                var insideLine = relativeWall.Solid.GetInsideLine(beamLine);
                if (insideLine != null
                    && beamLine.IsPointBelongs(insideLine.GetEndPoint(0))
                    && beamLine.IsPointBelongs(insideLine.GetEndPoint(1)))
                {
                    collection.Add(relativeWall);
                }
                else
                {
                    // Otherwise each vertical probe is cut by the wall solid; the wall counts when
                    // the top of that cut lies within tol of the beam's underside, and break keeps
                    // it from being added twice.
                    foreach (var (line, p2) in helpLines)
                    {
                        var inLine = relativeWall.Solid.GetInsideLine(line);
                        if (inLine == null)
                            continue;

                        var p3 = inLine.GetEndPoint(0);
                        var p4 = inLine.GetEndPoint(1);
                        var up = p3.Z > p4.Z ? p3 : p4;
                        if (Math.Abs(p2.DistanceTo(up)) < tol)
                        {
                            collection.Add(relativeWall);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same two tests as for walls, without the location-line check or the parallel/transverse
        /// split.
        /// </summary>
        private void FindRelationsToLowerColumns(IEnumerable<RelativeColumn> columns, List<Tuple<Line, XYZ>> helpLines)
        {
            const double tol = 0.01;

            var beamLine = _advancedBeam.Geometry.LongitudinalCentroidLine;
            foreach (var relativeColumn in columns)
            {
                var insideLine = relativeColumn.Solid.GetInsideLine(beamLine);
                if (insideLine != null
                    && beamLine.IsPointBelongs(insideLine.GetEndPoint(0))
                    && beamLine.IsPointBelongs(insideLine.GetEndPoint(1)))
                {
                    LowerColumns.Add(relativeColumn);
                }
                else
                {
                    foreach (var (line, p2) in helpLines)
                    {
                        var inLine = relativeColumn.Solid.GetInsideLine(line);
                        if (inLine == null)
                            continue;

                        var p3 = inLine.GetEndPoint(0);
                        var p4 = inLine.GetEndPoint(1);
                        var up = p3.Z > p4.Z ? p3 : p4;
                        if (Math.Abs(p2.DistanceTo(up)) < tol)
                        {
                            LowerColumns.Add(relativeColumn);
                            break;
                        }
                    }
                }
            }
        }

        private void FindRelationsToUpperFloors(IEnumerable<RelativeFloor> floors)
        {
            const double tol = 0.01;

            // Floors are probed every 1000 mm, and each probe keeps the upper end of its in-beam
            // segment, the beam's top face.
            var divide = _advancedBeam
                .Geometry.LongitudinalCentroidLine
                .Divide(1000.0.MmToFt());

            var helpLines = new List<Tuple<Line, XYZ>>();
            var maxLength = _advancedBeam
                                .Geometry.RectangularProfile.Rectangle
                                .Select(c => c.Length).Max()
                            * 1.1;
            foreach (var xyz in divide)
            {
                var line = CreateBound(xyz - XYZ.BasisZ * maxLength, xyz + XYZ.BasisZ * maxLength);
                var helpLine = _advancedBeam.Geometry.Solid.GetInsideLine(line);
                if (helpLine == null)
                    continue;

                var p1 = helpLine.GetEndPoint(0);
                var p2 = helpLine.GetEndPoint(1);
                helpLines.Add(new Tuple<Line, XYZ>(line, p2.Z > p1.Z ? p2 : p1));
            }

            foreach (var floor in floors)
            {
                foreach (var (line, p2) in helpLines)
                {
                    var inLine = floor.Solid.GetInsideLine(line);
                    if (inLine == null)
                        continue;

                    var p3 = inLine.GetEndPoint(0);
                    var p4 = inLine.GetEndPoint(1);
                    // The floor's lowest point on the probe must meet the beam top within tol, so
                    // a floor resting on the beam matches and one whose underside sits lower than
                    // the beam top does not.
                    var up = p3.Z < p4.Z ? p3 : p4;
                    if (Math.Abs(p2.DistanceTo(up)) < tol)
                    {
                        UpperFloors.Add(floor);
                        break;
                    }
                }
            }
        }

        private void FindEndRelations(
            IEnumerable<AdvancedBeam> beams, 
            Action<IEnumerable<AdvancedBeam>, Line, XYZ, Line, XYZ> processBeamsAction,
            IEnumerable<RelativeWall> walls,
            Action<IEnumerable<RelativeWall>, Line, XYZ, Line, XYZ> processWallsAction,
            IEnumerable<RelativeColumn> columns,
            Action<IEnumerable<RelativeColumn>, Line, XYZ, Line, XYZ> processColumnsAction)
        {
            var longitudinalLine = _advancedBeam.Geometry.LongitudinalCentroidLine;
            var startP = longitudinalLine.GetEndPoint(0);
            var endP = longitudinalLine.GetEndPoint(1);
            // Probe segments 10 mm long lie just outside each end: the start one runs back from
            // the start point against the line's direction, the end one forward from the end
            // point, so only elements reaching an end can contain them.
            var startHelpLine = CreateBound(startP - longitudinalLine.Direction * 10.0.MmToFt(), startP);
            var endHelpLine = CreateBound(endP, endP + longitudinalLine.Direction * 10.0.MmToFt());

            // The three finders run in this order and each sets only its own properties, so one
            // end can have a beam, a wall and a column at once.
            processBeamsAction(beams, startHelpLine, startP, endHelpLine, endP);
            processWallsAction(walls, startHelpLine, startP, endHelpLine, endP);
            processColumnsAction(columns, startHelpLine, startP, endHelpLine, endP);
        }

        // поиск связей в начале и конце к балкам
        private void FindEndRelationsToBeams(IEnumerable<AdvancedBeam> beams,
            Line startHelpLine, XYZ startPoint, Line endHelpLine, XYZ endPoint)
        {
            const double tol = 0.01;

            var beamLine = _advancedBeam.Geometry.LongitudinalCentroidLine;
            var startActive = true;
            var endActive = true;
            foreach (var advancedBeam in beams)
            {
                // Once both ends have a match, the rest of the list is not examined; the first
                // matching beam in enumeration order wins.
                if (!startActive && !endActive)
                {
                    break;
                }

                // Skip the beam itself by element Id.
                if (_advancedBeam.Beam.Id == advancedBeam.Beam.Id)
                    continue;

                var isParallel = advancedBeam.Geometry.LongitudinalCentroidLine.IsParallelTo(beamLine);
                var isPerpendicular = advancedBeam.Geometry.LongitudinalCentroidLine.IsPerpendicularTo(beamLine);
                // Oblique beams are ignored; only parallel or perpendicular ones can be end
                // relations.
                if (!isParallel && !isPerpendicular)
                    continue;

                if (startActive)
                {
                    var insideLine = advancedBeam.Geometry.Solid.GetInsideLine(startHelpLine);

                    if (insideLine != null)
                    {
                        var nearestEnd = insideLine.GetNearestEndTo(startPoint);
                        // Example: beam starts at x = 0 running along +x, so the probe covers x
                        // from -10 mm to 0. A neighbour filling up to x = 0 gives a segment whose
                        // nearest end is 0 away, a match; one stopping at x = -5 mm leaves 5 mm ≈
                        // 0.016 ft, over tol, so no match.
                        if (Math.Abs(nearestEnd.DistanceTo(startPoint)) < tol)
                        {
                            if (isParallel)
                                StartBeam = advancedBeam;
                            else
                                StartPerpendicularBeam = advancedBeam;

                            startActive = false;
                            // continue stops the same beam from also being taken as the end
                            // relation in this iteration.
                            continue;
                        }
                    }
                }

                if (endActive)
                {
                    var insideLine = advancedBeam.Geometry.Solid.GetInsideLine(endHelpLine);
                    if (insideLine != null)
                    {
                        var nearestEnd = insideLine.GetNearestEndTo(endPoint);
                        if (Math.Abs(nearestEnd.DistanceTo(endPoint)) < tol)
                        {
                            if (isParallel)
                                EndBeam = advancedBeam;
                            else
                                EndPerpendicularBeam = advancedBeam;

                            endActive = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same first-match search as for beams, without the self or orientation checks; a wall
        /// matched at the start is not tried for the end.
        /// </summary>
        private void FindEndRelationsToWalls(IEnumerable<RelativeWall> walls, Line startHelpLine, XYZ startPoint,
            Line endHelpLine, XYZ endPoint)
        {
            const double tol = 0.01;

            var startActive = true;
            var endActive = true;
            foreach (var relativeWall in walls)
            {
                if (!startActive && !endActive)
                {
                    break;
                }

                if (startActive)
                {
                    var insideLine = relativeWall.Solid.GetInsideLine(startHelpLine);
                    if (insideLine != null)
                    {
                        var nearestEnd = insideLine.GetNearestEndTo(startPoint);
                        if (Math.Abs(nearestEnd.DistanceTo(startPoint)) < tol)
                        {
                            StartWall = relativeWall;
                            startActive = false;
                            continue;
                        }
                    }
                }

                if (endActive)
                {
                    var insideLine = relativeWall.Solid.GetInsideLine(endHelpLine);
                    if (insideLine != null)
                    {
                        var nearestEnd = insideLine.GetNearestEndTo(endPoint);
                        if (Math.Abs(nearestEnd.DistanceTo(endPoint)) < tol)
                        {
                            EndWall = relativeWall;
                            endActive = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same first-match search as for walls, filling StartColumn and EndColumn.
        /// </summary>
        private void FindEndRelationsToColumns(IEnumerable<RelativeColumn> columns,
            Line startHelpLine, XYZ startPoint, Line endHelpLine, XYZ endPoint)
        {
            const double tol = 0.01;

            var startActive = true;
            var endActive = true;
            foreach (var relativeColumn in columns)
            {
                if (!startActive && !endActive)
                {
                    break;
                }

                if (startActive)
                {
                    var insideLine = relativeColumn.Solid.GetInsideLine(startHelpLine);
                    if (insideLine != null)
                    {
                        var nearestEnd = insideLine.GetNearestEndTo(startPoint);
                        if (Math.Abs(nearestEnd.DistanceTo(startPoint)) < tol)
                        {
                            StartColumn = relativeColumn;
                            startActive = false;
                            continue;
                        }
                    }
                }

                if (endActive)
                {
                    var insideLine = relativeColumn.Solid.GetInsideLine(endHelpLine);
                    if (insideLine != null)
                    {
                        var nearestEnd = insideLine.GetNearestEndTo(endPoint);
                        if (Math.Abs(nearestEnd.DistanceTo(endPoint)) < tol)
                        {
                            EndColumn = relativeColumn;
                            endActive = false;
                        }
                    }
                }
            }
        }
    }
}

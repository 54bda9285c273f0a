/*
 * Finds, for one column, the plate, beams, floors and columns that touch it vertically. Each
 * search casts a vertical help line from the column top upward or from its bottom downward. It
 * then takes the part of that line lying inside a candidate's solid and accepts the candidate when
 * that part's near end is within 0.01 internal units (feet) of the column's reference point.
 * Elements already found in between are allowed for by subtracting their thickness or depth.
 * Because later searches subtract results of earlier ones, FindRelations runs them in a fixed
 * order, and matched columns get the reverse link written into their own relations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using RenbeRia.Utils;
using elmeVio.Models.RelativeElements;
using ModPlusAPI.Windows;

namespace elmeVio.Models
{
    public class AdvancedColumnRelations
    {
        /// <summary>
        /// The column whose neighbours are searched; column searches skip it by reference so it
        /// never matches itself.
        /// </summary>
        private readonly AdvancedColumn _advancedColumn;

        public AdvancedColumnRelations(AdvancedColumn advancedColumn)
        {
            _advancedColumn = advancedColumn;
        }

        /// <summary>
        /// Floor above the current column
        /// </summary>
        public RelativeFloor UpperFloor { get; private set; }

        /// <summary>
        /// Floor below the current column
        /// </summary>
        private RelativeFloor LowerFloor { get; set; }

        /// <summary>
        /// The beam above the current column and the length of the column axis inside it
        /// </summary>
        public Tuple<RelativeBeam, double> UpperBeam { get; private set; }

        /// <summary>
        /// The beam below the current column and the length of the column axis inside it
        /// </summary>
        public Tuple<RelativeBeam, double> LowerBeam { get; private set; }

        /// <summary>
        /// Foundation plate below the current column
        /// </summary>
        private RelativeFloor LowerPlate { get; set; }

        /// <summary>
        /// Upper column correspondingly to the current column
        /// </summary>
        public AdvancedColumn UpperColumn { get; private set; }

        /// <summary>
        /// Lower column correspondingly to the current column
        /// </summary>
        public AdvancedColumn LowerColumn { get; private set; }

        /// <summary>
        /// The order matters. The plate comes first because the lower beam and lower column
        /// subtract its thickness. The upper beam precedes floors because the upper floor distance
        /// subtracts the beam depth. Columns come last because they subtract floor, beam and plate
        /// sizes. An exception stops the remaining steps and is shown in an exception box, and
        /// properties set before it keep their values.
        /// </summary>
        public void FindRelations(
            IList<RelativeFloor> floors,
            IList<AdvancedColumn> columns,
            IList<RelativeBeam> beams)
        {
            try
            {
                FindRelationToPlate(floors);
                FindRelationToUpperBeam(beams);
                FindRelationToFloors(floors);
                FindRelationToLowerBeam(beams);
                FindRelationToColumns(columns);
            }
            catch (Exception exception)
            {
                ExceptionBox.ShowInExceptionBox(exception);
            }
        }

        /// <summary>
        /// With PlateJointsOnlyFromStructuralFoundation set, only LowerPlate is returned, even when
        /// null. Otherwise the plate is preferred and the lower floor is the fallback. The result
        /// may still be null when neither was found.
        /// </summary>
        public RelativeFloor GetLowerFloorOrPlate()
        {
            if (_advancedColumn.ReinforcementData.PlateJointsOnlyFromStructuralFoundation)
                return LowerPlate;
            return LowerPlate ?? LowerFloor;
        }

        /// <summary>
        /// Finds foundation slab lower than the current column in proximity
        /// </summary>
        /// <param name="floors">Все плиты</param>
        private void FindRelationToPlate(IEnumerable<RelativeFloor> floors)
        {
            // Only foundation plates take part; when there are none, LowerPlate is left untouched.
            var plates = floors.Where(f => f.IsFoundationPlate).ToList();
            if (plates.Any())
            {
                var columnBottomHelpLine = _advancedColumn.Geometry.GetBottomDownVerticalHelpLine(out var bottomDownPoint);
                double baseForDistance = 0.01;
                foreach (var plate in plates)
                {
                    var collisionLine = GeometryUtils.GetInsideLine(plate.Solid, columnBottomHelpLine);
                    if (collisionLine != null)
                    {
                        var ep0 = collisionLine.GetEndPoint(0);
                        var ep1 = collisionLine.GetEndPoint(1);
                        // The higher end of the segment inside the plate lies on the plate's top
                        // face along the column axis. It must coincide with bottomDownPoint within
                        // the tolerance, so a plate lower down, with a gap under the column, is
                        // not matched.
                        var upPoint = ep0.Z > ep1.Z ? ep0 : ep1;
                        if (Math.Abs(upPoint.DistanceTo(bottomDownPoint)) < baseForDistance)
                        {
                            LowerPlate = plate;
                            // The first plate in list order that meets the check wins.
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Founds a beam above the current column in proximity
        /// </summary>
        /// <param name="beams">All beams</param>
        private void FindRelationToUpperBeam(IEnumerable<RelativeBeam> beams)
        {
            var columnTopHelpLine = _advancedColumn.Geometry.GetTopUpVerticalHelpLine(out var topUpPoint);
            double baseForDistance = 0.01;
            foreach (var beam in beams)
            {
                var collisionLine = GeometryUtils.GetInsideLine(beam.Solid, columnTopHelpLine);
                if (collisionLine != null)
                {
                    var ep0 = collisionLine.GetEndPoint(0);
                    var ep1 = collisionLine.GetEndPoint(1);
                    // For a beam above, the lower end of the inside segment (despite the name
                    // upPoint) is the beam's underside, which must meet the column top.
                    var upPoint = ep0.Z < ep1.Z ? ep0 : ep1;
                    if (Math.Abs(upPoint.DistanceTo(topUpPoint)) < baseForDistance)
                    {
                        // The segment length is the beam depth measured along the column axis;
                        // floor and column searches subtract it later.
                        UpperBeam = new Tuple<RelativeBeam, double>(beam, collisionLine.Length);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Founds a beam below the current column in proximity
        /// </summary>
        /// <param name="beams">All beams</param>
        private void FindRelationToLowerBeam(IEnumerable<RelativeBeam> beams)
        {
            var columnBottomHelpLine = _advancedColumn.Geometry.GetBottomDownVerticalHelpLine(out var bottomDownPoint);
            double baseForDistance = 0.01;
            foreach (var beam in beams)
            {
                var collisionLine = GeometryUtils.GetInsideLine(beam.Solid, columnBottomHelpLine);
                if (collisionLine != null)
                {
                    var ep0 = collisionLine.GetEndPoint(0);
                    var ep1 = collisionLine.GetEndPoint(1);
                    var upPoint = ep0.Z > ep1.Z ? ep0 : ep1;
                    var distanceToTheBeam = Math.Abs(upPoint.DistanceTo(bottomDownPoint));
                    // A beam under a foundation plate still counts. Its top lies one plate
                    // thickness below the column, so the thickness (stored in mm) is converted to
                    // feet and subtracted. Example: a 300 mm plate is about 0.984 ft, and a beam
                    // top 0.984 ft below the reference point gives about 0. The subtraction
                    // happens after Abs, so a negative result also passes the check.
                    if (LowerPlate != null)
                        distanceToTheBeam -= LowerPlate.Thickness.MmToFt();
                    if (distanceToTheBeam < baseForDistance)
                    {
                        LowerBeam = new Tuple<RelativeBeam, double>(beam, collisionLine.Length);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Finds floors above and under in proximity
        /// </summary>
        /// <param name="floors">Все плиты</param>
        private void FindRelationToFloors(IEnumerable<RelativeFloor> floors)
        {
            var columnTopHelpLine = _advancedColumn.Geometry.GetTopUpVerticalHelpLine(out var topUpPoint);
            var columnBottomHelpLine = _advancedColumn.Geometry.GetBottomDownVerticalHelpLine(out var bottomDownPoint);
            double baseForDistance = 0.01;

            // One pass looks for both floors. A branch is skipped once its floor is set, and the
            // loop ends when the second one is found.
            foreach (var floor in floors)
            {
                // выше
                if (UpperFloor is null)
                {
                    var collisionLine = GeometryUtils.GetInsideLine(floor.Solid, columnTopHelpLine);
                    if (collisionLine != null)
                    {
                        var ep0 = collisionLine.GetEndPoint(0);
                        var ep1 = collisionLine.GetEndPoint(1);
                        var upPoint = ep0.Z < ep1.Z ? ep0 : ep1;
                        var distanceToTheFloor = Math.Abs(upPoint.DistanceTo(topUpPoint));
                        // A floor resting on the upper beam is still taken as the upper floor.
                        // Example: beam depth 0.5 ft with the floor underside 0.5 ft above
                        // topUpPoint leaves 0, which is below 0.01.
                        if (UpperBeam != null)
                            distanceToTheFloor -= UpperBeam.Item2;
                        if (distanceToTheFloor < baseForDistance)
                        {
                            UpperFloor = floor;
                            if (LowerFloor != null)
                            {
                                break;
                            }
                        }
                    }
                }

                // ниже
                if (LowerFloor is null)
                {
                    var collisionLine = GeometryUtils.GetInsideLine(floor.Solid, columnBottomHelpLine);
                    if (collisionLine != null)
                    {
                        var ep0 = collisionLine.GetEndPoint(0);
                        var ep1 = collisionLine.GetEndPoint(1);
                        var upPoint = ep0.Z > ep1.Z ? ep0 : ep1;
                        // The lower floor subtracts nothing, so it must touch the column bottom
                        // directly.
                        if (Math.Abs(upPoint.DistanceTo(bottomDownPoint)) < baseForDistance)
                        {
                            LowerFloor = floor;
                            if (UpperFloor != null)
                            {
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds columns above and under in proximity
        /// </summary>
        /// <param name="advancedColumns">All columns of model</param>
        private void FindRelationToColumns(IEnumerable<AdvancedColumn> advancedColumns)
        {
            var columnTopHelpLine = _advancedColumn.Geometry.GetTopUpVerticalHelpLine(out var topUpPoint);
            var columnBottomHelpLine = _advancedColumn.Geometry.GetBottomDownVerticalHelpLine(out var bottomDownPoint);
            double baseForDistance = 0.01;

            // Local flags stop each side after its first match in this call. The null checks also
            // cover links set earlier by another column's search.
            var aboveFounded = false;
            var underFounded = false;

            foreach (var column in advancedColumns)
            {
                // пропуск текущей
                if (ReferenceEquals(column, _advancedColumn))
                    continue;

                // выход из цикла
                if (underFounded && aboveFounded)
                    break;

                // выше
                if (UpperColumn is null && !aboveFounded)
                {
                    var collisionLine = GeometryUtils.GetInsideLine(column.Geometry.Solid, columnTopHelpLine);
                    if (collisionLine != null)
                    {
                        var ep0 = collisionLine.GetEndPoint(0);
                        var ep1 = collisionLine.GetEndPoint(1);
                        var upPoint = ep0.Z < ep1.Z ? ep0 : ep1;
                        // The column above may sit on a floor and a beam in between. Example: a
                        // 200 mm floor (about 0.656 ft) plus a 0.5 ft beam, with the next column's
                        // bottom 1.156 ft above topUpPoint, gives about 0 and matches. Abs is
                        // applied after the subtractions, so small overshoot either way is
                        // tolerated.
                        var distanceToTheColumn = upPoint.DistanceTo(topUpPoint);
                        if (UpperFloor != null)
                            distanceToTheColumn -= UpperFloor.Thickness.MmToFt();
                        if (UpperBeam != null)
                            distanceToTheColumn -= UpperBeam.Item2;
                        if (Math.Abs(distanceToTheColumn) < baseForDistance)
                        {
                            UpperColumn = column;
                            // The reverse link is set on the other column, so when that column
                            // runs its own search, its LowerColumn is already set and its downward
                            // branch is skipped.
                            column.Relations.LowerColumn = _advancedColumn;

                            aboveFounded = true;
                        }
                    }
                }

                // ниже
                if (LowerColumn is null && !underFounded)
                {
                    var collisionLine = GeometryUtils.GetInsideLine(column.Geometry.Solid, columnBottomHelpLine);
                    if (collisionLine != null)
                    {
                        var ep0 = collisionLine.GetEndPoint(0);
                        var ep1 = collisionLine.GetEndPoint(1);
                        var upPoint = ep0.Z > ep1.Z ? ep0 : ep1;
                        // Going down, the plate thickness and the lower beam depth are subtracted.
                        // These come from FindRelationToPlate and FindRelationToLowerBeam, which
                        // must have run before this search.
                        var distanceToTheColumn = upPoint.DistanceTo(bottomDownPoint);
                        if (LowerPlate != null)
                            distanceToTheColumn -= LowerPlate.Thickness.MmToFt();
                        if (LowerBeam != null)
                            distanceToTheColumn -= LowerBeam.Item2;
                        if (Math.Abs(distanceToTheColumn) < baseForDistance)
                        {
                            LowerColumn = column;
                            // This mirrors the upward case, so the lower column learns about this
                            // column without running its own upward match.
                            column.Relations.UpperColumn = _advancedColumn;

                            underFounded = true;
                        }
                    }
                }
            }
        }
    }
}

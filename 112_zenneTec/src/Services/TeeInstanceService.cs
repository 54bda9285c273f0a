/*
 * Places a tee family instance at a junction point and fits it to three existing curve connectors:
 * two main connectors and one branch connector. CreateAndConnect runs in a fixed order. It places
 * the instance on the first curve's level, edits angle parameters until the branch angle matches,
 * then assigns connector roles by that angle. It then edits size parameters until every tee
 * connector matches its target's size, rotates the tee into place, moves the curve ends onto the
 * tee connectors, and connects them. An unmet fitting step throws UserException err16 naming the
 * family and the angle in degrees; pulling or connecting failures throw err17. Each parameter
 * trial regenerates the document, so connector geometry reflects the new value.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using JetBrains.Annotations;
using RenbeRia.Utils;
using ModPlusAPI;
using ModPlusAPI.Exceptions;
using zenneTec.Utils;

namespace zenneTec.Services
{
    public class TeeInstanceService : BaseService
    {
        /// <summary>
        /// Vector lengths and angles in radians below this value are treated as zero.
        /// </summary>
        private const double DirectionTolerance = 1E-09;
        /// <summary>
        /// The largest difference, in radians, allowed between a tee connector angle and the
        /// required branch angle.
        /// </summary>
        private const double AngleTolerance = 0.001;

        public FamilyInstance CreateAndConnect(FamilySymbol teeSymbol,
            Connector first, Connector second, Connector branch, XYZ junctionPoint)
        {
            // The required angle, in radians, between the first main connector's direction and the
            // branch direction; for example, a right-angle branch gives π/2.
            var branchAngle = first.CoordinateSystem.BasisZ.AngleTo(branch.CoordinateSystem.BasisZ);
            var tee = CreateInstance(teeSymbol, junctionPoint, GetReferenceLevel(first));
            // A tee with no instance, MEP model or connector manager is reported as unsuitable.
            if (tee?.MEPModel?.ConnectorManager == null)
            {
                throw FamilyNotSuitable(teeSymbol, branchAngle);
            }

            if (!ApplyBranchAngle(tee, branchAngle))
                throw FamilyNotSuitable(teeSymbol, branchAngle);

            if (!TryGetRoles(tee, branchAngle, out var roles))
            {
                throw FamilyNotSuitable(teeSymbol, branchAngle);
            }

            if (!ApplySize(tee, roles, first, second, branch))
                throw FamilyNotSuitable(teeSymbol, branchAngle);

            // Rotation comes after sizing, which can move the connectors. The curves are pulled to
            // the rotated connector origins before they are connected.
            Orient(tee, roles, first, branch, junctionPoint);
            PullCurves(tee, roles, first, second, branch);
            Connect(tee, roles, first, second, branch);

            return tee;
        }

        private static Connector GetConnector(FamilyInstance tee, int connectorId)
        {
            // Returns null when no end connector of the tee has this id.
            return tee.GetEndConnectors().FirstOrDefault(c => c.Id == connectorId);
        }

        [CanBeNull]
        private static Level GetReferenceLevel(Connector mainConnector)
        {
            // Only a connector owned by an MEPCurve gives a level; otherwise the tee is placed
            // without one.
            return mainConnector.Owner is MEPCurve curve ? curve.ReferenceLevel : null;
        }

        private static bool IsBranchAngleMatched(FamilyInstance tee, double branchAngle)
        {
            return TryGetRoles(tee, branchAngle, out _);
        }

        private static bool TryGetRoles(FamilyInstance tee, double branchAngle, out TeeConnectorRoles roles)
        {
            roles = null;
            // The tee's end connectors are split into main and branch connectors; if the split
            // fails, no roles are assigned.
            if (!tee.GetEndConnectors().TrySplitConnectors(out var mains, out var branch))
                return false;

            var branchAxis = branch.CoordinateSystem.BasisZ;
            // The main connector whose angle to the branch is closest to branchAngle becomes
            // MainToFirst, because branchAngle was measured from the first curve connector. For
            // example, with a required 1.0 rad and mains at 1.0 and 2.14 rad, the first is chosen
            // with a delta of 0.
            var matched = mains.Select(c => new
                {
                    Connector = c,
                    Delta = Math.Abs(c.CoordinateSystem.BasisZ.AngleTo(branchAxis) - branchAngle)
                })
                .OrderBy(x => x.Delta)
                .First();
            if (matched.Delta > AngleTolerance)
                return false;

            // The remaining main connector becomes MainToSecond.
            var other = mains.First(c => c.Id != matched.Connector.Id);
            roles = new TeeConnectorRoles(matched.Connector.Id, other.Id, branch.Id);
            return true;
        }

        private static List<Parameter> GetAngleParameters(FamilyInstance tee)
        {
            // Only writable double parameters whose data type is Angle are candidates.
            return tee.Parameters.OfType<Parameter>()
                .Where(p => !p.IsReadOnly && p.StorageType == StorageType.Double && IsAngleParameter(p))
                .ToList();
        }

        private static bool IsAngleParameter(Parameter parameter)
        {
            var definition = parameter.Definition;
            return definition != null && definition.GetDataType() == SpecTypeId.Angle;
        }

        private static List<Parameter> GetSizeParameters(FamilyInstance tee)
        {
            // Size parameters are found by value: writable doubles whose current value equals any
            // current connector size within 1e-6.
            var sizes = GetDistinctSizes(tee.GetEndConnectors());
            return tee.Parameters.OfType<Parameter>()
                .Where(p => !p.IsReadOnly && p.StorageType == StorageType.Double)
                .Where(p => sizes.Any(s => Math.Abs(p.AsDouble() - s) < 1E-6))
                .ToList();
        }

        private static List<double> GetDistinctSizes(IEnumerable<Connector> connectors)
        {
            var result = new List<double>();
            // Sizes within 1e-6 of one already collected are dropped, keeping the first in
            // connector order.
            foreach (var size in connectors.SelectMany(c => c.GetSizeValues()))
            {
                if (!result.Any(s => Math.Abs(s - size) < 1E-6))
                    result.Add(size);
            }

            return result;
        }

        private static int CountMatchedSizes(FamilyInstance tee, Dictionary<int, Connector> targets)
        {
            // Counts the targets whose tee connector already has the same size as the curve
            // connector mapped to it.
            return targets.Count(pair => GetConnector(tee, pair.Key).IsSameSize(pair.Value));
        }

        [CanBeNull]
        private static XYZ GetNormalToAxis(XYZ axis, XYZ direction)
        {
            // This gives the part of direction perpendicular to the axis; for example, axis
            // (0,0,1) and direction (1,0,1) give (1,0,0). Null is returned when direction is
            // parallel to the axis.
            var normal = axis.CrossProduct(direction.CrossProduct(axis));
            return normal.GetLength() < DirectionTolerance ? null : normal.Normalize();
        }

        private static XYZ GetAnyPerpendicular(XYZ direction)
        {
            // The Z basis is used unless the direction is nearly vertical (|Z| ≥ 0.9), in which
            // case X is used, so the cross product is never near zero.
            var helper = Math.Abs(direction.Z) < 0.9 ? XYZ.BasisZ : XYZ.BasisX;
            return direction.CrossProduct(helper).Normalize();
        }

        private static UserException FamilyNotSuitable(FamilySymbol teeSymbol, double branchAngle)
        {
            return new UserException(
                string.Format(
                    Language.GetItem("err16"),
                    teeSymbol.Family?.Name,
                    ToDegrees(branchAngle)),
                true);
        }

        private static string ToDegrees(double radians)
        {
            // For example, π/2 is formatted as "90.00" regardless of the current culture.
            return radians.RadianToDegree().ToString("F2", CultureInfo.InvariantCulture);
        }

        private FamilyInstance CreateInstance(FamilySymbol teeSymbol, XYZ junctionPoint, Level level)
        {
            // An inactive symbol is activated and regenerated before it is placed.
            if (!teeSymbol.IsActive)
            {
                teeSymbol.Activate();
                Document.Regenerate();
            }

            // The overload that takes a level is used only when a level is known.
            var instance = level != null
                ? Document.Create.NewFamilyInstance(junctionPoint, teeSymbol, level, StructuralType.UnknownFraming)
                : Document.Create.NewFamilyInstance(junctionPoint, teeSymbol, StructuralType.UnknownFraming);
            Document.Regenerate();
            return instance;
        }

        private bool ApplyBranchAngle(FamilyInstance tee, double branchAngle)
        {
            // A tee whose connectors already fit the angle is left unchanged.
            if (IsBranchAngleMatched(tee, branchAngle))
                return true;

            var parameters = GetAngleParameters(tee);
            if (parameters.Count == 0)
            {
                return false;
            }

            foreach (var parameter in parameters)
            {
                var oldValue = parameter.AsDouble();
                // The supplement π − angle is tried first and the angle itself second; the first
                // value that lets roles match wins. For example, for π/3 the order is 2π/3 and
                // then π/3.
                foreach (var value in new[] { Math.PI - branchAngle, branchAngle })
                {
                    if (TrySetValue(parameter, value) &&
                        IsBranchAngleMatched(tee, branchAngle))
                        return true;
                }

                // If neither value fits, the parameter is set back to its original value before
                // the next one is tried.
                TrySetValue(parameter, oldValue);
            }

            return false;
        }

        private bool ApplySize(FamilyInstance tee, TeeConnectorRoles roles,
            Connector first, Connector second, Connector branch)
        {
            // Maps each tee connector id, by role, to the curve connector it must match in size.
            var targets = new Dictionary<int, Connector>
            {
                { roles.MainToFirstId, first },
                { roles.MainToSecondId, second },
                { roles.BranchId, branch }
            };
            if (CountMatchedSizes(tee, targets) == targets.Count)
                return true;

            var parameters = GetSizeParameters(tee);
            var values = GetDistinctSizes(targets.Values);
            var best = CountMatchedSizes(tee, targets);
            // Passes repeat, at most once per parameter, until all three sizes match or a pass
            // adds no new match.
            for (var pass = 0; pass < parameters.Count && best < targets.Count; pass++)
            {
                foreach (var parameter in parameters)
                    FitSizeParameter(tee, parameter, values, targets);
                var current = CountMatchedSizes(tee, targets);
                if (current == best)
                    break;
                best = current;
            }

            return best == targets.Count;
        }

        private void FitSizeParameter(FamilyInstance tee, Parameter parameter, List<double> values,
            Dictionary<int, Connector> targets)
        {
            // oldValue ends as the value to keep: it starts as the current value and is replaced
            // only by a candidate that strictly raises the match count. For example, with a
            // baseline of 1 and candidates 0.5 and 0.33 each giving 2, 0.5 is kept.
            var oldValue = parameter.AsDouble();
            var bestMatches = CountMatchedSizes(tee, targets);
            foreach (var value in values)
            {
                if (!TrySetValue(parameter, value))
                    continue;
                var matches = CountMatchedSizes(tee, targets);
                if (matches <= bestMatches)
                    continue;
                bestMatches = matches;
                oldValue = value;
            }

            TrySetValue(parameter, oldValue);
        }

        /// <summary>
        /// Any exception from Set or Regenerate makes the value count as rejected.
        /// </summary>
        private bool TrySetValue(Parameter parameter, double value)
        {
            try
            {
                parameter.Set(value);
                Document.Regenerate();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private void Orient(FamilyInstance tee, TeeConnectorRoles roles,
            Connector first, Connector branch, XYZ junctionPoint)
        {
            // Each tee connector must face opposite the curve connector it mates with, so the
            // target directions are negated.
            var desiredMain = first.CoordinateSystem.BasisZ.Negate();
            var desiredBranch = branch.CoordinateSystem.BasisZ.Negate();

            var mainConnector = GetConnector(tee, roles.MainToFirstId);
            if (mainConnector == null) return;
            // The first rotation aligns the MainToFirst connector; connectors are then read again
            // because rotation changes them.
            RotateToAlign(tee, mainConnector.CoordinateSystem.BasisZ, desiredMain, junctionPoint);
            Document.Regenerate();

            mainConnector = GetConnector(tee, roles.MainToFirstId);
            var branchConnector = GetConnector(tee, roles.BranchId);
            if (mainConnector == null || branchConnector == null) return;

            var mainAxis = mainConnector.CoordinateSystem.BasisZ;
            // The second rotation turns around the main axis and keeps the main alignment,
            // bringing the branch direction's part perpendicular to that axis onto the desired
            // one.
            var currentNormal = GetNormalToAxis(mainAxis, branchConnector.CoordinateSystem.BasisZ);
            var desiredNormal = GetNormalToAxis(mainAxis, desiredBranch);
            if (currentNormal == null || desiredNormal == null) return;

            var angle = currentNormal.AngleTo(desiredNormal);
            if (angle < DirectionTolerance) return;

            // AngleTo is unsigned, so the sign comes from the cross product taken against the main
            // axis.
            var orientation = currentNormal.CrossProduct(desiredNormal).DotProduct(mainAxis) < 0 ? -1.0 : 1.0;
            RotateAroundAxis(tee, mainAxis, junctionPoint, angle * orientation);
            Document.Regenerate();
        }

        private void RotateToAlign(FamilyInstance instance, XYZ from, XYZ to, XYZ origin)
        {
            var angle = from.AngleTo(to);
            if (angle < DirectionTolerance) return;
            var axis = from.CrossProduct(to);
            // Opposite vectors give a zero cross product, so any perpendicular axis is used for
            // the 180-degree turn.
            if (axis.GetLength() < DirectionTolerance) axis = GetAnyPerpendicular(from);
            RotateAroundAxis(instance, axis.Normalize(), origin, angle);
        }

        private void RotateAroundAxis(FamilyInstance instance, XYZ axis, XYZ origin, double angle)
        {
            // The rotation axis is a bound line from the origin along the axis direction.
            using var loc = Line.CreateBound(origin, origin + axis);
            ElementTransformUtils.RotateElement(Document, instance.Id, loc, angle);
        }

        private void PullCurves(FamilyInstance tee, TeeConnectorRoles roles,
            Connector first, Connector second, Connector branch)
        {
            PullCurve(GetConnector(tee, roles.MainToFirstId), first, "магистраль 1");
            PullCurve(GetConnector(tee, roles.MainToSecondId), second, "магистраль 2");
            PullCurve(GetConnector(tee, roles.BranchId), branch, "ответвление");
            Document.Regenerate();
        }

        private void PullCurve(Connector teeConnector, Connector curveConnector, string title)
        {
            if (teeConnector == null) return;
            var origin = teeConnector.Origin;
            // A curve connector that already sits at the tee connector's origin is left where it
            // is.
            if (MepGeometryUtils.IsAlmostEqual(curveConnector.Origin, origin)) return;
            if (curveConnector.Owner is MEPCurve mepCurve && mepCurve.Location is LocationCurve location)
            {
                // innerPoint is the curve's endpoint farther from the tee connector, so it is the
                // end that stays fixed. A gap under 0.2 would leave the curve too short, so err17
                // is thrown.
                var innerPoint = location.Curve.GetEndPoint(0).DistanceTo(origin) >
                                 location.Curve.GetEndPoint(1).DistanceTo(origin)
                    ? location.Curve.GetEndPoint(0)
                    : location.Curve.GetEndPoint(1);
                if (innerPoint.DistanceTo(origin) < 0.2)
                {
                    throw new UserException(Language.GetItem("err17"), true);
                }
            }

            // Moving the connector origin stretches or shortens the curve onto the tee connector.
            curveConnector.Origin = origin;
            Document.Regenerate();
        }

        private void Connect(FamilyInstance tee, TeeConnectorRoles roles,
            Connector first, Connector second, Connector branch)
        {
            ConnectByRole(tee, roles.MainToFirstId, first, "магистраль 1");
            ConnectByRole(tee, roles.MainToSecondId, second, "магистраль 2");
            ConnectByRole(tee, roles.BranchId, branch, "ответвление");
            Document.Regenerate();
        }

        private void ConnectByRole(FamilyInstance tee, int connectorId, Connector curveConnector, string title)
        {
            var teeConnector = GetConnector(tee, connectorId);
            // If SafeConnect returns false, err17 is thrown and the remaining connections are not
            // made.
            if (!teeConnector.SafeConnect(curveConnector))
            {
                throw new UserException(Language.GetItem("err17"), true);
            }

            Document.Regenerate();
        }

        /// <summary>
        /// Holds tee connector ids by role: MainToFirst mates with the first curve connector,
        /// MainToSecond with the second, and BranchId with the branch.
        /// </summary>
        private sealed class TeeConnectorRoles
        {
            public TeeConnectorRoles(int mainToFirstId, int mainToSecondId, int branchId)
            {
                MainToFirstId = mainToFirstId;
                MainToSecondId = mainToSecondId;
                BranchId = branchId;
            }

            public int MainToFirstId { get; }

            public int MainToSecondId { get; }

            public int BranchId { get; }
        }
    }
}

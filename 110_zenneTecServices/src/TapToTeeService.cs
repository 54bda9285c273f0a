/*
 * Replaces a tap on a main run with a tee. Replace analyzes the tap into a TapContext and
 * validates it, logging any error to the shared ResultService. Inside one transaction group it
 * then runs transactions in order: delete the tap and rejoin the main curve over its full span,
 * break the main curve at the tap point, insert a tee joining both halves and the branch, and put
 * far ends, connections and the system name back. A failed break or missing curve type logs an
 * error and returns false. Far ends that cannot be restored only add warnings.
 */
using Autodesk.Revit.DB;
using RenbeRia.Utils;
using ModPlusAPI;
using ModPlusAPI.Exceptions;
using ModPlusAPI.Services;
using zenneTec.Enums;
using zenneTec.Models;
using System;
using zenneTec.Utils;

namespace zenneTec.Services
{
    public class TapToTeeService : BaseService
    {
        /// <summary>
        /// The service is supplied by the caller, so messages from every replaced tap gather in one
        /// report.
        /// </summary>
        private readonly ResultService _resultService;
        private readonly JunctionAnalyzeService _analyzeService = new JunctionAnalyzeService();
        private readonly JunctionValidationService _validationService = new JunctionValidationService();
        private readonly GeometryRestoreService _restoreService = new GeometryRestoreService();
        private readonly FittingCreateService _fittingCreateService = new FittingCreateService();
        private readonly TeeInstanceService _teeInstanceService = new TeeInstanceService();
        private readonly JunctionSymbolService _junctionSymbolService = new JunctionSymbolService();

        public TapToTeeService(ResultService resultService)
        {
            _resultService = resultService;
        }

        public bool Replace(FamilyInstance tap)
        {
            // A null context means the analysis failed, and its error message is logged against
            // the tap's id.
            var context = _analyzeService.AnalyzeTap(tap, out var errorMessage);
            if (context is null)
            {
                _resultService.Add(errorMessage, tap.Id.ToString(), ModPlusAPI.Enums.ResultItemType.Error);
                return false;
            }

            var validation = _validationService.ValidateTapToTee(context);
            if (!validation.IsValid)
            {
                _resultService.Add(validation.ErrorMessage, tap.Id.ToString(), ModPlusAPI.Enums.ResultItemType.Error);
                return false;
            }

            return InvokeInTransactionGroup("Replace tap with tee", () => ReplaceInternal(context));
        }

        private bool ReplaceInternal(TapContext context)
        {
            // The tap goes first so the main curve is whole again before it is broken at the tap
            // point.
            RemoveTap(context);

            var secondCurve = BreakMainCurve(context);
            if (secondCurve is null)
            {
                _resultService.Add(Language.GetItem("err15"), context.FittingId.ToString(), ModPlusAPI.Enums.ResultItemType.Error);
                return false;
            }

            // The main curve's type feeds the routing preference scope and the tee symbol lookup,
            // so no tee is attempted without it.
            var curveType = Document.GetElement(context.MainCurveTypeId) as MEPCurveType;
            if (curveType is null)
            {
                _resultService.Add(Language.GetItem("err8"), context.FittingId.ToString(), ModPlusAPI.Enums.ResultItemType.Error);
                return false;
            }

            CreateTee(context, secondCurve, curveType);
            RestoreGeometry(context, secondCurve);
            return true;
        }

        private void RemoveTap(TapContext context)
        {
            InvokeInTransaction("Delete tap", () =>
            {
                if (Document.GetElement(context.FittingId) is FamilyInstance fitting)
                {
                    var mainConnector = fitting.GetNearestConnector(context.BranchJunctionPoint);
                    var branchConnector = context.BranchCurve.GetNearestConnector(context.BranchJunctionPoint);
                    ConnectorUtils.SafeDisconnect(branchConnector, mainConnector);
                    Document.Delete(context.FittingId);
                }

                Document.Regenerate();
                // With the tap gone, the main curve is stretched back over both recorded far ends.
                // Regenerating before and after keeps the geometry reads current.
                _restoreService.RestoreWholeCurve(context.MainCurve, context.MainFarStart, context.MainFarEnd);
                Document.Regenerate();
            });
        }

        private MepCurveWrapper BreakMainCurve(TapContext context)
        {
            MepCurveWrapper secondCurve = null;
            InvokeInTransaction("Break main run", () =>
            {
                if (!context.MainCurve.IsValid)
                    return;

                // The id returned by BreakCurve is wrapped as the second segment. InvalidElementId
                // or a non-curve element leaves secondCurve null, which the caller reports as
                // err15.
                var curveId = MepDomainUtils.BreakCurve(context.MainCurve.MepCurve, Document, context.TapPoint);
                Document.Regenerate();

                if (curveId != ElementId.InvalidElementId && Document.GetElement(curveId) is MEPCurve mepCurve)
                {
                    secondCurve = new MepCurveWrapper(mepCurve);
                }
            });

            return secondCurve;
        }

        private void CreateTee(TapContext context, MepCurveWrapper secondCurve, MEPCurveType curveType)
        {
            var isPerpendicular = IsPerpendicular(context.BranchAngle);

            InvokeInTransaction("Insert tee", () =>
            {
                // The scope is built for the curve type and tee junction before any tee is made.
                // TryRestore is called after regeneration, and a false result throws err22 with
                // the type name.
                var routingPreferenceScope = new RoutingPreferenceScope(curveType, JunctionType.Tee);

                if (isPerpendicular)
                {
                    // Only a perpendicular branch has its near end moved onto the main axis before
                    // the connectors are picked.
                    StretchBranchToMainAxis(context);
                    Document.Regenerate();
                }

                var firstConnector = context.MainCurve.GetNearestUnusedConnector(context.TapPoint);
                var secondConnector = secondCurve.GetNearestUnusedConnector(context.TapPoint);
                var branchConnector = context.BranchCurve.GetNearestUnusedConnector(context.BranchJunctionPoint);

                // All three unused connectors are required, and any missing one throws err11
                // before a tee is made.
                if (firstConnector is null || secondConnector is null || branchConnector is null)
                {
                    throw new UserException(Language.GetItem("err11"));
                }

                // The swap happens only when the second main connector is acute to the branch and
                // the first is not. So the first connector passed on is the acute one whenever
                // either is.
                if (!IsAcuteToBranch(firstConnector, branchConnector) && IsAcuteToBranch(secondConnector, branchConnector))
                {
                    (firstConnector, secondConnector) = (secondConnector, firstConnector);
                }

                // Non-perpendicular branches always go to CreateTeeInstance. Perpendicular ones
                // try TryCreateTee first and fall back when it returns null.
                if (!isPerpendicular || _fittingCreateService.TryCreateTee(firstConnector, secondConnector, branchConnector) is null)
                {
                    CreateTeeInstance(curveType, firstConnector, secondConnector, branchConnector, context.TapPoint);
                }

                Document.Regenerate();

                if (!routingPreferenceScope.TryRestore())
                    throw new UserException(string.Format(Language.GetItem("err22"), curveType.Name));
            });
        }

        /// <summary>
        /// Places a tee family instance from the curve type's tee symbol at the junction point and
        /// connects it to all three connectors through TeeInstanceService.
        /// </summary>
        private void CreateTeeInstance(
            MEPCurveType curveType,
            Connector firstConnector,
            Connector secondConnector,
            Connector branchConnector,
            XYZ junctionPoint)
        {
            var teeSymbol = _junctionSymbolService.GetTeeSymbol(curveType);
            if (teeSymbol is null)
            {
                throw new UserException(string.Format(Language.GetItem("err10"), curveType.Name));
            }

            _teeInstanceService.CreateAndConnect(
                teeSymbol,
                firstConnector,
                secondConnector,
                branchConnector,
                junctionPoint);
        }

        /// <summary>
        /// Perpendicular means within one degree of 90. For example, 89.5 counts but 88.9 does not.
        /// </summary>
        private static bool IsPerpendicular(double branchAngle) => Math.Abs(branchAngle - 90.0) < 1.0;

        /// <summary>
        /// A positive dot product of the connectors' Z axes means they point within 90 degrees of
        /// each other. For example, (1,0,0)·(0.6,0.8,0) = 0.6 counts as acute.
        /// </summary>
        private static bool IsAcuteToBranch(Connector mainConnector, Connector branchConnector) =>
            mainConnector.CoordinateSystem.BasisZ.DotProduct(branchConnector.CoordinateSystem.BasisZ) > 0;

        /// <summary>
        /// Moves the branch's near connector to the point where the branch axis meets the main
        /// line, and only when both curves are straight lines.
        /// </summary>
        private void StretchBranchToMainAxis(TapContext context)
        {
            var branch = context.BranchCurve;
            if (!branch.IsValid || !branch.IsLine || !context.MainCurve.IsLine)
                return;

            var farEnd = branch.GetFarthestEndPoint(context.TapPoint);
            // A branch whose far end lies under 0.2 internal length units from the tap point
            // throws err7 instead of being stretched.
            if (farEnd.DistanceTo(context.TapPoint) < 0.2)
            {
                throw new UserException(Language.GetItem("err7"));
            }

            var nearEnd = MepGeometryUtils.IsAlmostEqual(branch.StartPoint, farEnd) ? branch.EndPoint : branch.StartPoint;
            var nearConnector = branch.GetNearestConnector(nearEnd);
            if (nearConnector is null)
                return;

            var mainLine = (Line)context.MainCurve.Curve;
            // The branch axis runs from the far end through the near end, and the main axis runs
            // from its start along its direction. No intersection leaves the branch unchanged.
            var intersection = MepGeometryUtils.GetAxisIntersection(
                nearEnd,
                (nearEnd - farEnd).Normalize(),
                mainLine.GetEndPoint(0),
                mainLine.Direction);

            if (intersection is null)
                return;

            // Setting the connector's origin moves that end of the branch curve.
            nearConnector.Origin = intersection;
        }

        private void RestoreGeometry(TapContext context, MepCurveWrapper secondCurve)
        {
            InvokeInTransaction("Restore geometry", () =>
            {
                // If the original main curve is at least as close to MainFarStart as the new
                // segment, it takes MainFarStart and the segment takes MainFarEnd. Otherwise the
                // two are swapped.
                var mainFarEndGoesFirst = IsCurveNearPoint(context.MainCurve, context.MainFarStart.Point, secondCurve);
                var firstMainSnapshot = mainFarEndGoesFirst ? context.MainFarStart : context.MainFarEnd;
                var secondMainSnapshot = mainFarEndGoesFirst ? context.MainFarEnd : context.MainFarStart;

                RestoreCurveFarEnd(context.MainCurve, firstMainSnapshot, context.TapPoint);
                RestoreCurveFarEnd(secondCurve, secondMainSnapshot, context.TapPoint);

                // A branch far end that cannot be restored becomes a warning, and restoration goes
                // on.
                if (!_restoreService.RestoreFarEnd(context.BranchCurve, context.BranchFarEnd, context.TapPoint))
                {
                    _resultService.Add(Language.GetItem("err18"), context.BranchCurve.Id.ToString(), ModPlusAPI.Enums.ResultItemType.Warning);
                }

                _restoreService.RestoreConnection(context.MainCurve, firstMainSnapshot);
                _restoreService.RestoreConnection(secondCurve, secondMainSnapshot);
                _restoreService.RestoreConnection(context.BranchCurve, context.BranchFarEnd);
                _restoreService.RestoreSystemName(context.MainCurve, context.SystemName);
                _restoreService.RestoreSystemName(secondCurve, context.SystemName);
                Document.Regenerate();
            });
        }

        private static bool IsCurveNearPoint(MepCurveWrapper curve, XYZ point, MepCurveWrapper otherCurve)
        {
            // An invalid main curve returns false, so it is paired with MainFarEnd. An invalid
            // other curve returns true.
            if (!curve.IsValid)
                return false;

            if (!otherCurve.IsValid)
                return true;

            var distance = GetMinDistanceToEnds(curve, point);
            // Ties go to the main curve: distances of 3.0 and 3.0 return true.
            return distance <= GetMinDistanceToEnds(otherCurve, point);
        }

        private static double GetMinDistanceToEnds(MepCurveWrapper curve, XYZ point) =>
            Math.Min(curve.StartPoint.DistanceTo(point), curve.EndPoint.DistanceTo(point));

        private void RestoreCurveFarEnd(MepCurveWrapper curve, CurveEndSnapshot farEnd, XYZ tapPoint)
        {
            // A failed restore is only a warning, so ReplaceInternal still returns true.
            if (_restoreService.RestoreFarEnd(curve, farEnd, tapPoint))
                return;

            _resultService.Add(Language.GetItem("err18"), curve.Id.ToString(), ModPlusAPI.Enums.ResultItemType.Warning);
        }
    }
}

/*
 * Replaces a tap fitting on a main MEP curve with a tee. Replace analyses the tap into a
 * TapContext and validates it before any edit, then runs ReplaceInternal in a transaction group.
 * Inside that group, separate transactions delete the tap and rejoin the main curve, break it
 * again at the tap point, insert the tee, and restore the far ends, connections and system names.
 * Each step works on the geometry the previous one left behind, so the order matters. Problems
 * found before editing, or at the break, are added to the shared ResultService and return false;
 * problems during tee insertion throw UserException.
 */
using System;
using Autodesk.Revit.DB;
using JetBrains.Annotations;
using RenbeRia.Utils;
using ModPlusAPI;
using ModPlusAPI.Enums;
using ModPlusAPI.Services;
using zenneTec.Models;
using zenneTec.Utils;

namespace zenneTec.Services
{
    /// <summary>
    /// Заменяет врезку на тройник
    /// </summary>
    public class TapToTeeService : BaseService
    {
        /// <summary>
        /// Supplied by the caller and shared with it; every error and warning from this service is
        /// added here, keyed by an element id.
        /// </summary>
        private readonly ResultService _resultService;
        private readonly JunctionAnalyzeService _analyzeService = new JunctionAnalyzeService();
        private readonly JunctionValidationService _validationService = new JunctionValidationService();
        private readonly GeometryRestoreService _restoreService = new GeometryRestoreService();
        private readonly FittingCreateService _fittingCreateService = new FittingCreateService();
        private readonly TeeInstanceService _teeInstanceService = new TeeInstanceService();
        private readonly JunctionSymbolService _junctionSymbolService = new JunctionSymbolService();

        /// <inheritdoc />
        public TapToTeeService(ResultService resultService)
        {
            _resultService = resultService;
        }

        public bool Replace(FamilyInstance tap)
        {
            // AnalyzeTap returns null when the tap can't be read, and fills error with the text
            // that is reported against the tap's id.
            var context = _analyzeService.AnalyzeTap(tap, out var error);
            if (context == null)
            {
                _resultService.Add(error, tap.Id.ToString(), ResultItemType.Error);
                return false;
            }

            // Validation runs before any transaction, so a rejected tap leaves the model
            // unchanged.
            var validation = _validationService.ValidateTapToTee(context);
            if (!validation.IsValid)
            {
                _resultService.Add(validation.ErrorMessage, tap.Id.ToString(), ResultItemType.Error);
                return false;
            }

            // The transaction group's result is the result of ReplaceInternal.
            return InvokeInTransactionGroup("Replace tap with tee", () => ReplaceInternal(context));
        }

        private bool ReplaceInternal(TapContext context)
        {
            // The tap goes first and the main curve is restored to one piece, so that
            // BreakMainCurve can split that single curve at the tap point.
            RemoveTap(context);

            // A null result means the main curve was invalid or the break produced no new curve;
            // err15 is reported against the deleted fitting's id.
            var secondCurve = BreakMainCurve(context);
            if (secondCurve == null)
            {
                _resultService.Add(Language.GetItem("err15"), context.FittingId.ToString(), ResultItemType.Error);
                return false;
            }

            // The main curve's type drives both the routing preference scope and the tee symbol
            // lookup, so a missing type stops the replacement with err8.
            if (Document.GetElement(context.MainCurveTypeId) is not MEPCurveType curveType)
            {
                _resultService.Add(Language.GetItem("err8"), context.FittingId.ToString(), ResultItemType.Error);
                return false;
            }

            // The tee is inserted before the restore step, because the restore matches the two
            // main pieces to the recorded far ends by their final positions.
            CreateTee(context, secondCurve, curveType);
            RestoreGeometry(context, secondCurve);
            return true;
        }

        private void RemoveTap(TapContext context)
        {
            InvokeInTransaction("Delete tap", () =>
            {
                if (Document.GetElement(context.FittingId) is FamilyInstance tapInstance)
                {
                    // Both connectors are looked up nearest the branch junction point and
                    // disconnected before the tap is deleted.
                    var mainConnector = tapInstance.GetNearestConnector(context.BranchJunctionPoint);
                    var branchConnector = context.BranchCurve.GetNearestConnector(context.BranchJunctionPoint);
                    ConnectorUtils.SafeDisconnect(branchConnector, mainConnector);

                    // Deletion happens only if the fitting still exists as a FamilyInstance;
                    // regeneration and the restore of the whole curve run in either case.
                    Document.Delete(context.FittingId);
                }

                Document.Regenerate();
                // The main curve is restored from the far-end snapshots recorded in the context,
                // with regeneration before and after so that it reads current geometry.
                _restoreService.RestoreWholeCurve(context.MainCurve, context.MainFarStart, context.MainFarEnd);
                Document.Regenerate();
            });
        }

        [CanBeNull]
        private MepCurveWrapper BreakMainCurve(TapContext context)
        {
            // Written by the transaction lambda, and only when the break yields a new MEPCurve;
            // otherwise it stays null.
            MepCurveWrapper secondCurve = null;
            InvokeInTransaction("Break main run", () =>
            {
                if (!context.MainCurve.IsValid)
                    return;

                // The returned id is wrapped as the second main piece, while context.MainCurve
                // keeps wrapping the original element.
                var ids = MepDomainUtils.BreakCurve(context.MainCurve.MepCurve, Document, context.TapPoint);
                Document.Regenerate();
                if (ids != ElementId.InvalidElementId && Document.GetElement(ids) is MEPCurve created)
                {
                    secondCurve = new MepCurveWrapper(created);
                }
            });

            return secondCurve;
        }

        private void CreateTee(TapContext context, MepCurveWrapper secondCurve, MEPCurveType curveType)
        {
            // BranchAngle is compared with 90, so it is in degrees here; anything within 1 degree
            // counts as perpendicular, e.g. 89.5 gives true and 88.9 gives false.
            var isPerpendicular = IsPerpendicular(context.BranchAngle);

            InvokeInTransaction("Insert tee", () =>
            {
                // Routing preferences are switched to tee junctions for this curve type and
                // restored at the end; if the restore fails, err22 is thrown with the type name.
                var previousPreferences =
                    new RoutingPreferenceScope(curveType, JunctionType.Tee);
                
                if (isPerpendicular)
                {
                    // Only perpendicular branches get their near end stretched onto the main axis,
                    // so that the branch connector sits on the junction.
                    StretchBranchToMainAxis(context);
                    Document.Regenerate();
                }

                // The main connectors are the free ones nearest the tap point, and the branch
                // connector is the free one nearest the branch junction point; if any is missing,
                // err11 is thrown.
                var firstConnector = context.MainCurve.GetNearestUnusedConnector(context.TapPoint);
                var secondConnector = secondCurve.GetNearestUnusedConnector(context.TapPoint);
                var branchConnector = context.BranchCurve.GetNearestUnusedConnector(context.BranchJunctionPoint);

                if (firstConnector == null || secondConnector == null || branchConnector == null)
                {
                    throw new ModPlusAPI.Exceptions.UserException(Language.GetItem("err11"), true);
                }

                // The pieces are swapped only when the first main connector is not acute to the
                // branch but the second is. For example, dot products of -0.7 and 0.7 cause a
                // swap.
                if (!IsAcuteToBranch(firstConnector, branchConnector)
                    && IsAcuteToBranch(secondConnector, branchConnector))
                {
                    (firstConnector, secondConnector) = (secondConnector, firstConnector);
                }

                // Non-perpendicular branches go straight to placing a tee family instance;
                // perpendicular ones do so only when TryCreateTee returns null.
                if (!isPerpendicular
                    || _fittingCreateService.TryCreateTee(firstConnector, secondConnector, branchConnector) == null)
                {
                    CreateTeeInstance(curveType, firstConnector, secondConnector, branchConnector,
                        context.TapPoint);
                }

                Document.Regenerate();
                if (!previousPreferences.TryRestore())
                    throw new ModPlusAPI.Exceptions.UserException(
                        string.Format(Language.GetItem("err22"), curveType.Name), true);
            });
        }

        /// <summary>
        /// The tee symbol comes from the curve type; if none is found, err10 is thrown with the
        /// type name, and otherwise placing and connecting the tee is left to TeeInstanceService.
        /// </summary>
        private void CreateTeeInstance(MEPCurveType curveType, Connector firstConnector, Connector secondConnector,
            Connector branchConnector, XYZ junctionPoint)
        {
            var teeSymbol = _junctionSymbolService.GetTeeSymbol(curveType);
            if (teeSymbol == null)
            {
                throw new ModPlusAPI.Exceptions.UserException(
                    string.Format(Language.GetItem("err10"), curveType.Name), true);
            }

            _teeInstanceService.CreateAndConnect(teeSymbol,
                firstConnector, secondConnector, branchConnector, junctionPoint);
        }

        private static bool IsPerpendicular(double branchAngle)
        {
            return Math.Abs(branchAngle - 90) < 1;
        }

        /// <summary>
        /// Проверяет, что направления коннекторов магистрали и ответвления образуют острый угол.
        /// </summary>
        private static bool IsAcuteToBranch(Connector mainConnector, Connector branchConnector)
        {
            // A positive dot product of the two connector Z axes means the angle between their
            // directions is under 90 degrees.
            return mainConnector.CoordinateSystem.BasisZ.DotProduct(branchConnector.CoordinateSystem.BasisZ) > 0;
        }

        /// <summary>
        /// Дотягивает ближний конец ответвления до оси магистрали.
        /// </summary>
        private void StretchBranchToMainAxis(TapContext context)
        {
            // Only straight branch and main curves are handled; any other case returns without
            // moving anything.
            var branchCurve = context.BranchCurve;
            if (!branchCurve.IsValid || !branchCurve.IsLine || !context.MainCurve.IsLine)
                return;

            var branchFarEnd = branchCurve.GetFarthestEndPoint(context.TapPoint);
            // A far end closer than 0.2 internal length units to the tap point leaves no usable
            // branch length, so err7 is thrown.
            if (branchFarEnd.DistanceTo(context.TapPoint) < 0.2)
            {
                throw new ModPlusAPI.Exceptions.UserException(Language.GetItem("err7"), true);
            }

            // The near end is whichever endpoint is not the far end.
            var branchNearEnd = MepGeometryUtils.IsAlmostEqual(branchCurve.StartPoint, branchFarEnd)
                ? branchCurve.EndPoint
                : branchCurve.StartPoint;
            var branchConnector = branchCurve.GetNearestConnector(branchNearEnd);
            if (branchConnector == null)
                return;

            var mainAxis = (Line)context.MainCurve.Curve;
            // The target is where the line from the near end, pointing away from the far end,
            // meets the main axis; a null result leaves the branch unchanged.
            var targetPoint = MepGeometryUtils.GetAxisIntersection(branchNearEnd,
                (branchNearEnd - branchFarEnd).Normalize(),
                mainAxis.GetEndPoint(0),
                mainAxis.Direction);
            if (targetPoint == null)
                return;

            // Setting the connector origin moves that end of the branch curve to the target.
            branchConnector.Origin = targetPoint;
        }

        private void RestoreGeometry(TapContext context, MepCurveWrapper secondCurve)
        {
            InvokeInTransaction("Restore geometry", () =>
            {
                // The original main piece takes MainFarStart when it is at least as close to it as
                // the second piece; the other piece takes MainFarEnd.
                var firstFarStartUsed = IsCurveNearPoint(context.MainCurve, context.MainFarStart.Point, secondCurve);
                var firstFarEnd = firstFarStartUsed ? context.MainFarStart : context.MainFarEnd;
                var secondFarEnd = firstFarStartUsed ? context.MainFarEnd : context.MainFarStart;

                // A far end that can't be restored only produces an err18 warning and does not
                // stop the remaining steps.
                RestoreCurveFarEnd(context.MainCurve, firstFarEnd, context.TapPoint);
                RestoreCurveFarEnd(secondCurve, secondFarEnd, context.TapPoint);
                if (!_restoreService.RestoreFarEnd(
                        context.BranchCurve,
                        context.BranchFarEnd,
                        context.TapPoint))
                {
                    _resultService.Add(
                        Language.GetItem("err18"),
                        context.BranchCurve.Id.ToString(),
                        ResultItemType.Warning);
                }

                // Connections and system names are restored only after all three ends are in
                // place.
                _restoreService.RestoreConnection(context.MainCurve, firstFarEnd);
                _restoreService.RestoreConnection(secondCurve, secondFarEnd);
                _restoreService.RestoreConnection(context.BranchCurve, context.BranchFarEnd);
                _restoreService.RestoreSystemName(context.MainCurve, context.SystemName);
                _restoreService.RestoreSystemName(secondCurve, context.SystemName);
                Document.Regenerate();
            });
        }
        
        /// <summary>
        /// Returns false when curve is invalid and true when only otherCurve is invalid; an equal
        /// distance goes to curve.
        /// </summary>
        private static bool IsCurveNearPoint(MepCurveWrapper curve, XYZ point, MepCurveWrapper otherCurve)
        {
            if (!curve.IsValid)
                return false;

            if (!otherCurve.IsValid)
                return true;

            return GetMinDistanceToEnds(curve, point) <= GetMinDistanceToEnds(otherCurve, point);
        }

        private static double GetMinDistanceToEnds(MepCurveWrapper curve, XYZ point)
        {
            // For example, with ends (0,0,0) and (10,0,0) and the point (3,0,0), the result is
            // min(3, 7) = 3.
            return Math.Min(curve.StartPoint.DistanceTo(point), curve.EndPoint.DistanceTo(point));
        }

        /// <summary>
        /// Turns a failed far-end restore into an err18 warning against the curve's id.
        /// </summary>
        private void RestoreCurveFarEnd(MepCurveWrapper curve, CurveEndSnapshot farEnd, XYZ tapPoint)
        {
            if (_restoreService.RestoreFarEnd(curve, farEnd, tapPoint))
                return;

            _resultService.Add(
                Language.GetItem("err18"),
                curve.Id.ToString(),
                ResultItemType.Warning);
        }
    }
}

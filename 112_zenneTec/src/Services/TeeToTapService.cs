/*
 * Replaces a tee fitting with a tap on one merged main curve. Replace first analyzes and validates
 * the tee and logs any failure against its id without changing the model. It then runs
 * ReplaceInternal through the base class's transaction-group helper. ReplaceInternal uses three
 * transactions in a fixed order: disconnect the branch, delete the tee and join the two main
 * halves; insert the takeoff; then restore end geometry, neighbour connections and the system name
 * from snapshots taken before deletion. Errors and warnings go to the shared ResultService, and
 * restore problems are only warnings.
 */
using System.Linq;
using zenneTec.Models;
using zenneTec.Utils;
using RenbeRia;
using RenbeRia.Utils;
using ModPlusAPI;
using ModPlusAPI.Enums;
using ModPlusAPI.Exceptions;
using Autodesk.Revit.DB;
using ModPlusAPI.Services;

namespace zenneTec.Services
{
    public class TeeToTapService : BaseService
    {
        private readonly ResultService _resultService;

        private readonly JunctionAnalyzeService _analyzeService = new JunctionAnalyzeService();
        private readonly JunctionValidationService _validationService = new JunctionValidationService();
        private readonly MepCurveJoinService _joinService = new MepCurveJoinService();
        private readonly GeometryRestoreService _restoreService = new GeometryRestoreService();
        private readonly FittingCreateService _fittingCreateService = new FittingCreateService();

        public TeeToTapService(ResultService resultService)
        {
            _resultService = resultService;
        }

        public bool Replace(FamilyInstance tee)
        {
            var context = _analyzeService.AnalyzeTee(tee, out var analyzeError);
            if (context == null)
            {
                _resultService.Add(analyzeError, tee.Id.ToString(), ResultItemType.Error);
                return false;
            }

            var validation = _validationService.ValidateTeeToTap(context);
            if (!validation.IsValid)
            {
                _resultService.Add(validation.ErrorMessage, tee.Id.ToString(), ResultItemType.Error);
                return false;
            }

            // The three transactions of ReplaceInternal run through the base class's
            // transaction-group helper.
            return InvokeInTransactionGroup("Replace tee with tap", () => ReplaceInternal(context));
        }

        private bool ReplaceInternal(TeeContext context)
        {
            var mainCurve = RemoveTeeAndJoinMainCurve(context);
            // A null result means the two main halves were not joined, and by this point the tee
            // is already deleted.
            if (mainCurve == null)
            {
                _resultService.Add(Language.GetItem("err14"), context.FittingId.ToString(), ResultItemType.Error);
                return false;
            }

            // The type id was recorded before deletion. If it no longer resolves to an MEP curve
            // type, no tap is created.
            if (!(Document.GetElement(context.MainCurveTypeId) is MEPCurveType curveType))
            {
                _resultService.Add(Language.GetItem("err8"), context.FittingId.ToString(), ResultItemType.Error);
                return false;
            }

            // The tap must exist on the joined curve before the restore step reshapes the curves
            // and reconnects neighbours around it.
            CreateTap(context, mainCurve, curveType);
            RestoreGeometry(context, mainCurve);
            return true;
        }

        private MepCurveWrapper RemoveTeeAndJoinMainCurve(TeeContext context)
        {
            MepCurveWrapper mainCurve = null;
            InvokeInTransaction("Delete tee", () =>
                                {
                                    // The branch is disconnected first, while the tee's connectors
                                    // still exist, so deleting the tee leaves the branch end free
                                    // for the tap.
                                    DisconnectBranch(context);
                                    if (Document.GetElement(context.FittingId) is { } element &&
                                        element.IsValidObject)
                                        Document.Delete(context.FittingId);

                                    // Regenerating after the deletion lets the join service see
                                    // the current geometry and connectors of both main halves.
                                    Document.Regenerate();
                                    mainCurve = _joinService.Join(
                                        context.MainCurveFirst,
                                        context.MainCurveSecond,
                                        context.MainFarStart,
                                        context.MainFarEnd);
                                    Document.Regenerate();
                                });
            return mainCurve;
        }

        private void DisconnectBranch(TeeContext context)
        {
            // There is nothing to disconnect if the tee no longer exists.
            if (!(Document.GetElement(context.FittingId) is FamilyInstance fitting))
                return;

            // Both connectors are the ones nearest the branch junction point: the tee's
            // branch-side connector and the branch curve's end at the tee.
            var fittingConnector = fitting.GetNearestConnector(context.BranchJunctionPoint);
            var branchConnector = context.BranchCurve.GetNearestConnector(context.BranchJunctionPoint);
            ConnectorUtils.SafeDisconnect(branchConnector, fittingConnector);
        }

        private void CreateTap(TeeContext context, MepCurveWrapper mainCurve, MEPCurveType curveType)
        {
            InvokeInTransaction("Insert tap", () =>
                                {
                                    var scope = new RoutingPreferenceScope(curveType, JunctionType.Tee);
                                    // The branch is stretched before the connector search, so its
                                    // free end is extended along its own line to the projection of
                                    // the tap point.
                                    StretchBranchToMainCurve(context);

                                    var branchConnector =
                                        context.BranchCurve.GetNearestUnusedConnector(context.TapPoint);
                                    // Without a free branch connector no takeoff can be placed, so
                                    // the whole insertion stops with a user error.
                                    if (branchConnector == null)
                                    {
                                        throw new UserException(Language.GetItem("err11"));
                                    }

                                    var tap = _fittingCreateService.CreateTakeoff(
                                                  branchConnector,
                                                  mainCurve.MepCurve);

                                    // Regenerate so the new tap's connectors and the main curve
                                    // reflect the insertion before the connection is checked.
                                    Document.Regenerate();
                                    ConnectTapToMainCurve(tap, mainCurve, context.TapPoint);
                                    Document.Regenerate();

                                    // The routing-preference scope opened above must restore
                                    // successfully; otherwise the command fails with a message
                                    // naming the curve type.
                                    if (!scope.TryRestore())
                                        throw new UserException(string.Format(
                                                                    Language.GetItem("err22"),
                                                                    curveType.Name));
                                });
        }

        private void ConnectTapToMainCurve(FamilyInstance tap, MepCurveWrapper mainCurve, XYZ tapPoint)
        {
            if (tap is not { IsValidObject: true } ||
                !mainCurve.IsValid)
                return;

            // Collects every connector linked to any tap connector. If one of them belongs to the
            // main curve, the takeoff is already joined and nothing more is done.
            var isConnected = tap.MEPModel.ConnectorManager.Connectors
                                 .OfType<Connector>()
                                 .SelectMany(c => c.GetAllRefConnectors())
                                 .Any(c => c.Owner.Id == mainCurve.Id);
            if (isConnected)
                return;

            var tapConnector = tap.GetNearestUnusedConnector(tapPoint);
            // Only a free main-curve connector located exactly at the tap point qualifies.
            var mainConnector = mainCurve.MepCurve.ConnectorManager.Connectors
                                         .OfType<Connector>()
                                         .FirstOrDefault(c => !c.IsConnected &&
                                                              c.Origin.IsAlmostEqual(tapPoint));

            // A missing connector is only a warning: the tap stays unconnected and the replacement
            // still counts as done.
            if (tapConnector == null || mainConnector == null)
            {
                _resultService.Add(Language.GetItem("err19"), tap.Id.ToString(), ResultItemType.Warning);
                return;
            }

            ConnectorUtils.SafeConnect(tapConnector, mainConnector);
        }

        private void StretchBranchToMainCurve(TeeContext context)
        {
            var branch = context.BranchCurve;
            if (!branch.IsValid || !branch.IsLine)
                return;

            // Example: a branch from (0,0,0) to (3,0,0) with the tap point at (4,0,0) has the
            // start as its far end, 4 away. moveStartPoint is then false, so the end at x=3 is
            // moved to x=4.
            var farEnd = branch.GetFarthestEndPoint(context.TapPoint);
            // A far end within 0.2 of the tap point is refused with a user error. For example,
            // 0.15 throws, while 0.25 goes on to stretch.
            if (farEnd.DistanceTo(context.TapPoint) < 0.2)
            {
                throw new UserException(Language.GetItem("err7"));
            }

            var moveStartPoint = !branch.StartPoint.IsAlmostEqual(farEnd);
            branch.StretchToPoint(context.TapPoint, moveStartPoint);
        }

        private void RestoreGeometry(TeeContext context, MepCurveWrapper mainCurve)
        {
            InvokeInTransaction("Restore geometry", () =>
                                {
                                    // Restore failures are logged as warnings against the affected
                                    // curve and do not stop the remaining steps.
                                    if (!_restoreService.RestoreWholeCurve(
                                            mainCurve,
                                            context.MainFarStart,
                                            context.MainFarEnd))
                                    {
                                        _resultService.Add(
                                            Language.GetItem("err18"),
                                            mainCurve.Id.ToString(),
                                            ResultItemType.Warning);
                                    }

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

                                    // Reconnects both main ends and the branch's far end to the
                                    // neighbours recorded in their snapshots, then reapplies the
                                    // system name captured before the tee was removed.
                                    _restoreService.RestoreConnection(mainCurve, context.MainFarStart);
                                    _restoreService.RestoreConnection(mainCurve, context.MainFarEnd);
                                    _restoreService.RestoreConnection(context.BranchCurve, context.BranchFarEnd);
                                    _restoreService.RestoreSystemName(mainCurve, context.SystemName);
                                    Document.Regenerate();
                                });
        }
    }
}

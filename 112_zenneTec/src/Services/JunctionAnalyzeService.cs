/*
 * Inspects a tee or tap fitting and gathers what is needed to turn it into the other kind: the
 * connected main and branch curves, the main curve type and system name, far-end snapshots with
 * the connectors those ends are joined to, the junction point on the main axis and the branch
 * angle. AnalyzeTee sorts the tee's three end connectors into two main and one branch, while
 * AnalyzeTap finds the curve the tap sits on and the connector leading to a different curve. Both
 * return null with a localized message in errorMessage when the layout is not recognized, so
 * callers must check for null before using the context.
 */
using System.Linq;
using Autodesk.Revit.DB;
using zenneTec.Models;
using zenneTec.Utils;
using ModPlusAPI;

namespace zenneTec.Services
{
    /// <summary>
    /// Расчет параметров разбора MEP-линии под тройник и разбора под ответвление
    /// </summary>
    public class JunctionAnalyzeService : BaseService
    {
        /// <summary>
        /// Собрать контекст конвертации тройника в ответвление
        /// </summary>
        /// <param name="tee">Тройник MEP</param>
        /// <param name="errorMessage">Сообщение об ошибке</param>
        /// <returns>Контекст конвертации или null</returns>
        public TeeContext AnalyzeTee(FamilyInstance tee, out string errorMessage)
        {
            // Cleared up front so a successful call always leaves errorMessage null.
            errorMessage = null;
            var connectors = FittingUtils.GetEndConnectors(tee);
            // A tee must have exactly three end connectors; any other count is rejected with the
            // same err1 message used for every tee failure below.
            if (connectors.Count != 3)
            {
                errorMessage = Language.GetItem("err1");
                return null;
            }

            // On success mainConnectors is indexed at 0 and 1 below and branchConnector is used
            // directly.
            if (!FittingUtils.TrySplitConnectors(connectors, out var mainConnectors, out var branchConnector))
            {
                errorMessage = Language.GetItem("err1");
                return null;
            }

            // A main side joined to a fitting or to nothing yields null here, which is allowed for
            // one side.
            var firstMain = GetConnectedMepCurve(mainConnectors[0]);
            var secondMain = GetConnectedMepCurve(mainConnectors[1]);
            var branch = GetConnectedMepCurve(branchConnector);

            // Since && binds tighter than ||, this fails when both main sides are missing or when
            // the branch is missing; a single missing main side passes.
            if (firstMain == null && secondMain == null || branch == null)
            {
                errorMessage = Language.GetItem("err1");
                return null;
            }

            // Type and system name come from whichever main curve exists, preferring the first.
            var typeReference = firstMain ?? secondMain;
            // CreateWrapper builds a document-only wrapper for a missing side, so both main fields
            // are always set and later code tells them apart through IsValid.
            var context = new TeeContext
            {
                FittingId = tee.Id,
                MainCurveFirst = CreateWrapper(firstMain),
                MainCurveSecond = CreateWrapper(secondMain),
                BranchCurve = new MepCurveWrapper(branch),
                MainCurveTypeId = typeReference.GetTypeId(),
                SystemName = GetSystemName(typeReference)
            };

            // For an existing main curve this records its end farthest from the branch origin; for
            // a missing side it records the tee connector origin and what is plugged into it, so
            // that side still has a target point.
            context.MainFarStart = CreateMainEndSnapshot(
                context.MainCurveFirst,
                mainConnectors[0],
                branchConnector.Origin);
            context.MainFarEnd = CreateMainEndSnapshot(
                context.MainCurveSecond,
                mainConnectors[1],
                branchConnector.Origin);
            context.BranchFarEnd = CreateFarEndSnapshot(context.BranchCurve, branchConnector.Origin);

            // The check above guarantees at least one main curve, so the second is used only when
            // the first is absent.
            var mainCurveForJunction = context.MainCurveFirst.IsValid
                ? context.MainCurveFirst
                : context.MainCurveSecond;
            context.TapPoint = GetJunctionPoint(mainCurveForJunction, context.BranchCurve, branchConnector.Origin);
            context.BranchJunctionPoint = branchConnector.Origin;
            // The angle is measured from the Z axis of the first main connector's coordinate
            // system to the branch direction.
            context.BranchAngle = MepGeometryUtils.GetAngleTo(
                mainConnectors[0].CoordinateSystem.BasisZ,
                context.BranchCurve.Direction);

            return context;
        }

        /// <summary>
        /// Собрать контекст конвертации ответвления в тройник
        /// </summary>
        /// <param name="tap">Ответвление MEP</param>
        /// <param name="errorMessage">Сообщение об ошибке</param>
        /// <returns>Контекст конвертации или null</returns>
        public TapContext AnalyzeTap(FamilyInstance tap, out string errorMessage)
        {
            errorMessage = null;
            // Null when the tap has no connector manager or touches no supported MEP curve.
            var mainCurve = GetTapMainCurve(tap);
            if (mainCurve == null)
            {
                errorMessage = Language.GetItem("err2");
                return null;
            }

            // The branch is the first supported curve joined to a tap connector that is not the
            // main curve; a null connector makes branchCurve null through the null-conditional.
            var branchConnector = GetTapBranchConnector(tap, mainCurve);
            var branchCurve = branchConnector?.GetAllRefConnectors()
                .Select(c => c.Owner)
                .OfType<MEPCurve>()
                .FirstOrDefault(c => c.Id != mainCurve.Id && c.IsSupportedMepCurve());

            if (branchCurve == null)
            {
                errorMessage = Language.GetItem("err2");
                return null;
            }

            var mainWrapper = new MepCurveWrapper(mainCurve);
            var branchOrigin = branchConnector.Origin;
            var branchWrapper = new MepCurveWrapper(branchCurve);
            // TapPoint is where the branch axis meets the main axis, while BranchJunctionPoint
            // keeps the raw connector origin.
            var context = new TapContext
            {
                FittingId = tap.Id,
                MainCurve = mainWrapper,
                BranchCurve = branchWrapper,
                MainCurveTypeId = mainCurve.GetTypeId(),
                SystemName = GetSystemName(mainCurve),
                TapPoint = GetJunctionPoint(mainWrapper, branchWrapper, branchOrigin),
                BranchJunctionPoint = branchOrigin
            };

            // A tap does not split the main curve, so both of the main curve's own ends are
            // recorded instead of the end farthest from the junction.
            context.MainFarStart = CreateEndSnapshot(mainWrapper, mainWrapper.StartPoint);
            context.MainFarEnd = CreateEndSnapshot(mainWrapper, mainWrapper.EndPoint);
            context.BranchFarEnd = CreateFarEndSnapshot(context.BranchCurve, branchOrigin);
            context.BranchAngle = MepGeometryUtils.GetAngleTo(mainWrapper.Direction, context.BranchCurve.Direction);
            return context;
        }

        private static string GetSystemName(MEPCurve mepCurve) =>
            mepCurve.get_Parameter(BuiltInParameter.RBS_SYSTEM_NAME_PARAM)?.AsString();

        /// <summary>
        /// Owners are filtered by IsSupportedMepCurve and only then cast, so a supported owner that
        /// is not an MEPCurve gives null.
        /// </summary>
        private static MEPCurve GetConnectedMepCurve(Connector connector) =>
            connector.GetAllRefConnectors()
                .Select(c => c.Owner)
                .FirstOrDefault(o => o.IsSupportedMepCurve()) as MEPCurve;

        private static MEPCurve GetTapMainCurve(FamilyInstance tap)
        {
            if (tap.MEPModel?.ConnectorManager == null)
                return null;

            // The same curve can be reached through several tap connectors, so curves are
            // de-duplicated by Id, keeping the first occurrence.
            var mepCurves = tap.MEPModel.ConnectorManager.Connectors
                .OfType<Connector>()
                .SelectMany(c => c.GetAllRefConnectors())
                .Select(c => c.Owner)
                .OfType<MEPCurve>()
                .Where(c => c.IsSupportedMepCurve())
                .GroupBy(c => c.Id)
                .Select(g => g.First())
                .ToList();

            if (mepCurves.Count == 0)
                return null;

            if (mepCurves.Count == 1)
                return mepCurves[0];

            // With several candidates the curve carrying a Curve-type connector, one a tap sits on
            // along its body, wins; for a main duct with such a connector and a branch duct with
            // only end connectors, the main duct is chosen. Otherwise the first found is used.
            return mepCurves.FirstOrDefault(IsTapSittingOnBody) ?? mepCurves[0];
        }

        /// <summary>
        /// Only called after GetTapMainCurve returned a curve, which already required MEPModel and
        /// ConnectorManager to be non-null.
        /// </summary>
        private static Connector GetTapBranchConnector(FamilyInstance tap, MEPCurve mainCurve) =>
            tap.MEPModel.ConnectorManager.Connectors
                .OfType<Connector>()
                .FirstOrDefault(c => c.GetAllRefConnectors()
                    .Any(r => r.Owner.Id != mainCurve.Id && r.Owner.IsSupportedMepCurve()));

        /// <summary>
        /// ConnectorType is tested as a bit flag, so any connector whose type includes Curve
        /// counts.
        /// </summary>
        private static bool IsTapSittingOnBody(MEPCurve mepCurve) =>
            mepCurve.ConnectorManager.Connectors
                .OfType<Connector>()
                .Any(c => (c.ConnectorType & ConnectorType.Curve) == ConnectorType.Curve);

        private MepCurveWrapper CreateWrapper(MEPCurve mepCurve) =>
            mepCurve != null
                ? new MepCurveWrapper(mepCurve)
                : new MepCurveWrapper(Document);

        /// <summary>
        /// A valid curve contributes its far end; a missing side falls back to the tee connector
        /// itself and its neighbour.
        /// </summary>
        private static CurveEndSnapshot CreateMainEndSnapshot(
            MepCurveWrapper curve,
            Connector teeConnector,
            XYZ junctionPoint)
        {
            if (curve.IsValid)
                return CreateFarEndSnapshot(curve, junctionPoint);

            return new CurveEndSnapshot(
                teeConnector.Origin,
                teeConnector.GetRefConnector());
        }

        private static CurveEndSnapshot CreateFarEndSnapshot(MepCurveWrapper curve, XYZ junctionPoint) =>
            CreateEndSnapshot(curve, curve.GetFarthestEndPoint(junctionPoint));

        /// <summary>
        /// The connector nearest the end point is taken as that end's connector, and its neighbour
        /// is stored; a missing connector stores null.
        /// </summary>
        private static CurveEndSnapshot CreateEndSnapshot(MepCurveWrapper curve, XYZ endPoint)
        {
            var farEnd = endPoint;
            var farConnector = curve.GetNearestConnector(endPoint);
            return new CurveEndSnapshot(farEnd, farConnector?.GetRefConnector());
        }

        /// <summary>
        /// Falls back in steps: a non-straight main keeps the branch origin, a curved branch
        /// projects the origin onto the main line, and only two straight axes are intersected.
        /// </summary>
        private static XYZ GetJunctionPoint(MepCurveWrapper mainCurve, MepCurveWrapper branchCurve, XYZ branchOrigin)
        {
            if (!(mainCurve.Curve is Line mainLine))
                return branchOrigin;

            if (!branchCurve.IsLine)
                return MepGeometryUtils.ProjectPoint(mainLine, branchOrigin);

            var branchEnd = branchCurve.GetFarthestEndPoint(branchOrigin);
            // The direction points from the far end toward the origin, i.e. toward the main;
            // origin (0,1,0) and far end (0,5,0) give (0,-1,0), which meets a main along the X
            // axis at (0,0,0).
            var branchCenterLineDirection = (branchOrigin - branchEnd).Normalize();
            var junctionPoint = MepGeometryUtils.GetAxisIntersection(
                branchOrigin,
                branchCenterLineDirection,
                mainLine.GetEndPoint(0),
                mainLine.Direction);

            // When the axes have no intersection point, the branch origin is projected onto the
            // main line instead.
            return junctionPoint ?? MepGeometryUtils.ProjectPoint(mainLine, branchOrigin);
        }
    }
}

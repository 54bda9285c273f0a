using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using RenbeRia.Utils;
using syriRix.Models;
using syriRix.Models.Equipment;
using syriRix.Models.MepCurves;
using syriRix.Utils;
using ModPlusAPI;
using ModPlusAPI.Enums;
using ModPlusAPI.Exceptions;
using Language = ModPlusAPI.Language;

namespace syriRix.Services
{
    internal class DiffuserToDuctConnectService : BaseConnectService
    {
        private readonly IList<ElementId> _ductIds;
        private readonly IList<AirTerminalWrapper> _diffusers;

        public DiffuserToDuctConnectService(
            IList<ElementId> ductIds, 
            IList<AirTerminalWrapper> diffusers)
        {
            _ductIds = ductIds;
            _diffusers = diffusers;
        }

        public override void Connect(Abstractions.ISettings settings)
        {
            var settingsTyped = (ViewModels.DiffuserToDuctConnectSettingsContext)settings;

            using (var tg = new TransactionGroup(Document, Language.GetItem("t5")))
            {
                tg.Start();

                List<AirTerminalWrapper> notConnected = new List<AirTerminalWrapper>();
                foreach (AirTerminalWrapper diffuser in _diffusers)
                {
                    var res = 
                        ConnectDiffuser(
                            diffuser, 
                            settingsTyped.ByShapeDiffuserSettingsList.First(
                                s => s.Shape == diffuser.UnusedConnectors.First().Shape), 
                            true);
                    if (res != null)
                        notConnected.Add(res);
                }

                foreach (AirTerminalWrapper diffuser in notConnected)
                {
                    var _ = ConnectDiffuser(
                        diffuser,
                        settingsTyped.ByShapeDiffuserSettingsList.First(
                            s => s.Shape == diffuser.UnusedConnectors.First().Shape), 
                        false);
                }

                tg.Assimilate();
            }
        }

        /// <summary>Коннектор для диффузора</summary>
        /// <param name="diffuser">Диффузор</param>
        /// <param name="settings">Настройки коннектора</param>
        /// <param name="skipPerpendicular">Пропускать диффузоры, которые нельзя присоединить к параллельному воздуховоду. 
        /// Делаю проход по параллельным воздуховодам, затем по перпендикулярным (в случае неудачного
        /// присоединения к параллельному воздуховоду)</param>
        /// <returns>Пропущенный диффузор для повторного прохода, иначе null</returns>
        private AirTerminalWrapper ConnectDiffuser(
            AirTerminalWrapper diffuser, 
            ByShapeDiffuserSettings settings,
            bool skipPerpendicular)
        {
#if !DEBUG
            try
            {
#endif
                var connector = diffuser.UnusedConnectors.First();
                var duct = GetNearestDuct(connector);
                var pointOnDuctLocationCurve =
                    RenbeRia.Utils.GeometryUtils.ProjectOnto(
                        Plane.CreateByNormalAndOrigin(
                            connector.CoordinateSystem.BasisZ,
                            duct.LocationCurve.GetEndPoint(0)),
                        connector.Origin);

                // Коннектор слишком близко к воздуховоду
                if ((connector.Shape == ConnectorProfileType.Round
                     && connector.Origin.DistanceTo(pointOnDuctLocationCurve) < connector.Diameter) ||
                    ((connector.Shape is ConnectorProfileType.Rectangular or ConnectorProfileType.Oval)
                     && connector.Origin.DistanceTo(pointOnDuctLocationCurve) < Math.Max(connector.Height,
                         connector.Width)))
                {
                    ResultService.Add(
                        Language.GetItem("err1"),
                        diffuser.Id.ToString(),
                        ResultItemType.Error);
                    return null;
                }

                var pointOnDuct = duct.LocationCurve.Project(pointOnDuctLocationCurve).XYZPoint;
                var flexDuctLength = settings.FlexDuctLength.MmToFt();

                // Гибкая вставка не влезает
                if (settings.CreateFlexConnection
                    && pointOnDuctLocationCurve.DistanceTo(pointOnDuct) +
                    connector.Origin.DistanceTo(pointOnDuctLocationCurve) < flexDuctLength)
                {
                    ResultService.Add(
                        Language.GetItem("err2"),
                        diffuser.Id.ToString(),
                        ResultItemType.Error);
                    return null;
                }

                if (duct.LocationCurve is Line ductLine
                    && (pointOnDuct - pointOnDuctLocationCurve).Normalize()
                        .IsParallelTo(ductLine.Direction)
                    && duct.MatchEndPoint(pointOnDuct))
                {
                    using (Transaction t = new Transaction(Document, "Diffuser connect"))
                    {
                        var options = t.GetFailureHandlingOptions();
                        options.SetFailuresPreprocessor(new FailureProcessor());
                        t.SetFailureHandlingOptions(options);

                        t.Start();

                        if (settings.CreateFlexConnection)
                        {
                            if (connector.Origin.DistanceTo(pointOnDuctLocationCurve) > flexDuctLength)
                            {
                                duct.StretchToPoint(pointOnDuctLocationCurve);
                                var flexDuctBegin =
                                    connector.Origin
                                    + (pointOnDuctLocationCurve - connector.Origin).Normalize() * flexDuctLength;

                                var newDuct = new DuctWrapper(Duct.Create(
                                    Document,
                                    duct.SystemTypeId,
                                    settings.ConnectionDuctType.DuctType.Id,
                                    GetLevelId(duct),
                                    pointOnDuctLocationCurve,
                                    flexDuctBegin));
                                newDuct.SetSizeFrom(connector);
                                NewElbowFitting(duct.GetNearestUnusedConnector(pointOnDuctLocationCurve),
                                    newDuct.GetNearestUnusedConnector(pointOnDuctLocationCurve));
                                var newFlexDuct = new FlexDuctWrapper(
                                    Document.Create.NewFlexDuct(
                                        newDuct.GetNearestUnusedConnector(pointOnDuctLocationCurve),
                                        connector.Connector,
                                        settings.FlexDuctType.FlexDuctType));
                                newFlexDuct.SetSizeFrom(connector);
                                connector.Connector
                                    .ConnectTo(newFlexDuct.GetNearestUnusedConnector(connector.Origin));
                            }
                            else
                            {
                                var flexDuctBegin =
                                    pointOnDuctLocationCurve
                                    + (pointOnDuct - pointOnDuctLocationCurve).Normalize() * flexDuctLength;
                                duct.StretchToPoint(flexDuctBegin);
                                var newFlexDuct = new FlexDuctWrapper(
                                    Document.Create.NewFlexDuct(
                                        duct.GetNearestUnusedConnector(flexDuctBegin),
                                        connector.Connector,
                                        settings.FlexDuctType.FlexDuctType));
                                newFlexDuct.SetSizeFrom(connector);
                                connector.Connector
                                    .ConnectTo(newFlexDuct.GetNearestUnusedConnector(connector.Origin));
                            }
                        }
                        else
                        {
                            duct.StretchToPoint(pointOnDuctLocationCurve);
                            var newDuct = new DuctWrapper(Duct.Create(
                                Document,
                                duct.SystemTypeId,
                                settings.ConnectionDuctType.DuctType.Id,
                                GetLevelId(duct),
                                pointOnDuctLocationCurve,
                                connector.Origin));
                            newDuct.SetSizeFrom(connector);
                            connector.Connector
                                .ConnectTo(newDuct.GetNearestUnusedConnector(connector.Origin));
                            NewElbowFitting(duct.GetNearestUnusedConnector(pointOnDuctLocationCurve),
                                newDuct.GetNearestUnusedConnector(pointOnDuctLocationCurve));
                        }

                        t.Commit();
                    }
                }
                else
                {
                    if (skipPerpendicular)
                        return diffuser;
                    var flexDuctBegin = settings.CreateFlexConnection
                        ? pointOnDuctLocationCurve
                          + (pointOnDuct - pointOnDuctLocationCurve).Normalize() * settings.FlexDuctLength.MmToFt()
                        : pointOnDuctLocationCurve;

                    using (Transaction t = new Transaction(Document, "Diffuser connect"))
                    {
                        var options = t.GetFailureHandlingOptions();
                        options.SetFailuresPreprocessor(new FailureProcessor());
                        t.SetFailureHandlingOptions(options);

                        t.Start();

                        if (duct.LocationCurve is Line locationLine
                            && !(pointOnDuct - pointOnDuctLocationCurve).Normalize()
                                .IsPerpendicularTo(locationLine.Direction))
                        {
                            Plane pl = Plane.CreateByNormalAndOrigin(
                                locationLine.Direction.CrossProduct(XYZ.BasisZ),
                                locationLine.Origin);
                            pointOnDuct = RenbeRia.Utils.GeometryUtils.ProjectOnto(pl, pointOnDuctLocationCurve);

                            var distance = duct.GetMaxSize() * 2;
                            if (duct.StartPoint.DistanceTo(pointOnDuct) > duct.EndPoint.DistanceTo(pointOnDuct))
                            {
                                // extend to end
                                duct.SetCurve(Line.CreateBound(
                                    duct.StartPoint,
                                    pointOnDuct + (duct.EndPoint - duct.StartPoint).Normalize() * distance));
                            }
                            else
                            {
                                // extend to start
                                duct.SetCurve(Line.CreateBound(
                                    pointOnDuct + (duct.StartPoint - duct.EndPoint).Normalize() * distance,
                                    duct.EndPoint));
                            }

                            flexDuctBegin = settings.CreateFlexConnection
                                ? pointOnDuctLocationCurve
                                  + (pointOnDuct - pointOnDuctLocationCurve).Normalize() * flexDuctLength
                                : pointOnDuctLocationCurve;
                        }

                        var newDuct = new DuctWrapper(Duct.Create(
                            Document,
                            duct.SystemTypeId,
                            settings.ConnectionDuctType.DuctType.Id,
                            GetLevelId(duct),
                            pointOnDuct,
                            flexDuctBegin));
                        newDuct.SetSizeFrom(connector);

                        var mepCurveToBreak = ElementId.InvalidElementId;
                        if (newDuct.Type.PreferredJunctionType == JunctionType.Tee)
                        {
                            mepCurveToBreak = MechanicalUtils.BreakCurve(Document, duct.Id, pointOnDuct);
                            var mepCurve = new DuctWrapper((Duct)Document.GetElement(mepCurveToBreak));
                            NewTeeFitting(
                                duct.GetNearestUnusedConnector(pointOnDuct),
                                mepCurve.GetNearestUnusedConnector(pointOnDuct),
                                newDuct.GetNearestUnusedConnector(pointOnDuct));
                        }
                        else
                        {
                            NewTakeoffFitting(
                                newDuct.GetNearestUnusedConnector(pointOnDuct),
                                duct.MepCurve);
                        }

                        if (settings.CreateFlexConnection)
                        {
                            if (connector.Origin.DistanceTo(pointOnDuctLocationCurve) > flexDuctLength)
                            {
                                newDuct.StretchToPoint(pointOnDuctLocationCurve);
                                var flexDuctConnectPoint =
                                    connector.Origin
                                    + (pointOnDuctLocationCurve - connector.Origin).Normalize() * flexDuctLength;

                                var connectDuct = new DuctWrapper(Duct.Create(
                                    Document,
                                    duct.SystemTypeId,
                                    settings.ConnectionDuctType.DuctType.Id,
                                    GetLevelId(duct),
                                    pointOnDuctLocationCurve,
                                    flexDuctConnectPoint));
                                connectDuct.SetSizeFrom(connector);

                                NewElbowFitting(
                                    newDuct.GetNearestUnusedConnector(pointOnDuctLocationCurve),
                                    connectDuct.GetNearestUnusedConnector(pointOnDuctLocationCurve));

                                var newFlexDuct = new FlexDuctWrapper(
                                    Document.Create.NewFlexDuct(
                                        connectDuct.GetNearestUnusedConnector(pointOnDuctLocationCurve),
                                        connector.Connector,
                                        settings.FlexDuctType.FlexDuctType));
                                newFlexDuct.SetSizeFrom(connector);
                                connector.Connector
                                    .ConnectTo(newFlexDuct.GetNearestUnusedConnector(connector.Origin));
                            }
                            else
                            {
                                var newFlexDuct = new FlexDuctWrapper(
                                    Document.Create.NewFlexDuct(
                                        newDuct.GetNearestUnusedConnector(pointOnDuctLocationCurve),
                                        connector.Connector,
                                        settings.FlexDuctType.FlexDuctType));
                                newFlexDuct.SetSizeFrom(connector);
                                connector.Connector
                                    .ConnectTo(newFlexDuct.GetNearestUnusedConnector(connector.Origin));
                            }
                        }
                        else
                        {
                            var newDuctLast = new DuctWrapper(Duct.Create(
                                Document,
                                newDuct.SystemTypeId,
                                newDuct.TypeId,
                                GetLevelId(newDuct),
                                pointOnDuctLocationCurve,
                                connector.Origin));
                            newDuctLast.SetSizeFrom(connector);
                            connector.Connector
                                .ConnectTo(newDuctLast.GetNearestUnusedConnector(connector.Origin));
                            NewElbowFitting(newDuct.GetNearestUnusedConnector(pointOnDuctLocationCurve),
                                newDuctLast.GetNearestUnusedConnector(pointOnDuctLocationCurve));
                        }

                        if (mepCurveToBreak != ElementId.InvalidElementId)
                            _ductIds.Add(mepCurveToBreak);

                        t.Commit();
                    }
                }
#if !DEBUG
            }
            catch (UserException ex)
            {
                ResultService.Add(ex.Message, diffuser.Id.ToString(), ResultItemType.Error);
            }
            catch (Exception ex)
            {
                ResultService.Add(
                    $"{Language.GetItem("err3")}: {ex.GetType()}: {ex.Message}",
                    diffuser.Id.ToString(),
                    ResultItemType.Error);
            }

#endif
            return null;
        }

        private DuctWrapper GetNearestDuct(ConnectorWrapper connector)
        {
            Duct nd = null;
            double nm = double.NaN;
            foreach (ElementId ductId in _ductIds)
            {
                if (Document.GetElement(ductId) is Duct duct)
                {
                    var distance = ((LocationCurve)duct.Location).Curve.Project(connector.Origin).Distance;
                    if (double.IsNaN(nm) || distance < nm)
                    {
                        nd = duct;
                        nm = distance;
                    }
                }
            }

            return new DuctWrapper(nd);
        }

        private ElementId GetLevelId(DuctWrapper duct)
        {
            if (duct.LevelId == null || duct.LevelId == ElementId.InvalidElementId)
            {
                return syriRix.Utils.GeometryUtils.FindNearestUnderLevel(duct.StartPoint).Id;
            }

            return duct.LevelId;
        }

        private void NewElbowFitting(Connector connector1, Connector connector2)
        {
            try
            {
                Document.Create.NewElbowFitting(connector1, connector2);
            }
            catch (Exception ex)
            {
                throw new UserException($"{Language.GetItem("err4")}: {ex.GetType().Name}: \"{ex.Message}\". {Language.GetItem("err5")}");
            }
        }

        private void NewTeeFitting(Connector connector1, Connector connector2, Connector connector3)
        {
            try
            {
                Document.Create.NewTeeFitting(connector1, connector2, connector3);
            }
            catch (Exception ex)
            {
                throw new UserException($"{Language.GetItem("err6")}: {ex.GetType().Name}: \"{ex.Message}\". {Language.GetItem("err5")}");
            }
        }

        private void NewTransitionFitting(Connector connector1, Connector connector2)
        {
            try
            {
                Document.Create.NewTransitionFitting(connector1, connector2);
            }
            catch (Exception ex)
            {
                throw new UserException($"{Language.GetItem("err7")}: {ex.GetType().Name}: \"{ex.Message}\". {Language.GetItem("err5")}");
            }
        }
        
        private void NewTakeoffFitting(Connector connector, MEPCurve mepCurve)
        {
            try
            {
                Document.Create.NewTakeoffFitting(connector, mepCurve);
            }
            catch (Exception ex)
            {
                throw new UserException($"{Language.GetItem("err8")}: {ex.GetType().Name}: \"{ex.Message}\". {Language.GetItem("err5")}");
            }
        }

        private class FailureProcessor : IFailuresPreprocessor
        {
            /// <inheritdoc />
            public FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor)
            {
                var messages = failuresAccessor.GetFailureMessages();
                var skip = false;
                foreach (var message in messages)
                {
                    Guid guid = message.GetFailureDefinitionId().Guid;
                    if (guid == Guid.Parse("1643aec9-a57a-4eec-a30e-2cae191b350d"))
                    {
                        skip = true;
                        message.SetCurrentResolutionType(FailureResolutionType.DetachElements);
                        failuresAccessor.ResolveFailure(message);
                    }
                    if (guid == Guid.Parse("0d5f227d-a4fd-4bc2-b539-1a13cd9a9173"))
                    {
                        skip = true;
                        message.SetCurrentResolutionType(FailureResolutionType.DetachElements);
                        failuresAccessor.ResolveFailure(message);
                    }
                }

                return skip ? FailureProcessingResult.ProceedWithCommit : FailureProcessingResult.Continue;
            }
        }
    }
}

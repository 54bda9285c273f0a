using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using ixriDor.DataContexts.SplitMethodContexts;
using ixriDor.DataContexts.SplitMethodContexts.Contracts;
using ixriDor.Models;
using ModPlusAPI;
using RenbeRia.Utils;

namespace ixriDor.Services;

/// <summary>
/// Сервис разрезания линейных MEP-элементов: в точках разреза элемент делится, части соединяются муфтой
/// (или напрямую, если муфта не подобрана)
/// </summary>
public class SplitService
{
    /// <summary>
    /// The active document (the window that calls the service is modeless)
    /// </summary>
    private static Document Doc => RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Document;

    /// <summary>
    /// Разрезать элементы способом контекста
    /// </summary>
    /// <param name="context">Контекст способа разрезания</param>
    /// <param name="mepCurves">Элементы</param>
    public void Split(ISplitMethodContext context, List<MepCurveWrapper> mepCurves)
    {
        using var transactionGroup = new TransactionGroup(Doc, Language.GetPluginLocalName(ModPlusConnector.Instance));
        transactionGroup.Start();
        foreach (var mepCurve in mepCurves.Where(c => c.MepCurve.IsValidObject && c.Curve is Line))
        {
            var points = GetSplitPoints(context, mepCurve);
            if (points.Count == 0)
                continue;

            using var transaction = new Transaction(Doc, "Split");
            transaction.Start();
            // The curve keeps its start part at each break, so the points are taken from its end backwards
            foreach (var point in points.OrderByDescending(p => p.DistanceTo(mepCurve.StartPoint)))
                Break(mepCurve.MepCurve, point);
            transaction.Commit();
        }

        transactionGroup.Assimilate();
    }

    /// <summary>
    /// Точки разреза оси элемента
    /// </summary>
    private static List<XYZ> GetSplitPoints(ISplitMethodContext context, MepCurveWrapper mepCurve)
    {
        var length = mepCurve.StartPoint.DistanceTo(mepCurve.EndPoint);
        switch (context)
        {
            case ByLevelsContext byLevelsContext:
                var offset = byLevelsContext.Offset.MmToFt();
                return byLevelsContext.Levels
                    .Where(l => l.IsChecked)
                    .Select(l => mepCurve.GetSplitPoint(Plane.CreateByNormalAndOrigin(XYZ.BasisZ, new XYZ(0, 0, l.Z + offset))))
                    .Where(p => p != null)
                    .ToList();
            case ByReferencePlanesContext byReferencePlanesContext:
                return byReferencePlanesContext.ReferencePlanes
                    .Where(mepCurve.CanBeSplittedBy)
                    .Select(p => mepCurve.GetSplitPoint(p.Plane))
                    .ToList();
            case MaximumLenghtContext maximumLenghtContext when maximumLenghtContext.MaximumLength > 0:
                // Equal parts, each not longer than the maximum
                return GetPointsByCount(mepCurve, (int)Math.Ceiling((length / maximumLenghtContext.MaximumLength.MmToFt()) - 1e-9));
            case ExactLenghtContext exactLenghtContext when exactLenghtContext.ExactLength > 0:
                // Parts of the length from the start; the last part takes the remainder
                var exactLength = exactLenghtContext.ExactLength.MmToFt();
                return Enumerable.Range(1, (int)Math.Ceiling((length / exactLength) - 1e-9) - 1)
                    .Select(i => mepCurve.StartPoint + (mepCurve.Direction * exactLength * i))
                    .ToList();
            case CountContext countContext:
                return GetPointsByCount(mepCurve, countContext.Count);
            default:
                return new List<XYZ>();
        }
    }

    private static List<XYZ> GetPointsByCount(MepCurveWrapper mepCurve, int count)
    {
        var length = mepCurve.StartPoint.DistanceTo(mepCurve.EndPoint);
        return Enumerable.Range(1, Math.Max(count - 1, 0))
            .Select(i => mepCurve.StartPoint + (mepCurve.Direction * length * i / count))
            .ToList();
    }

    /// <summary>
    /// Разделить элемент в точке: элемент кончается в ней, новый элемент продолжает его до прежнего конца
    /// </summary>
    private void Break(MEPCurve mepCurve, XYZ point)
    {
        var newMepCurve = (MEPCurve)Doc.GetElement(mepCurve switch
        {
            Pipe => PlumbingUtils.BreakCurve(Doc, mepCurve.Id, point),
            Duct => MechanicalUtils.BreakCurve(Doc, mepCurve.Id, point),
            _ => BreakByCopy(mepCurve, point)
        });

        var connector1 = mepCurve.GetNearestConnector(point);
        var connector2 = newMepCurve.GetNearestConnector(point);
        try
        {
            Doc.Create.NewUnionFitting(connector1, connector2);
        }
        catch (Autodesk.Revit.Exceptions.InvalidOperationException)
        {
            connector1.ConnectTo(connector2);
        }
    }

    /// <summary>
    /// Разделить копированием элемент, для которого в Revit нет разделения (лоток, короб): копия продолжает
    /// элемент от точки и принимает то, что было присоединено к его концу
    /// </summary>
    private ElementId BreakByCopy(MEPCurve mepCurve, XYZ point)
    {
        var line = ((LocationCurve)mepCurve.Location).Curve;
        var endConnector = mepCurve.GetNearestConnector(line.GetEndPoint(1));
        var joined = endConnector.AllRefs.OfType<Connector>().Where(c => c.Owner.Id != mepCurve.Id).ToList();
        joined.ForEach(endConnector.DisconnectFrom);

        var copy = (MEPCurve)Doc.GetElement(ElementTransformUtils.CopyElement(Doc, mepCurve.Id, XYZ.Zero).First());
        ((LocationCurve)mepCurve.Location).Curve = Line.CreateBound(line.GetEndPoint(0), point);
        ((LocationCurve)copy.Location).Curve = Line.CreateBound(point, line.GetEndPoint(1));
        joined.ForEach(copy.GetNearestConnector(line.GetEndPoint(1)).ConnectTo);
        return copy.Id;
    }
}

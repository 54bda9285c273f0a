using System;
using System.Linq;
using Autodesk.Revit.DB;
using ixriDor.Models.Contracts;

namespace ixriDor.Models;

/// <summary>
/// Обертка для линейного MEP-элемента (трубы, воздуховода, лотка, короба) с прямой осью
/// </summary>
public class MepCurveWrapper : ISplitElement
{
    /// <summary>
    /// Расстояние от концов, ближе которого элемент не разрезается
    /// </summary>
    private const double Tolerance = 0.001;

    public MepCurveWrapper(MEPCurve mepCurve)
    {
        MepCurve = mepCurve;
        Id = mepCurve.Id;
        AssignProperties();
    }

    /// <summary>
    /// Элемент Revit
    /// </summary>
    public MEPCurve MepCurve { get; }

    /// <summary>
    /// Id элемента
    /// </summary>
    public ElementId Id { get; }

    /// <summary>
    /// Ось элемента
    /// </summary>
    public Curve Curve { get; private set; }

    /// <summary>
    /// Начало оси
    /// </summary>
    public XYZ StartPoint { get; private set; }

    /// <summary>
    /// Конец оси
    /// </summary>
    public XYZ EndPoint { get; private set; }

    /// <summary>
    /// Направление оси от начала к концу
    /// </summary>
    public XYZ Direction { get; private set; }

    /// <summary>
    /// Торцевой коннектор в начале оси
    /// </summary>
    public Connector FirstConnector => GetEndConnector(StartPoint);

    /// <summary>
    /// Торцевой коннектор в конце оси
    /// </summary>
    public Connector SecondConnector => GetEndConnector(EndPoint);

    /// <inheritdoc />
    public double GetTopZ() => Math.Max(StartPoint.Z, EndPoint.Z);

    /// <inheritdoc />
    public double GetBottomZ() => Math.Min(StartPoint.Z, EndPoint.Z);

    /// <inheritdoc />
    public bool CanBeSplittedBy(ISplitByElement splitByElement) => GetSplitPoint(splitByElement.Plane) != null;

    /// <summary>
    /// Точка пересечения оси с плоскостью или null, если плоскость не пересекает ось между концами
    /// </summary>
    /// <param name="plane">Плоскость</param>
    public XYZ GetSplitPoint(Plane plane)
    {
        var start = plane.Normal.DotProduct(StartPoint - plane.Origin);
        var end = plane.Normal.DotProduct(EndPoint - plane.Origin);
        if (start * end >= 0)
            return null;

        var point = StartPoint + ((EndPoint - StartPoint) * (start / (start - end)));
        return point.DistanceTo(StartPoint) > Tolerance && point.DistanceTo(EndPoint) > Tolerance ? point : null;
    }

    /// <summary>
    /// Перенести ближайший к точке конец оси в точку
    /// </summary>
    /// <param name="point">Точка</param>
    /// <param name="assignProperties">Перечитать ось, ее концы и направление из элемента</param>
    public void StretchToPoint(XYZ point, bool assignProperties)
    {
        var line = (Line)((LocationCurve)MepCurve.Location).Curve;
        ((LocationCurve)MepCurve.Location).Curve = line.GetEndPoint(0).DistanceTo(point) > line.GetEndPoint(1).DistanceTo(point)
            ? Line.CreateBound(line.GetEndPoint(0), point)
            : Line.CreateBound(point, line.GetEndPoint(1));
        if (assignProperties)
            AssignProperties();
    }

    private void AssignProperties()
    {
        Curve = ((LocationCurve)MepCurve.Location).Curve;
        StartPoint = Curve.GetEndPoint(0);
        EndPoint = Curve.GetEndPoint(1);
        Direction = (EndPoint - StartPoint).Normalize();
    }

    private Connector GetEndConnector(XYZ point) => MepCurve.ConnectorManager.Connectors.OfType<Connector>()
        .Where(c => c.ConnectorType == ConnectorType.End)
        .OrderBy(c => c.Origin.DistanceTo(point))
        .FirstOrDefault();
}

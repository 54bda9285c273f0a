namespace zenneTec.Models;

using System;
using System.Linq;
using Autodesk.Revit.DB;
using RenbeRia;
using Utils;

/// <summary>
/// An end connector of a tap whose section differs from the connector joined to it. Holds only ids: the tap
/// and its connector are looked up in the active document on every access, so the sizes are current.
/// </summary>
public class TapSizeMismatch
{
    public TapSizeMismatch(ElementId tapId, int connectorId, ConnectorProfileType shape)
    {
        TapId = tapId;
        ConnectorId = connectorId;
        Shape = shape;
    }

    public ElementId TapId { get; }

    public int ConnectorId { get; }

    public ConnectorProfileType Shape { get; }

    /// <summary>
    /// The connector of the tap, or null once the tap is gone
    /// </summary>
    public Connector TapConnector =>
        (ModPlus.UiApplication.ActiveUIDocument.Document.GetElement(TapId) as FamilyInstance)?
        .MEPModel?.ConnectorManager?.Lookup(ConnectorId);

    /// <summary>
    /// Sizes of the tap connector: the radius, or the width and height
    /// </summary>
    public double[] TapSizes => TapConnector?.GetSizeValues().ToArray() ?? Array.Empty<double>();

    /// <summary>
    /// Sizes of the connector joined to the tap, in the order of the tap connector's sizes
    /// </summary>
    public double[] PipeSizes =>
        TapConnector is { } connector && connector.GetRefConnector() is { } refConnector
            ? refConnector.GetSizeValuesAlignedTo(connector)
            : Array.Empty<double>();
}

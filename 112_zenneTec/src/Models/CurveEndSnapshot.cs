/*
 * Records one curve end's point and, when a valid connector is attached there, the neighbour's id
 * and that connector's origin, so the end can be reconnected later.
 */
namespace zenneTec.Models;

using Autodesk.Revit.DB;

public class CurveEndSnapshot
{
    public CurveEndSnapshot(XYZ point, Connector refConnector)
    {
        Point = point;

        if (refConnector is not { IsValidObject: true })
            return;

        NeighbourId = refConnector.Owner.Id;
        NeighbourConnectorOrigin = refConnector.Origin;
    }

    public XYZ Point { get; }

    public ElementId NeighbourId { get; }

    public XYZ NeighbourConnectorOrigin { get; }
    
    /// <summary>
    /// False when no valid connector was passed, because NeighbourId then stays null.
    /// </summary>
    public bool HasNeighbour => NeighbourId is not null && NeighbourId != ElementId.InvalidElementId;
}

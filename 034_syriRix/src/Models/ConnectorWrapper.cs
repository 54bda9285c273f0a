/*
 * Snapshots a Revit connector's shape, origin, coordinate system and sizes when it is constructed,
 * while ConnectTo forwards to the live connector.
 */
using Autodesk.Revit.DB;

namespace syriRix.Models
{
    internal class ConnectorWrapper
    {
        public ConnectorWrapper(Connector connector)
        {
            Connector = connector;
            Shape = connector.Shape;
            Origin = connector.Origin;
            CoordinateSystem = connector.CoordinateSystem;
            // Only round and rectangular profiles get sizes; for oval or other profiles Diameter,
            // Width and Height stay 0.
            if (Shape == ConnectorProfileType.Round)
            {
                // A radius of 0.25 gives a Diameter of 0.5.
                Diameter = connector.Radius * 2;
            }
            else if (Shape == ConnectorProfileType.Rectangular)
            {
                Width = connector.Width;
                Height = connector.Height;
            }
        }

        public Connector Connector { get; }

        public ConnectorProfileType Shape { get; }

        public XYZ Origin { get; }

        public Transform CoordinateSystem { get; }

        public double Diameter { get; }

        public double Width { get; }

        public double Height { get; }

        public void ConnectTo(ConnectorWrapper connector)
        {
            Connector.ConnectTo(connector.Connector);
        }

        public void ConnectTo(Connector connector)
        {
            Connector.ConnectTo(connector);
        }

        /// <summary>
        /// Uses the origins captured at construction, so later moves of either element are not
        /// reflected.
        /// </summary>
        public double DistanceTo(ConnectorWrapper connector)
        {
            return Origin.DistanceTo(connector.Origin);
        }
    }
}

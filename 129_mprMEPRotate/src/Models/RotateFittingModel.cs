/*
 * Picks two connectors of a fitting for a rotate-to-direction operation. AxisConnector's normal
 * becomes the rotation axis, and DirectionConnector is the one turned toward a target. How they
 * are chosen depends on whether only the fitting rotates or a chain of elements does.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using RenbeRia.Utils;
using System.Collections.Generic;
using System.Linq;

namespace mprMEPRotate.Models
{
    public class RotateFittingModel
    {
        public RotateFittingModel(Element fitting, List<ElementId> rotationElementIds)
        {
            Fitting = (FamilyInstance)fitting;
            RotationElementIds = rotationElementIds;
            Initialization();
        }
        
        private FamilyInstance Fitting { get; }

        public List<ElementId> RotationElementIds { get; }
        
        public Connector DirectionConnector { get; private set; }

        public Connector AxisConnector { get; private set; }

        private void Initialization()
        {
            // A single id means only the fitting rotates, so connectors are chosen by connection
            // state alone.
            if (RotationElementIds.Count == 1)
            {
                // With exactly one connected end, that end is the axis, and the direction is the
                // first free end not parallel to it. First throws if no connector matches.
                if (Fitting.MEPModel.ConnectorManager.Connectors.OfType<Connector>().Count(c => c.IsConnected) == 1)
                {
                    AxisConnector = Fitting.MEPModel.ConnectorManager.Connectors.OfType<Connector>().First(c => c.IsConnected);
                    DirectionConnector = Fitting.MEPModel.ConnectorManager.Connectors.OfType<Connector>()
                        .First(c => !c.IsConnected && !c.CoordinateSystem.BasisZ.IsParallelTo(AxisConnector.CoordinateSystem.BasisZ));
                }
                else
                {
                    // With zero or several connected ends, the first free end is the direction,
                    // and the first connected end not parallel to it is the axis.
                    DirectionConnector = Fitting.MEPModel.ConnectorManager.Connectors.OfType<Connector>().First(c => !c.IsConnected);
                    AxisConnector = Fitting.MEPModel.ConnectorManager.Connectors.OfType<Connector>()
                        .First(c => c.IsConnected && !c.CoordinateSystem.BasisZ.IsParallelTo(DirectionConnector.CoordinateSystem.BasisZ));
                }
            }
            else
            {

                // In a chain, the direction is the first connector linked to an element that will
                // rotate.
                foreach (Connector connector in Fitting.MEPModel.ConnectorManager.Connectors)
                {
                    if (connector.AllRefs.OfType<Connector>().Any(c => RotationElementIds.Contains(c.Owner.Id)))
                    {
                        DirectionConnector = connector;
                        break;
                    }
                }

                // The axis is the first connector that links to no rotating element and is not
                // parallel to the direction. If none matches, AxisConnector stays null.
                foreach (Connector connector in Fitting.MEPModel.ConnectorManager.Connectors)
                {
                    if (!connector.AllRefs.OfType<Connector>().Any(c => RotationElementIds.Contains(c.Owner.Id)) 
                        && !connector.CoordinateSystem.BasisZ.IsParallelTo(DirectionConnector.CoordinateSystem.BasisZ))
                    {
                        AxisConnector = connector;
                        break;
                    }
                }
            }
        }
    }
}

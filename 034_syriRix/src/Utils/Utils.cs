/*
 * Extension helpers for MEP elements and curves. Two of them find the connector nearest to a point
 * among an element's unused or used connectors. Another compares two MEP curves of the same Revit
 * class by their live size properties. Unlike `DuctUtils`, the comparison reads sizes straight
 * from the elements and their types, so no cached values are involved.
 */
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using ModPlusAPI;
using syriRix.Models;

namespace syriRix.Utils
{
    internal static class Utils
    {
        /// <summary>
        /// Returns the Revit connector of the unused connector whose origin is closest to `point`.
        /// NaN marks that no candidate has been seen yet. Returns null when there are no unused
        /// connectors. On equal distances, the first one is kept.
        /// </summary>
        public static Connector GetNearestUnusedConnector(this IMEPElement mepElement, XYZ point)
        {
            Connector result = null;
            var minDistance = double.NaN;

            foreach (var connectorWrapper in mepElement.GetUnusedConnectors())
            {
                var distance = point.DistanceTo(connectorWrapper.Origin);
                if (double.IsNaN(minDistance) || distance < minDistance)
                {
                    minDistance = distance;
                    result = connectorWrapper.Connector;
                }
            }

            return result;
        }

        /// <summary>
        /// Same search as `GetNearestUnusedConnector`, but over connectors that are already in use.
        /// It returns null if none are connected.
        /// </summary>
        public static Connector GetNearestUsedConnector(this IMEPElement mepElement, XYZ point)
        {
            Connector result = null;
            var minDistance = double.NaN;

            foreach (var connectorWrapper in mepElement.GetUsedConnectors())
            {
                var distance = point.DistanceTo(connectorWrapper.Origin);
                if (double.IsNaN(minDistance) || distance < minDistance)
                {
                    minDistance = distance;
                    result = connectorWrapper.Connector;
                }
            }

            return result;
        }

        /// <summary>
        /// Throws when the two curves are of different classes; ducts and pipes of differing shapes
        /// never count as the same size.
        /// </summary>
        public static bool HasSameSize(MepCurveWrapper mepCurve1, MepCurveWrapper mepCurve2)
        {
            // For ducts and pipes, the shape comes from the element's type. Round compares
            // diameters. Rectangular and oval compare width and height, each within 0.0001.
            if (mepCurve1.MepCurve is Duct duct1 && mepCurve2.MepCurve is Duct duct2)
            {
                if (duct1.DuctType.Shape == ConnectorProfileType.Round &&
                    duct2.DuctType.Shape == ConnectorProfileType.Round)
                    return Math.Abs(duct1.Diameter - duct2.Diameter) < 0.0001;
                if (duct1.DuctType.Shape == ConnectorProfileType.Rectangular &&
                    duct2.DuctType.Shape == ConnectorProfileType.Rectangular)
                    return Math.Abs(duct1.Width - duct2.Width) < 0.0001 &&
                           Math.Abs(duct1.Height - duct2.Height) < 0.0001;
                if (duct1.DuctType.Shape == ConnectorProfileType.Oval &&
                    duct2.DuctType.Shape == ConnectorProfileType.Oval)
                    return Math.Abs(duct1.Width - duct2.Width) < 0.0001 &&
                           Math.Abs(duct1.Height - duct2.Height) < 0.0001;
                return false;
            }

            if (mepCurve1.MepCurve is Pipe pipe1 && mepCurve2.MepCurve is Pipe pipe2)
            {
                if (pipe1.PipeType.Shape == ConnectorProfileType.Round &&
                    pipe2.PipeType.Shape == ConnectorProfileType.Round)
                    return Math.Abs(pipe1.Diameter - pipe2.Diameter) < 0.0001;
                if (pipe1.PipeType.Shape == ConnectorProfileType.Rectangular &&
                    pipe2.PipeType.Shape == ConnectorProfileType.Rectangular)
                    return Math.Abs(pipe1.Width - pipe2.Width) < 0.0001 &&
                           Math.Abs(pipe1.Height - pipe2.Height) < 0.0001;
                if (pipe1.PipeType.Shape == ConnectorProfileType.Oval &&
                    pipe2.PipeType.Shape == ConnectorProfileType.Oval)
                    return Math.Abs(pipe1.Width - pipe2.Width) < 0.0001 &&
                           Math.Abs(pipe1.Height - pipe2.Height) < 0.0001;
                return false;
            }

            // Wires are compared by diameter only.
            if (mepCurve1.MepCurve is Wire wire1 && mepCurve2.MepCurve is Wire wire2)
            {
                return Math.Abs(wire1.Diameter - wire2.Diameter) < 0.0001;
            }

            // Cable trays are compared by width and height, with no shape check.
            if (mepCurve1.MepCurve is CableTray cableTray1 && mepCurve2.MepCurve is CableTray cableTray2)
            {
                return Math.Abs(cableTray1.Width - cableTray2.Width) < 0.0001 &&
                       Math.Abs(cableTray1.Height - cableTray2.Height) < 0.0001;
            }

            // Conduits use a wider tolerance of 0.0002, unlike the 0.0001 used for every other
            // class.
            if (mepCurve1.MepCurve is Conduit conduit1 && mepCurve2.MepCurve is Conduit conduit2)
            {
                return Math.Abs(conduit1.Diameter - conduit2.Diameter) < 0.0002;
            }

            // This is reached for pairs of different classes, such as a duct and a pipe, and for
            // curve classes not listed above.
            throw new ArgumentException(@"Different types");
        }
    }
}

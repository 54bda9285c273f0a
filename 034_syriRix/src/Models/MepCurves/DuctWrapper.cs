/*
 * Wraps a duct and caches its profile shape and dimensions. The cache is filled only when
 * `ReadSizes` is called. Until then `Diameter`, `Width`, `Height` and `Shape` keep their default
 * values. Size comparison and resizing in `DuctUtils` read these cached values, and `SetSizeFrom`
 * calls `ReadSizes` again after writing parameters.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using syriRix.Abstractions;

namespace syriRix.Models.MepCurves
{
    /// <summary>
    /// Wrapper for Duct
    /// </summary>
    internal class DuctWrapper : MepCurveWrapper, ISizeable
    {
        public DuctWrapper([NotNull] Document document, [NotNull] Duct duct)
            : base(document, duct)
        {
        }

        #region Properties
        /// <summary>
        /// The diameter of the duct
        /// </summary>
        public double Diameter { get; private set; }

        /// <summary>
        /// The width of the duct
        /// </summary>
        public double Width { get; private set; }

        /// <summary>
        /// The height of the duct
        /// </summary>
        public double Height { get; private set; }

        /// <summary>
        /// The shape of the duct
        /// </summary>
        public ConnectorProfileType Shape { get; private set; }
        #endregion

        /// <summary>
        /// Read sizes from duct
        /// </summary>
        public void ReadSizes()
        {
            // The cast requires the wrapped curve to be a `Duct`, which the constructor
            // guarantees.
            ConnectorManager cm = ((Duct)MepCurve).ConnectorManager;
            IEnumerable<ConnectorWrapper> connectors = GetConnectorsFromManager(cm);
            // Each connector overwrites the cache, so the last connector with a recognised shape
            // wins. A round connector sets only `Diameter`, so `Width` and `Height` keep whatever
            // was read before. Connectors of any other profile leave all values unchanged. With no
            // connectors, nothing is set.
            foreach (ConnectorWrapper connectorWrapper in connectors)
            {
                if (connectorWrapper.Shape == ConnectorProfileType.Round)
                {
                    Diameter = connectorWrapper.Diameter;
                    Shape = ConnectorProfileType.Round;
                }
                else if (connectorWrapper.Shape == ConnectorProfileType.Oval)
                {
                    Width = connectorWrapper.Width;
                    Height = connectorWrapper.Height;
                    Shape = ConnectorProfileType.Oval;
                }
                else if (connectorWrapper.Shape == ConnectorProfileType.Rectangular)
                {
                    Width = connectorWrapper.Width;
                    Height = connectorWrapper.Height;
                    Shape = ConnectorProfileType.Rectangular;
                }
            }
        }
    }
}

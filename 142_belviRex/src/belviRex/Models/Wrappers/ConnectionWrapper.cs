/*
 * Wraps a structural connection handler. Its geometry and its Id string are handed as callbacks to
 * a GeometryObjectWrapper, which supplies the solid, the 2D curves and the bottom and top Z. Its
 * subelements are wrapped on first request, each with a reference back to this wrapper.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using RenbeRia.Utils;

namespace belviRex.Models.Wrappers
{
    internal class ConnectionWrapper : ElementWrapperLight
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private StructuralConnectionHandler _connectionHandler;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<SubelementWrapper> _subElements;

        private readonly GeometryObjectWrapper _geometry;

        public ConnectionWrapper(StructuralConnectionHandler connectionHandler)
            : base(connectionHandler)
        {
            _connectionHandler = connectionHandler;
            // The two methods are passed as delegates, not as results, so when geometry is read is
            // up to GeometryObjectWrapper.
            _geometry = new GeometryObjectWrapper(GetGeometry, GetConnectionType);
        }

        public SolidWrapper Solid => _geometry.Solid;

        public List<Curve> TwoDGeometry => _geometry.TwoDGeometry;

        public double BottomZ => _geometry.BottomZ;

        public double TopZ => _geometry.TopZ;

        public List<SubelementWrapper> SubElements
        {
            get
            {
                // The subelement list is built on first access and then cached, so later changes
                // to the handler's subelements are not seen.
                if (_subElements == null)
                {
                    _subElements = new List<SubelementWrapper>();
                    foreach (var subElement in _connectionHandler.GetSubelements())
                    {
                        _subElements.Add(new SubelementWrapper(subElement, this));
                    }
                }
                return _subElements;
            }
        }

        /// <summary>
        /// If get_Geometry returns null, the ?. operator makes the result null instead of calling
        /// GetTransformed.
        /// </summary>
        private GeometryObject GetGeometry() =>
            _connectionHandler.get_Geometry(GeometryHelper.GetGeometryOptions(false))?
                .GetTransformed(Transform.Identity);

        /// <summary>
        /// The connection's element Id, as a string, is the value given to the geometry wrapper as
        /// the connection type.
        /// </summary>
        private string GetConnectionType() => _connectionHandler.Id.ToString();
    }
}

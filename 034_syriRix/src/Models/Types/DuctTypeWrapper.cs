/*
 * Wraps a duct type, copying its profile shape and preferred junction type at construction so they
 * can be read without querying the type again.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;

namespace syriRix.Models.Types
{
    internal class DuctTypeWrapper : BaseElementTypeWrapper
    {
        public DuctTypeWrapper(DuctType ductType)
            : base(ductType)
        {
            DuctType = ductType;
            Shape = ductType.Shape;
            PreferredJunctionType = ductType.PreferredJunctionType;
        }

        public DuctType DuctType { get; }

        public ConnectorProfileType Shape { get; }

        public JunctionType PreferredJunctionType { get; }
    }
}

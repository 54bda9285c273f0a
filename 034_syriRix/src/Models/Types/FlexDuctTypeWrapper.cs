/*
 * Wraps a flexible duct type and copies its profile shape, which the diffuser settings use to
 * filter types.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;

namespace syriRix.Models.Types
{
    internal class FlexDuctTypeWrapper : BaseElementTypeWrapper
    {
        public FlexDuctTypeWrapper(FlexDuctType flexDuctType)
            : base(flexDuctType)
        {
            FlexDuctType = flexDuctType;
            Shape = flexDuctType.Shape;
        }

        public FlexDuctType FlexDuctType { get; }

        public ConnectorProfileType Shape { get; }
    }
}

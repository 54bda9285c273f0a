/*
 * Holds two shared boundary-option objects that make Revit report spatial element boundaries
 * either at wall finish faces or at wall centerlines.
 */
namespace mprApartmentViews.Helpers
{
    public static class GeometryOptions
    {
        public static readonly Autodesk.Revit.DB.SpatialElementBoundaryOptions OptionsByFinish;
        public static readonly Autodesk.Revit.DB.SpatialElementBoundaryOptions OptionsByCenter;

        /// <summary>
        /// Static readonly fields are set once here, so every caller reuses the same two instances.
        /// </summary>
        static GeometryOptions()
        {
            OptionsByFinish = new Autodesk.Revit.DB.SpatialElementBoundaryOptions
            {
                SpatialElementBoundaryLocation = Autodesk.Revit.DB.SpatialElementBoundaryLocation.Finish
            };
            OptionsByCenter = new Autodesk.Revit.DB.SpatialElementBoundaryOptions
            {
                SpatialElementBoundaryLocation = Autodesk.Revit.DB.SpatialElementBoundaryLocation.Center
            };
        }
    }
}

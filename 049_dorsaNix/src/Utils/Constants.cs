/*
 * Holds shared Revit settings: two cached geometry Options objects that differ only in whether
 * non-visible objects are included, and room boundary options measured at finish faces with free
 * boundary faces stored. GetOptions picks one of the two cached Options by its flag and rejects
 * requests for computed references, so every caller of it gets one of the same two instances.
 */
using Autodesk.Revit.DB;

namespace dorsaNix.Utils
{
    /// <summary>
    /// Constant values for this plugin
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Built once and handed out by GetOptions; references are never computed on either cached
        /// instance.
        /// </summary>
        private static readonly Options OptionsNoReferenceFineDetailLevelIncludeNonVisibleObjects
            = new Options
            {
                ComputeReferences = false,
                DetailLevel = ViewDetailLevel.Fine,
                IncludeNonVisibleObjects = true
            };

        private static readonly Options OptionsNoReferenceFineDetailLevelNotIncludeNonVisibleObjects
            = new Options
            {
                ComputeReferences = false,
                DetailLevel = ViewDetailLevel.Fine,
                IncludeNonVisibleObjects = false
            };

        /// <summary>
        /// Room boundary element options
        /// </summary>
        public static SpatialElementBoundaryOptions RoomBoundaryOptions = new SpatialElementBoundaryOptions
        {
            SpatialElementBoundaryLocation = SpatialElementBoundaryLocation.Finish,
            StoreFreeBoundaryFaces = true
        };

        /// <summary>
        /// Gets element geometry options
        /// </summary>
        /// <param name="computeReference">Compute reference (not supported)</param>
        /// <param name="includeNonVisibleObjects">Include non-visible objects</param>
        /// <returns>Options value</returns>
        public static Options GetOptions(bool computeReference, bool includeNonVisibleObjects)
        {
            // Neither cached Options computes references, so a request for them throws
            // NotSupportedException instead of returning options that would not yield references.
            if (computeReference)
            {
                throw new System.NotSupportedException();
            }

            // Example: GetOptions(false, true) returns the instance with IncludeNonVisibleObjects
            // set to true.
            return includeNonVisibleObjects
                ? OptionsNoReferenceFineDetailLevelIncludeNonVisibleObjects
                : OptionsNoReferenceFineDetailLevelNotIncludeNonVisibleObjects;
        }
    }
}

/*
 * Supplies the Revit geometry options and room boundary options shared across the extension.
 * GetOptions returns one of two cached Options instances when references are not needed, and
 * builds a new instance when they are. Every Options it returns uses the Fine detail level.
 * RoomBoundaryOptions is a single static instance read by every caller, so a change to it is seen
 * everywhere.
 */
namespace dorsaNix.Utils
{
    using Autodesk.Revit.DB;

    /// <summary>
    /// Константы расширения
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Cached instance returned by GetOptions(false, true); it is shared, so changing its
        /// properties changes them for every later caller.
        /// </summary>
        private static readonly Options OptionsNoReferenceFineDetailLevelIncludeNonVisibleObjects = new Options
        {
            ComputeReferences = false,
            DetailLevel = ViewDetailLevel.Fine,
            IncludeNonVisibleObjects = true,
        };

        private static readonly Options OptionsNoReferenceFineDetailLevelNotIncludeNonVisibleObjects = new Options
        {
            ComputeReferences = false,
            DetailLevel = ViewDetailLevel.Fine,
            IncludeNonVisibleObjects = false,
        };

        /// <summary>
        /// Настройки для расчета границ помещения
        /// </summary>
        public static SpatialElementBoundaryOptions RoomBoundaryOptions = new SpatialElementBoundaryOptions
        {
            SpatialElementBoundaryLocation = SpatialElementBoundaryLocation.Finish,
            StoreFreeBoundaryFaces = true,
        };

        /// <summary>
        /// Получить параметры для получения геометрии
        /// </summary>
        /// <param name="computeReference">Вычислять ссылку для получения геометрии</param>
        /// <param name="includeNonVisibleObjects">Включать невидимые объекты</param>
        /// <returns></returns>
        public static Options GetOptions(bool computeReference, bool includeNonVisibleObjects)
        {
            // Only requests with references get a fresh Options each call. For example,
            // GetOptions(false, false) returns the second cached instance.
            if (computeReference)
            {
                return new Options
                {
                    ComputeReferences = true,
                    DetailLevel = ViewDetailLevel.Fine,
                    IncludeNonVisibleObjects = includeNonVisibleObjects,
                };
            }

            // Without references, the includeNonVisibleObjects flag alone selects which cached
            // instance is returned.
            return includeNonVisibleObjects
                ? OptionsNoReferenceFineDetailLevelIncludeNonVisibleObjects
                : OptionsNoReferenceFineDetailLevelNotIncludeNonVisibleObjects;
        }
    }
}

namespace renreRa.Helpers
{
    using Autodesk.Revit.DB;

    /// <summary>
    /// Параметры получения геометрии и границ помещений
    /// </summary>
    public static class GeometryOptions
    {
        /// <summary>Геометрия элементов: высокая детализация, со ссылками</summary>
        public static Options Options { get; } = new Options
        {
            ComputeReferences = true,
            DetailLevel = ViewDetailLevel.Fine
        };

        /// <summary>Границы помещения по чистовой поверхности</summary>
        public static SpatialElementBoundaryOptions OptionsByFinish { get; } = new SpatialElementBoundaryOptions
        {
            SpatialElementBoundaryLocation = SpatialElementBoundaryLocation.Finish
        };

        /// <summary>Границы помещения по осям элементов</summary>
        public static SpatialElementBoundaryOptions OptionsByCenter { get; } = new SpatialElementBoundaryOptions
        {
            SpatialElementBoundaryLocation = SpatialElementBoundaryLocation.Center
        };
    }
}

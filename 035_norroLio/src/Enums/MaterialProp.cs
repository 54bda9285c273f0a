namespace norroLio.Enums
{
    /// <summary>
    /// Compared material properties
    /// </summary>
    public enum MaterialProp
    {
        /// <summary>
        /// <see cref="Autodesk.Revit.DB.Material.MaterialClass"/>
        /// </summary>
        MaterialClass = 0,

        /// <summary>
        /// <see cref="Autodesk.Revit.DB.Material.UseRenderAppearanceForShading"/>
        /// </summary>
        UseRenderAppearanceForShading = 1,

        /// <summary>
        /// <see cref="Autodesk.Revit.DB.Material.Color"/>
        /// </summary>
        Color = 2,

        /// <summary>
        /// <see cref="Autodesk.Revit.DB.Material.Transparency"/>
        /// </summary>
        Transparency = 3,

        /// <summary>
        /// <see cref="Autodesk.Revit.DB.Material.SurfaceForegroundPatternId"/>
        /// </summary>
        SurfaceForegroundPattern = 4,

        /// <summary>
        /// <see cref="Autodesk.Revit.DB.Material.SurfaceForegroundPatternColor"/>
        /// </summary>
        SurfaceForegroundColor = 5,

        /// <summary>
        /// <see cref="Autodesk.Revit.DB.Material.SurfaceBackgroundPatternId"/>
        /// </summary>
        SurfaceBackgroundPattern = 6,

        /// <summary>
        /// <see cref="Autodesk.Revit.DB.Material.SurfaceBackgroundPatternColor"/>
        /// </summary>
        SurfaceBackgroundColor = 7,

        /// <summary>
        /// <see cref="Autodesk.Revit.DB.Material.CutForegroundPatternId"/>
        /// </summary>
        CutForegroundPattern = 8,

        /// <summary>
        /// <see cref="Autodesk.Revit.DB.Material.CutForegroundPatternColor"/>
        /// </summary>
        CutForegroundColor = 9,

        /// <summary>
        /// <see cref="Autodesk.Revit.DB.Material.CutBackgroundPatternId"/>
        /// </summary>
        CutBackgroundPattern = 10,

        /// <summary>
        /// <see cref="Autodesk.Revit.DB.Material.CutBackgroundPatternColor"/>
        /// </summary>
        CutBackgroundColor = 11,
    }
}

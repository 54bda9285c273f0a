namespace norroLio.Enums
{
    /// <summary>
    /// <see cref="Autodesk.Revit.DB.OverrideGraphicSettings"/> properties
    /// </summary>
    public enum OverrideProp
    {
        /// <summary>
        /// Is visible
        /// </summary>
        IsVisible = 0,

        /// <summary>
        /// Is enabled
        /// </summary>
        IsEnabled = 1,

        /// <summary>
        /// <see cref="Autodesk.Revit.DB.OverrideGraphicSettings.ProjectionLineWeight"/>
        /// </summary>
        SurfaceLineWeight = 2,

        /// <summary>
        /// <see cref="Autodesk.Revit.DB.OverrideGraphicSettings.ProjectionLineColor"/>
        /// </summary>
        SurfaceLineColor = 3,

        /// <summary>
        /// <see cref="Autodesk.Revit.DB.OverrideGraphicSettings.ProjectionLinePatternId"/>
        /// </summary>
        SurfaceLinePattern = 4,

        /// <summary>
        /// <see cref="Autodesk.Revit.DB.OverrideGraphicSettings.IsSurfaceForegroundPatternVisible"/>
        /// </summary>
        IsSurfaceForegroundPatternVisible = 5,

        /// <summary>
        /// <see cref="Autodesk.Revit.DB.OverrideGraphicSettings.SurfaceForegroundPatternId"/>
        /// </summary>
        SurfaceForegroundPattern = 6,

        /// <summary>
        /// <see cref="Autodesk.Revit.DB.OverrideGraphicSettings.SurfaceForegroundPatternColor"/>
        /// </summary>
        SurfaceForegroundColor = 7,

        /// <summary>
        /// <see cref="Autodesk.Revit.DB.OverrideGraphicSettings.IsSurfaceBackgroundPatternVisible"/>
        /// </summary>
        IsSurfaceBackgroundPatternVisible = 8,

        /// <summary>
        /// <see cref="Autodesk.Revit.DB.OverrideGraphicSettings.SurfaceBackgroundPatternId"/>
        /// </summary>
        SurfaceBackgroundPattern = 9,

        /// <summary>
        /// <see cref="Autodesk.Revit.DB.OverrideGraphicSettings.SurfaceBackgroundPatternColor"/>
        /// </summary>
        SurfaceBackgroundColor = 10,

        /// <summary>
        /// <see cref="Autodesk.Revit.DB.OverrideGraphicSettings.Transparency"/>
        /// </summary>
        Transparency = 11,

        /// <summary>
        /// <see cref="Autodesk.Revit.DB.OverrideGraphicSettings.CutLineWeight"/>
        /// </summary>
        CutLineWeight = 12,

        /// <summary>
        /// <see cref="Autodesk.Revit.DB.OverrideGraphicSettings.CutLineColor"/>
        /// </summary>
        CutLineColor = 13,

        /// <summary>
        /// <see cref="Autodesk.Revit.DB.OverrideGraphicSettings.CutLinePatternId"/>
        /// </summary>
        CutLinePattern = 14,

        /// <summary>
        /// <see cref="Autodesk.Revit.DB.OverrideGraphicSettings.IsCutForegroundPatternVisible"/>
        /// </summary>
        IsCutForegroundPatternVisible = 15,

        /// <summary>
        /// <see cref="Autodesk.Revit.DB.OverrideGraphicSettings.CutForegroundPatternId"/>
        /// </summary>
        CutForegroundPattern = 16,

        /// <summary>
        /// <see cref="Autodesk.Revit.DB.OverrideGraphicSettings.CutForegroundPatternColor"/>
        /// </summary>
        CutForegroundColor = 17,

        /// <summary>
        /// <see cref="Autodesk.Revit.DB.OverrideGraphicSettings.IsCutBackgroundPatternVisible"/>
        /// </summary>
        IsCutBackgroundPatternVisible = 18,

        /// <summary>
        /// <see cref="Autodesk.Revit.DB.OverrideGraphicSettings.CutBackgroundPatternId"/>
        /// </summary>
        CutBackgroundPattern = 19,

        /// <summary>
        /// <see cref="Autodesk.Revit.DB.OverrideGraphicSettings.CutBackgroundPatternColor"/>
        /// </summary>
        CutBackgroundColor = 20,

        /// <summary>
        /// <see cref="Autodesk.Revit.DB.OverrideGraphicSettings.Halftone"/>
        /// </summary>
        Halftone = 21,

        /// <summary>
        /// <see cref="Autodesk.Revit.DB.OverrideGraphicSettings.DetailLevel"/>
        /// </summary>
        DetailLevel = 22
    }
}

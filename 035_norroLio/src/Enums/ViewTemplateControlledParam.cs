namespace norroLio.Enums
{
    /// <summary>
    /// Controlled parameters of view
    /// </summary>
    public enum ViewTemplateControlledParam
    {
        /// <summary>
        /// See <see cref="Autodesk.Revit.DB.BuiltInParameter.VIEW_SCALE_PULLDOWN_METRIC"/>
        /// </summary>
        ViewScale = 0,

        /// <summary>
        /// See <see cref="Autodesk.Revit.DB.BuiltInParameter.VIEW_MODEL_DISPLAY_MODE"/>
        /// </summary>
        DisplayModel = 1,

        /// <summary>
        /// See <see cref="Autodesk.Revit.DB.BuiltInParameter.VIEW_DETAIL_LEVEL"/>
        /// </summary>
        DetailLevel = 2,

        /// <summary>
        /// See <see cref="Autodesk.Revit.DB.BuiltInParameter.VIEW_PARTS_VISIBILITY"/>
        /// </summary>
        PartsVisibility = 3,

        /// <summary>
        /// See <see cref="Autodesk.Revit.DB.BuiltInParameter.VIEW_UNDERLAY_ORIENTATION"/>
        /// </summary>
        UnderlayOrientation = 4,

        /// <summary>
        /// See <see cref="Autodesk.Revit.DB.BuiltInParameter.PLAN_VIEW_NORTH"/>
        /// </summary>
        Orientation = 5,

        /// <summary>
        /// See <see cref="Autodesk.Revit.DB.BuiltInParameter.VIEW_PHASE_FILTER"/>
        /// </summary>
        PhaseFilter = 6,

        /// <summary>
        /// See <see cref="Autodesk.Revit.DB.BuiltInParameter.VIEW_DISCIPLINE"/>
        /// </summary>
        Discipline = 7,
        
        /// <summary>
        /// See <see cref="Autodesk.Revit.DB.BuiltInParameter.VIEW_SHOW_HIDDEN_LINES"/>
        /// </summary>
        ShowHiddenLines = 8,

        /// <summary>
        /// See <see cref="Autodesk.Revit.DB.BuiltInParameter.COLOR_SCHEME_LOCATION"/>
        /// </summary>
        ColorSchemeLocation = 9,

        /// <summary>
        /// See <see cref="Autodesk.Revit.DB.BuiltInParameter.VIEW_SCHEMA_SETTING_FOR_BUILDING"/>
        /// </summary>
        ColorScheme = 10,

        /// <summary>
        /// See <see cref="Autodesk.Revit.DB.BuiltInParameter.VIEW_SCHEMA_SETTING_FOR_SYSTEM_TEMPLATE"/>
        /// </summary>
        SystemColorScheme = 11,

        /// <summary>
        /// See <see cref="Autodesk.Revit.DB.BuiltInParameter.VIEW_BACK_CLIPPING"/>
        /// </summary>
        DepthClipping = 12,

        /// <summary>
        /// See <see cref="Autodesk.Revit.DB.BuiltInParameter.PLAN_VIEW_RANGE"/>
        /// </summary>
        ViewRange = 13,

        /// <summary>
        /// See <see cref="Autodesk.Revit.DB.BuiltInParameter.VIS_GRAPHICS_MODEL"/>
        /// </summary>
        ModelOverride = 14,

        /// <summary>
        /// See <see cref="Autodesk.Revit.DB.BuiltInParameter.VIS_GRAPHICS_ANNOTATION"/>
        /// </summary>
        AnnotationOverride = 15,

        /// <summary>
        /// See <see cref="Autodesk.Revit.DB.BuiltInParameter.VIS_GRAPHICS_ANALYTICAL_MODEL"/>
        /// </summary>
        AnalyticalOveride = 16,

        /// <summary>
        /// See <see cref="Autodesk.Revit.DB.BuiltInParameter.VIS_GRAPHICS_FILTERS"/>
        /// </summary>
        FilterOverride = 17,

        /// <summary>
        /// See <see cref="Autodesk.Revit.DB.BuiltInParameter.VIS_GRAPHICS_WORKSETS"/>
        /// </summary>
        WorkSetsOverride = 18,

        /// <summary>
        /// See <see cref="Autodesk.Revit.DB.BuiltInParameter.VIS_GRAPHICS_RVT_LINKS"/>
        /// </summary>
        RvtLinkOverride = 19,

        /// <summary>
        /// See <see cref="Autodesk.Revit.DB.BuiltInParameter.GRAPHIC_DISPLAY_OPTIONS_MODEL"/>
        /// </summary>
        ModelDisplay = 20,

        /// <summary>
        /// See <see cref="Autodesk.Revit.DB.BuiltInParameter.GRAPHIC_DISPLAY_OPTIONS_SHADOWS"/>
        /// </summary>
        Shadows = 21,

        /// <summary>
        /// See <see cref="Autodesk.Revit.DB.BuiltInParameter.GRAPHIC_DISPLAY_OPTIONS_SKETCHY_LINES"/>
        /// </summary>
        SketchyLines = 22,

        /// <summary>
        /// See <see cref="Autodesk.Revit.DB.BuiltInParameter.GRAPHIC_DISPLAY_OPTIONS_LIGHTING"/>
        /// </summary>
        Lighting = 23,

        /// <summary>
        /// See <see cref="Autodesk.Revit.DB.BuiltInParameter.GRAPHIC_DISPLAY_OPTIONS_PHOTO_EXPOSURE"/>
        /// </summary>
        PhotoExposure = 24,

        /// <summary>
        /// See <see cref="Autodesk.Revit.DB.BuiltInParameter.SCHEDULE_SHEET_APPEARANCE_PARAM"/>
        /// </summary>
        AppearanceSchedule = 25
    }
}

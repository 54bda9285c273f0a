namespace norroLio.Enums
{
    /// <summary>
    /// <see cref="Autodesk.Revit.DB.Element" /> view template property
    /// </summary>
    public enum ViewTemplateProp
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
        /// View range top level
        /// </summary>
        ViewRangeTop = 13,

        /// <summary>
        /// View range top offset
        /// </summary>
        ViewRangeTopOffset = 14,

        /// <summary>
        /// View range cut plane level
        /// </summary>
        ViewRangeCutPlane = 15,

        /// <summary>
        /// View range cut plane offset
        /// </summary>
        ViewRangeCutPlaneOffset = 16,

        /// <summary>
        /// View range bottom level
        /// </summary>
        ViewRangeBottom = 17,

        /// <summary>
        /// View range bottom offset
        /// </summary>
        ViewRangeBottomOffset = 18,

        /// <summary>
        /// View range view depth level
        /// </summary>
        ViewRangeViewDepth = 19,

        /// <summary>
        /// View range view depth offset
        /// </summary>
        ViewRangeViewDepthOffset = 20,

        /// <summary>
        /// See <see cref="Autodesk.Revit.DB.BuiltInParameter.VIEW_UNDERLAY_ORIENTATION"/>
        /// </summary>
        UnderlayOrientation = 4,

        /// <summary>
        /// See <see cref="Autodesk.Revit.DB.BuiltInParameter.PLAN_VIEW_NORTH"/>
        /// </summary>
        Orientation = 5
    }
}

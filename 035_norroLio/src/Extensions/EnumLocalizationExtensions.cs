/*
 * Turns the add-in's comparison enums, and Revit's WorksetVisibility, into display text. Most
 * cases look up a key through ModPlusAPI's Language.GetItem or GetCommonItem. View template and
 * schedule members that correspond to a Revit built-in parameter instead ask
 * LabelUtils.GetLabelFor for Revit's own label of that parameter. Every switch ends in a default
 * that returns the member name via ToString, so a member without a case, or an integer cast to the
 * enum, still yields text. The methods share no state, so they can be called in any order.
 */
using Autodesk.Revit.DB;
using ModPlusAPI;

namespace norroLio.Extensions
{
    /// <summary>
    /// Provides extension methods for localized names of select enums
    /// </summary>
    public static class EnumLocalizationExtensions
    {
        /// <summary>
        /// Gets localized name of <see cref="Enums.WorkSetProp"/> enum value
        /// </summary>
        public static string GetLocalizedName(this Enums.WorkSetProp value)
        {
            // All five WorkSetProp members have a case here, so the default only serves integers
            // outside 0–4 cast to the enum.
            switch (value)
            {
                case Enums.WorkSetProp.Editable:
                    // Each workset property has its own key (t19–t23), so the five labels are
                    // looked up independently.
                    return Language.GetItem("t19");
                case Enums.WorkSetProp.Owner:
                    return Language.GetItem("t20");
                case Enums.WorkSetProp.Borrowers:
                    return Language.GetItem("t21");
                case Enums.WorkSetProp.Opened:
                    return Language.GetItem("t22");
                case Enums.WorkSetProp.VisibleInAllViews:
                    return Language.GetItem("t23");
                default:
                    return value.ToString();
            }
        }

        /// <summary>
        /// Gets localized name of <see cref="Enums.FilterProp"/> enum value
        /// </summary>
        public static string GetLocalizedName(this Enums.FilterProp value)
        {
            // Each of the three FilterProp members has its own key, t24–t26; RulCount gets a label
            // separate from Rules.
            switch (value)
            {
                case Enums.FilterProp.Categories:
                    return Language.GetItem("t24");
                case Enums.FilterProp.Rules:
                    return Language.GetItem("t25");
                case Enums.FilterProp.RulCount:
                    return Language.GetItem("t26");
                default:
                    return value.ToString();
            }
        }

        /// <summary>
        /// Gets localized name of <see cref="Enums.MaterialProp"/> enum value
        /// </summary>
        public static string GetLocalizedName(this Enums.MaterialProp value)
        {
            switch (value)
            {
                // MaterialClass and UseRenderAppearanceForShading each have a dedicated key; every
                // other material member falls into one of the shared groups below.
                case Enums.MaterialProp.MaterialClass:
                    return Language.GetItem("t27");
                case Enums.MaterialProp.UseRenderAppearanceForShading:
                    return Language.GetItem("t28");
                // Five color members return the same common "color" item, so the returned text
                // alone cannot tell Color, surface and cut foreground or background colors apart.
                case Enums.MaterialProp.Color:
                case Enums.MaterialProp.SurfaceForegroundColor:
                case Enums.MaterialProp.SurfaceBackgroundColor:
                case Enums.MaterialProp.CutForegroundColor:
                case Enums.MaterialProp.CutBackgroundColor:
                    return Language.GetCommonItem("color");
                // Key t30 is also returned for OverrideProp.Transparency, so both enums show the
                // same transparency label.
                case Enums.MaterialProp.Transparency:
                    return Language.GetItem("t30");
                // The four pattern members share key t31, so, as with the colors, the text is
                // identical for surface and cut, foreground and background.
                case Enums.MaterialProp.SurfaceForegroundPattern:
                case Enums.MaterialProp.SurfaceBackgroundPattern:
                case Enums.MaterialProp.CutForegroundPattern:
                case Enums.MaterialProp.CutBackgroundPattern:
                    return Language.GetItem("t31");
                default:
                    return value.ToString();
            }
        }

        /// <summary>
        /// Gets localized name of <see cref="Enums.PhaseStatus"/> enum value
        /// </summary>
        public static string GetLocalizedName(this Enums.PhaseStatus value)
        {
            // Each of the four PhaseStatus members has its own key, t32–t35; the default only
            // serves integers outside 0–3 cast to the enum.
            switch (value)
            {
                case Enums.PhaseStatus.New:
                    return Language.GetItem("t32");
                case Enums.PhaseStatus.Existing:
                    return Language.GetItem("t33");
                case Enums.PhaseStatus.Demolished:
                    return Language.GetItem("t34");
                case Enums.PhaseStatus.Temporary:
                    return Language.GetItem("t35");
                default:
                    return value.ToString();
            }
        }

        /// <summary>
        /// Gets localized name of <see cref="Enums.OverrideProp"/> enum value
        /// </summary>
        public static string GetLocalizedName(this Enums.OverrideProp value)
        {
            // Cases follow their own order rather than the enum's declaration order, which does
            // not affect the result. IsEnabled and the four Is…PatternVisible members have no
            // case, so they reach the default and return their member names.
            switch (value)
            {
                // IsVisible uses t36, a key not shared with any other enum in this class.
                case Enums.OverrideProp.IsVisible:
                    return Language.GetItem("t36");
                case Enums.OverrideProp.DetailLevel:
                    return Language.GetItem("t37");
                case Enums.OverrideProp.CutBackgroundPattern:
                    return Language.GetItem("t38");
                case Enums.OverrideProp.CutForegroundPattern:
                    return Language.GetItem("t39");
                case Enums.OverrideProp.SurfaceBackgroundPattern:
                    return Language.GetItem("t40");
                case Enums.OverrideProp.SurfaceForegroundPattern:
                    return Language.GetItem("t41");
                case Enums.OverrideProp.CutBackgroundColor:
                    return Language.GetItem("t42");
                case Enums.OverrideProp.CutForegroundColor:
                    return Language.GetItem("t43");
                case Enums.OverrideProp.SurfaceBackgroundColor:
                    return Language.GetItem("t44");
                case Enums.OverrideProp.SurfaceForegroundColor:
                    return Language.GetItem("t45");
                // Reuses t30, the same key as MaterialProp.Transparency, rather than a key of its
                // own.
                case Enums.OverrideProp.Transparency:
                    return Language.GetItem("t30");
                case Enums.OverrideProp.SurfaceLinePattern:
                    return Language.GetItem("t47");
                case Enums.OverrideProp.SurfaceLineColor:
                    return Language.GetItem("t48");
                case Enums.OverrideProp.SurfaceLineWeight:
                    return Language.GetItem("t49");
                case Enums.OverrideProp.CutLinePattern:
                    return Language.GetItem("t50");
                case Enums.OverrideProp.CutLineColor:
                    return Language.GetItem("t51");
                case Enums.OverrideProp.CutLineWeight:
                    return Language.GetItem("t52");
                // Halftone is the last explicit case; every other mapped override member has its
                // own key in the t36–t53 range.
                case Enums.OverrideProp.Halftone:
                    return Language.GetItem("t53");
                default:
                    return value.ToString();
            }
        }

        /// <summary>
        /// Gets localized name of <see cref="Enums.ViewTemplateControlledParam"/> enum value
        /// </summary>
        public static string GetLocalizedName(this Enums.ViewTemplateControlledParam value)
        {
            // Every member is mapped to a BuiltInParameter, and LabelUtils supplies Revit's own
            // label for it. These names therefore come from Revit itself, not from the add-in's
            // language keys.
            switch (value)
            {
                case Enums.ViewTemplateControlledParam.ViewScale:
                    // The label comes from the metric scale parameter for this member regardless
                    // of the document's units.
                    return LabelUtils.GetLabelFor(BuiltInParameter.VIEW_SCALE_PULLDOWN_METRIC);
                case Enums.ViewTemplateControlledParam.DisplayModel:
                    return LabelUtils.GetLabelFor(BuiltInParameter.VIEW_MODEL_DISPLAY_MODE);
                case Enums.ViewTemplateControlledParam.DetailLevel:
                    return LabelUtils.GetLabelFor(BuiltInParameter.VIEW_DETAIL_LEVEL);
                case Enums.ViewTemplateControlledParam.PartsVisibility:
                    return LabelUtils.GetLabelFor(BuiltInParameter.VIEW_PARTS_VISIBILITY);
                case Enums.ViewTemplateControlledParam.UnderlayOrientation:
                    return LabelUtils.GetLabelFor(BuiltInParameter.VIEW_UNDERLAY_ORIENTATION);
                case Enums.ViewTemplateControlledParam.Orientation:
                    return LabelUtils.GetLabelFor(BuiltInParameter.PLAN_VIEW_NORTH);
                case Enums.ViewTemplateControlledParam.PhaseFilter:
                    return LabelUtils.GetLabelFor(BuiltInParameter.VIEW_PHASE_FILTER);
                case Enums.ViewTemplateControlledParam.Discipline:
                    return LabelUtils.GetLabelFor(BuiltInParameter.VIEW_DISCIPLINE);
                case Enums.ViewTemplateControlledParam.ShowHiddenLines:
                    return LabelUtils.GetLabelFor(BuiltInParameter.VIEW_SHOW_HIDDEN_LINES);
                case Enums.ViewTemplateControlledParam.ColorSchemeLocation:
                    return LabelUtils.GetLabelFor(BuiltInParameter.COLOR_SCHEME_LOCATION);
                case Enums.ViewTemplateControlledParam.ColorScheme:
                    return LabelUtils.GetLabelFor(BuiltInParameter.VIEW_SCHEMA_SETTING_FOR_BUILDING);
                case Enums.ViewTemplateControlledParam.SystemColorScheme:
                    return LabelUtils.GetLabelFor(BuiltInParameter.VIEW_SCHEMA_SETTING_FOR_SYSTEM_TEMPLATE);
                case Enums.ViewTemplateControlledParam.DepthClipping:
                    return LabelUtils.GetLabelFor(BuiltInParameter.VIEW_BACK_CLIPPING);
                // ViewRange maps to the single PLAN_VIEW_RANGE label. ViewTemplateProp instead
                // splits the range into eight level and offset members with add-in keys.
                case Enums.ViewTemplateControlledParam.ViewRange:
                    return LabelUtils.GetLabelFor(BuiltInParameter.PLAN_VIEW_RANGE);
                case Enums.ViewTemplateControlledParam.ModelOverride:
                    return LabelUtils.GetLabelFor(BuiltInParameter.VIS_GRAPHICS_MODEL);
                case Enums.ViewTemplateControlledParam.AnnotationOverride:
                    return LabelUtils.GetLabelFor(BuiltInParameter.VIS_GRAPHICS_ANNOTATION);
                case Enums.ViewTemplateControlledParam.AnalyticalOveride:
                    return LabelUtils.GetLabelFor(BuiltInParameter.VIS_GRAPHICS_ANALYTICAL_MODEL);
                case Enums.ViewTemplateControlledParam.FilterOverride:
                    return LabelUtils.GetLabelFor(BuiltInParameter.VIS_GRAPHICS_FILTERS);
                case Enums.ViewTemplateControlledParam.WorkSetsOverride:
                    return LabelUtils.GetLabelFor(BuiltInParameter.VIS_GRAPHICS_WORKSETS);
                case Enums.ViewTemplateControlledParam.RvtLinkOverride:
                    return LabelUtils.GetLabelFor(BuiltInParameter.VIS_GRAPHICS_RVT_LINKS);
                // The five display option members, ModelDisplay through PhotoExposure, map to the
                // GRAPHIC_DISPLAY_OPTIONS_* parameters.
                case Enums.ViewTemplateControlledParam.ModelDisplay:
                    return LabelUtils.GetLabelFor(BuiltInParameter.GRAPHIC_DISPLAY_OPTIONS_MODEL);
                case Enums.ViewTemplateControlledParam.Shadows:
                    return LabelUtils.GetLabelFor(BuiltInParameter.GRAPHIC_DISPLAY_OPTIONS_SHADOWS);
                case Enums.ViewTemplateControlledParam.SketchyLines:
                    return LabelUtils.GetLabelFor(BuiltInParameter.GRAPHIC_DISPLAY_OPTIONS_SKETCHY_LINES);
                case Enums.ViewTemplateControlledParam.Lighting:
                    return LabelUtils.GetLabelFor(BuiltInParameter.GRAPHIC_DISPLAY_OPTIONS_LIGHTING);
                case Enums.ViewTemplateControlledParam.PhotoExposure:
                    return LabelUtils.GetLabelFor(BuiltInParameter.GRAPHIC_DISPLAY_OPTIONS_PHOTO_EXPOSURE);
                // AppearanceSchedule is the only member tied to a schedule parameter. Its label
                // comes from SCHEDULE_SHEET_APPEARANCE_PARAM.
                case Enums.ViewTemplateControlledParam.AppearanceSchedule:
                    return LabelUtils.GetLabelFor(BuiltInParameter.SCHEDULE_SHEET_APPEARANCE_PARAM);
                default:
                    return value.ToString();
            }
        }

        /// <summary>
        /// Gets localized name of <see cref="Enums.ViewTemplateProp"/> enum value
        /// </summary>
        public static string GetLocalizedName(this Enums.ViewTemplateProp value)
        {
            // Built-in members reuse the same BuiltInParameter labels as
            // ViewTemplateControlledParam, so a property shared by both enums reads alike in
            // either context. UnderlayOrientation (4) and Orientation (5) are declared last in the
            // enum but handled here with the other built-in cases.
            switch (value)
            {
                case Enums.ViewTemplateProp.ViewScale:
                    return LabelUtils.GetLabelFor(BuiltInParameter.VIEW_SCALE_PULLDOWN_METRIC);
                case Enums.ViewTemplateProp.DisplayModel:
                    return LabelUtils.GetLabelFor(BuiltInParameter.VIEW_MODEL_DISPLAY_MODE);
                case Enums.ViewTemplateProp.DetailLevel:
                    return LabelUtils.GetLabelFor(BuiltInParameter.VIEW_DETAIL_LEVEL);
                case Enums.ViewTemplateProp.PartsVisibility:
                    return LabelUtils.GetLabelFor(BuiltInParameter.VIEW_PARTS_VISIBILITY);
                case Enums.ViewTemplateProp.PhaseFilter:
                    return LabelUtils.GetLabelFor(BuiltInParameter.VIEW_PHASE_FILTER);
                case Enums.ViewTemplateProp.Discipline:
                    return LabelUtils.GetLabelFor(BuiltInParameter.VIEW_DISCIPLINE);
                case Enums.ViewTemplateProp.ShowHiddenLines:
                    return LabelUtils.GetLabelFor(BuiltInParameter.VIEW_SHOW_HIDDEN_LINES);
                case Enums.ViewTemplateProp.ColorSchemeLocation:
                    return LabelUtils.GetLabelFor(BuiltInParameter.COLOR_SCHEME_LOCATION);
                case Enums.ViewTemplateProp.ColorScheme:
                    return LabelUtils.GetLabelFor(BuiltInParameter.VIEW_SCHEMA_SETTING_FOR_BUILDING);
                case Enums.ViewTemplateProp.SystemColorScheme:
                    return LabelUtils.GetLabelFor(BuiltInParameter.VIEW_SCHEMA_SETTING_FOR_SYSTEM_TEMPLATE);
                case Enums.ViewTemplateProp.DepthClipping:
                    return LabelUtils.GetLabelFor(BuiltInParameter.VIEW_BACK_CLIPPING);
                case Enums.ViewTemplateProp.UnderlayOrientation:
                    return LabelUtils.GetLabelFor(BuiltInParameter.VIEW_UNDERLAY_ORIENTATION);
                case Enums.ViewTemplateProp.Orientation:
                    return LabelUtils.GetLabelFor(BuiltInParameter.PLAN_VIEW_NORTH);
                // The eight view range members use add-in keys rather than Revit labels. t54–t56
                // are the top, cut plane and bottom levels, t57–t59 their offsets, and t60/t61 the
                // view depth level and offset.
                case Enums.ViewTemplateProp.ViewRangeTop:
                    return Language.GetItem("t54");
                case Enums.ViewTemplateProp.ViewRangeCutPlane:
                    return Language.GetItem("t55");
                case Enums.ViewTemplateProp.ViewRangeBottom:
                    return Language.GetItem("t56");
                case Enums.ViewTemplateProp.ViewRangeTopOffset:
                    return Language.GetItem("t57");
                case Enums.ViewTemplateProp.ViewRangeCutPlaneOffset:
                    return Language.GetItem("t58");
                case Enums.ViewTemplateProp.ViewRangeBottomOffset:
                    return Language.GetItem("t59");
                case Enums.ViewTemplateProp.ViewRangeViewDepth:
                    return Language.GetItem("t60");
                case Enums.ViewTemplateProp.ViewRangeViewDepthOffset:
                    return Language.GetItem("t61");
                // Every declared member has a case above, so this default only serves undeclared
                // values; values 13–20 are always the range members.
                default:
                    return value.ToString();
            }
        }

        /// <summary>
        /// Gets localized name of <see cref="Enums.ScheduleProp"/> enum value
        /// </summary>
        public static string GetLocalizedName(this Enums.ScheduleProp value)
        {
            // PhaseFilter is the only schedule member mapped to a Revit built-in label. The other
            // ten use add-in keys t101–t110.
            switch (value)
            {
                // Uses the same VIEW_PHASE_FILTER label as the two view template enums, so the
                // phase filter reads the same for schedules and views.
                case Enums.ScheduleProp.PhaseFilter:
                    return LabelUtils.GetLabelFor(BuiltInParameter.VIEW_PHASE_FILTER);
                case Enums.ScheduleProp.ShowTitle:
                    // Keys t101 and t102 are also returned for two WorksetVisibility members
                    // further down.
                    return Language.GetItem("t101");
                case Enums.ScheduleProp.ShowHeaders:
                    return Language.GetItem("t102");
                case Enums.ScheduleProp.ShowGridLines:
                    return Language.GetItem("t103");
                case Enums.ScheduleProp.TitleTextType:
                    return Language.GetItem("t104");
                case Enums.ScheduleProp.HeaderTextType:
                    return Language.GetItem("t105");
                case Enums.ScheduleProp.BodyTextType:
                    return Language.GetItem("t106");
                case Enums.ScheduleProp.HasStripedRows:
                    return Language.GetItem("t107");
                case Enums.ScheduleProp.StripeRows:
                    return Language.GetItem("t108");
                case Enums.ScheduleProp.StripeFirstRowColor:
                    return Language.GetItem("t109");
                case Enums.ScheduleProp.StripeSecondRowColor:
                    return Language.GetItem("t110");
                default:
                    return value.ToString();
            }
        }

        /// <summary>
        /// Gets localized name of <see cref="WorksetVisibility"/> enum value
        /// </summary>
        public static string GetLocalizedName(this WorksetVisibility value)
        {
            // WorksetVisibility is Revit's own enum, not one of the add-in's. Keys t101 and t102
            // are the same ones used by ScheduleProp.ShowTitle and ShowHeaders; the global setting
            // is shown as the common "default" label.
            switch (value)
            {
                case WorksetVisibility.UseGlobalSetting:
                    return Language.GetCommonItem("default");
                case WorksetVisibility.Visible:
                    return Language.GetItem("t102");
                case WorksetVisibility.Hidden:
                    return Language.GetItem("t101");
                // Covers any WorksetVisibility value outside the three members handled above and
                // returns its name.
                default:
                    return value.ToString();
            }
        }
    }
}

namespace mprVisibility.Utils
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using mprVisibility.Contexts;
    using mprVisibility.Enums;
    using RenbeRia.Services;
    using View = Autodesk.Revit.DB.View;

    /// <summary>
    /// Виды, из которых читается и в которые пишется видимость, с учетом шаблона вида и режима работы с шаблонами
    /// </summary>
    internal static class ViewUtils
    {
        /// <summary>
        /// Группа видимости вида для типа категорий
        /// </summary>
        public static ViewGraphicsOverrideType ToViewGraphicsOverrideType(CategoryType categoryType)
        {
            return categoryType switch
            {
                CategoryType.Model => ViewGraphicsOverrideType.Model,
                CategoryType.Annotation => ViewGraphicsOverrideType.Annotation,
                CategoryType.AnalyticalModel => ViewGraphicsOverrideType.AnalyticalModel,
                _ => throw new ArgumentOutOfRangeException(nameof(categoryType), categoryType, null)
            };
        }

        /// <summary>
        /// Управляет ли шаблон активного вида этой группой видимости (временный режим свойств вида снимает управление)
        /// </summary>
        /// <param name="type">Группа видимости</param>
        /// <param name="view">Вид, из которого читается видимость: шаблон, если он управляет, иначе активный вид</param>
        public static bool IsControlledByViewTemplate(ViewGraphicsOverrideType type, out View view)
        {
            var activeView = GetActiveView();
            var template = GetControllingTemplate(activeView, type);
            view = template ?? activeView;
            return template != null;
        }

        /// <summary>
        /// Вид, из которого читается видимость группы для активного вида
        /// </summary>
        public static View GetTargetViewForRead(ViewGraphicsOverrideType type)
        {
            IsControlledByViewTemplate(type, out var view);
            return view;
        }

        /// <summary>
        /// Вид, в который пишется видимость группы для активного вида
        /// </summary>
        public static View GetTargetViewForWrite(ViewGraphicsOverrideType type)
        {
            return GetTargetViewForWrite(GetActiveView(), type);
        }

        /// <summary>
        /// Вид, в который пишется видимость группы для вида: шаблон (режим "Изменить шаблон") или сам вид, для
        /// которого в режиме "Включить временный режим" включается временный режим свойств вида
        /// </summary>
        public static View GetTargetViewForWrite(View view, ViewGraphicsOverrideType type)
        {
            var template = GetControllingTemplate(view, type);
            if (template == null)
                return view;

            switch (MainContext.Instance.SettingsContext.ViewWithTemplateBehavior)
            {
                case ViewWithTemplateBehavior.ChangeTemplate:
                    return template;
                case ViewWithTemplateBehavior.EnableTemporaryMode:
                    view.EnableTemporaryViewPropertiesMode(ElementId.InvalidElementId);
                    return view;
                default:
                    return view;
            }
        }

        /// <summary>
        /// Виды, выбранные пользователем для изменения видимости, или null при отмене
        /// </summary>
        public static IList<ElementId> GetViewsForMultipleVisibilityChange()
        {
            return ViewsSelectionService.SelectViews();
        }

        private static View GetActiveView()
        {
            return RenbeRia.ModPlus.UiApplication.ActiveUIDocument.ActiveGraphicalView;
        }

        private static View GetControllingTemplate(View view, ViewGraphicsOverrideType type)
        {
            if (view == null
                || view.ViewTemplateId == ElementId.InvalidElementId
                || view.IsTemporaryViewPropertiesModeEnabled()
                || !(view.Document.GetElement(view.ViewTemplateId) is View template))
                return null;

            var parameterId = (long)GetTemplateParameter(type);
            return template.GetNonControlledTemplateParameterIds().Any(id => id.Value == parameterId) ? null : template;
        }

        private static BuiltInParameter GetTemplateParameter(ViewGraphicsOverrideType type)
        {
            return type switch
            {
                ViewGraphicsOverrideType.Model => BuiltInParameter.VIS_GRAPHICS_MODEL,
                ViewGraphicsOverrideType.Annotation => BuiltInParameter.VIS_GRAPHICS_ANNOTATION,
                ViewGraphicsOverrideType.AnalyticalModel => BuiltInParameter.VIS_GRAPHICS_ANALYTICAL_MODEL,
                ViewGraphicsOverrideType.Import => BuiltInParameter.VIS_GRAPHICS_IMPORT,
                ViewGraphicsOverrideType.Filters => BuiltInParameter.VIS_GRAPHICS_FILTERS,
                ViewGraphicsOverrideType.RvtLinks => BuiltInParameter.VIS_GRAPHICS_RVT_LINKS,
                ViewGraphicsOverrideType.Worksets => BuiltInParameter.VIS_GRAPHICS_WORKSETS,
                ViewGraphicsOverrideType.PointClouds => BuiltInParameter.VIS_GRAPHICS_POINT_CLOUDS,
                _ => throw new ArgumentOutOfRangeException(nameof(type), type, null)
            };
        }
    }
}

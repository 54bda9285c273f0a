namespace mprViewTemplateManager.Models
{
    using Autodesk.Revit.DB;

    /// <summary>
    /// Константы идентификаторов параметров шаблонов видов
    /// </summary>
    public static class ViewTemplateParamIds
    {
        /// <summary>
        /// Цветовая схема
        /// </summary>
        public static readonly ElementId ColorScheme = new ElementId(BuiltInParameter.VIEW_COLOR_FILL_SCHEME_ID);

        /// <summary>
        /// Диапазон вида
        /// </summary>
        public static readonly ElementId ViewRange = new ElementId(BuiltInParameter.VIEW_RANGE);

        /// <summary>
        /// Масштаб
        /// </summary>
        public static readonly ElementId Scale = new ElementId(BuiltInParameter.VIEW_SCALE);
    }
}

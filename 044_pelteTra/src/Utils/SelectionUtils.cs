namespace pelteTra.Utils
{
    using System;
    using System.Linq;
    using Autodesk.AutoCAD.DatabaseServices;
    using Autodesk.AutoCAD.EditorInput;
    using Autodesk.AutoCAD.Runtime;

    /// <summary>
    /// Типы примитивов, которые разбирает команда
    /// </summary>
    public static class SelectionUtils
    {
        /// <summary>
        /// Тексты
        /// </summary>
        public static readonly Type[] TextTypes = { typeof(DBText), typeof(MText) };

        /// <summary>
        /// Линии выносок
        /// </summary>
        public static readonly Type[] GeometryTypes = { typeof(Line), typeof(Polyline), typeof(Polyline2d), typeof(Polyline3d) };

        /// <summary>
        /// Стрелки, кроме дуг и фигур из полилиний, которые проверяются отдельно
        /// </summary>
        public static readonly Type[] ArrowTypes = { typeof(Solid), typeof(Hatch), typeof(Circle) };

        /// <summary>
        /// Фильтр выбора по всем разбираемым типам
        /// </summary>
        public static SelectionFilter GetSelectionFilter()
        {
            var dxfNames = TextTypes.Concat(GeometryTypes).Concat(ArrowTypes).Append(typeof(Arc))
                .Select(t => RXObject.GetClass(t).DxfName)
                .Distinct();
            return new SelectionFilter(new[] { new TypedValue((int)DxfCode.Start, string.Join(",", dxfNames)) });
        }
    }
}

using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace mprNumbering
{
    /// <summary>
    /// Фильтр выбора линий
    /// </summary>
    public class CurveSelectionFilter : ISelectionFilter
    {
        /// <summary>
        /// Проверка элемена на допустимость выделения
        /// </summary>
        /// <param name="elem">Элемент</param>
        /// <returns>true - допустимый</returns>
        public bool AllowElement(Element elem)
        {
            // Only model and detail lines can be picked.
            return elem is ModelCurve || elem is DetailCurve;
        }

        /// <inheritdoc />
        public bool AllowReference(Reference reference, XYZ position)
        {
            // References are never picked, only whole elements.
            return false;
        }
    }
}

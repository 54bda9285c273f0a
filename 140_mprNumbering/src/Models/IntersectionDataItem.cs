using Autodesk.Revit.DB;

namespace mprNumbering.Models
{
    /// <summary>
    /// Элемент данных о пересечения элементов с осями или линиями
    /// </summary>
    public class IntersectionDataItem
    {
        /// <summary>
        /// Инициализация нового экземпляра элемента с данными
        /// </summary>
        /// <param name="element">Элемент, с которыми пересекается данный элемент</param>
        /// <param name="point">Точка пересечения</param>
        /// <param name="parameter">Численное значение в представлении Revit элемента (Курва)</param>
        public IntersectionDataItem(Element element, XYZ point, double parameter)
        {
            // The element must not be null because its Id is read right away. The id is cached
            // alongside it.
            IntersectedElement = element;
            IntersectedElementId = element.Id;
            Point = point;
            // The parameter is a position on the intersected element's curve and can be used to
            // order intersections along it.
            Parameter = parameter;
        }

        /// <summary>
        /// Элемент, с которыми пересекается данный элемент
        /// </summary>
        public Element IntersectedElement { get; }

        public ElementId IntersectedElementId { get; }

        /// <summary>
        /// Точка пересечения
        /// </summary>
        public XYZ Point { get; }

        /// <summary>
        /// Численное значение в представлении Revit элемента (Курва)
        /// </summary>
        public double Parameter { get; }
    }
}

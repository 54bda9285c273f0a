namespace dorsaNix.Utils
{
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI.Selection;

    /// <summary>
    /// Фильтр выбора кривой
    /// </summary>
    public class CurveSelectionFilter : ISelectionFilter
    {
        /// <summary>
        /// Разрешен элемент
        /// </summary>
        /// <param name="elem">Элемент</param>
        /// <returns>
        ///   <c>true</c> if the specified element is allow element; otherwise, <c>false</c>.
        /// </returns>
        public bool AllowElement(Element elem)
        {
            // Only model and detail curves, including their subclasses, pass; every other element
            // is rejected.
            if (elem is ModelCurve || elem is DetailCurve)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The allow reference
        /// </summary>
        /// <param name="reference">
        /// The reference.
        /// </param>
        /// <param name="position">
        /// The position.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public bool AllowReference(Reference reference, XYZ position)
        {
            // Rejecting every reference limits picking to whole elements, never faces, edges or
            // points.
            return false;
        }
    }
}

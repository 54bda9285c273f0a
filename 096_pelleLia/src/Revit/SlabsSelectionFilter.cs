/*
 * Revit pick filter that admits only valid structural floors with a positive computed volume and
 * refuses all reference picks.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;
using RenbeRia.Utils;

namespace pelleLia.Revit
{
    /// <inheritdoc />
    public class SlabsSelectionFilter : ISelectionFilter
    {
        /// <inheritdoc />
        public bool AllowElement(Element elem)
        {
            return IsAllowableElement(elem);
        }

        /// <inheritdoc />
        public bool AllowReference(Reference reference, XYZ position)
        {
            // Faces, edges and points can never be picked; only whole elements are accepted,
            // through AllowElement.
            return false;
        }

        /// <summary>
        /// Элемент допустим для выделения
        /// </summary>
        /// <param name="elem">Элемент</param>
        /// <returns></returns>
        public static bool IsAllowableElement(Element elem)
        {
            if (!(elem is Floor) ||
                elem.Category == null ||
                !elem.IsValidObject)
                return false;
            var floor = (Floor)elem;

            // Both parameters must exist: a missing one makes the null-propagated comparison
            // false, so the element is rejected.
            if (floor.get_Parameter(BuiltInParameter.FLOOR_PARAM_IS_STRUCTURAL)?.AsInteger() == 1 &&
                floor.get_Parameter(BuiltInParameter.HOST_VOLUME_COMPUTED)?.AsDouble() > 0)
            {
                return true;
            }
            
            return false;
        }
    }
}

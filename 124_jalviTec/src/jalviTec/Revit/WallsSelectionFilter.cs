/*
 * Limits interactive picking to whole walls of one kind. AllowElement delegates to the static
 * IsAllowableElement check, which other code can also call directly. AllowReference refuses every
 * reference, so faces, edges and points cannot be picked.
 */
namespace jalviTec.Revit
{
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI.Selection;
    using RenbeRia.Utils;
    using Utils;

    /// <summary>
    /// Фильтр выбора элементов - стен
    /// </summary>
    public class WallsSelectionFilter : ISelectionFilter
    {
        public bool AllowElement(Element elem)
        {
            return IsAllowableElement(elem);
        }

        public bool AllowReference(Reference reference, XYZ position)
        {
            return false;
        }

        /// <summary>
        /// Accepts only a valid wall with no curtain grid, a structural definition parameter equal
        /// to 1, geometry that passes the linear-wall check, and a width of at least 100 mm after
        /// the feet-to-mm conversion. A 90 mm wall is rejected.
        /// </summary>
        public static bool IsAllowableElement(Element elem)
        {
            if (elem.IsValidObject &&
                elem is Wall wall &&
                wall.CurtainGrid == null &&
                wall.get_Parameter(BuiltInParameter.STRUCTURAL_DEFINITION_TYPE).AsInteger() == 1 &&
                Utils.GeometryUtils.IsLinearWall(wall) &&
                wall.Width.FtToMm() >= 100.0)
                return true;

            return false;
        }
    }
}

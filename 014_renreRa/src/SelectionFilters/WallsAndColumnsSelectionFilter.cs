/*
 * Accepts walls without a curtain grid and family instances in the architectural or structural
 * column categories. Every reference is refused.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;
using RenbeRia.Utils;

namespace renreRa.SelectionFilters
{
    /// <summary>
    ///     Selection filter for walls and columns
    /// </summary>
    public class WallsAndColumnsSelectionFilter : ISelectionFilter
    {
        /// <inheritdoc />
        public bool AllowElement(Element elem)
        {
            var cats = new[]
            {
                BuiltInCategory.OST_Columns,
                BuiltInCategory.OST_StructuralColumns
            };

            // && binds tighter than ||, so each type test is paired with its own check: the grid
            // check for walls and the category check for family instances.
            if (elem is Wall wall && wall.CurtainGrid == null ||
                elem is FamilyInstance fi && fi.IsAnyOf(cats))
                return true;
            return false;
        }

        /// <inheritdoc />
        public bool AllowReference(Reference reference, XYZ position)
        {
            return false;
        }
    }
}

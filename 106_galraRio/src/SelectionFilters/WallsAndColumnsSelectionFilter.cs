/*
 * Filters interactive selection down to walls, columns or both, as chosen when the filter is
 * built, excluding anything that belongs to a group.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;
using RenbeRia.Utils;

namespace galraRio.SelectionFilters
{
    public class WallsAndColumnsSelectionFilter : ISelectionFilter
    {
        /// <summary>
        /// Both flags are fixed at construction; with both false, every element is rejected.
        /// </summary>
        private readonly bool _getWalls;
        private readonly bool _getColumns;

        public WallsAndColumnsSelectionFilter(bool getWalls, bool getColumns)
        {
            _getWalls = getWalls;
            _getColumns = getColumns;
        }

        /// <inheritdoc />
        public bool AllowElement(Element elem)
        {
            // Walls need only be ungrouped, with no split capability check, unlike columns below.
            if (elem is Wall wall && wall.GroupId == ElementId.InvalidElementId && _getWalls)
                return true;

            // Columns must be ungrouped, in the architectural or structural column category, and
            // report CanSplit, since later processing splits them.
            if (_getColumns &&
                elem is FamilyInstance familyInstance &&
                familyInstance.GroupId == ElementId.InvalidElementId &&
                (familyInstance.Is(BuiltInCategory.OST_Columns) || familyInstance.Is(BuiltInCategory.OST_StructuralColumns)) &&
                familyInstance.CanSplit)
                return true;

            return false;
        }

        /// <inheritdoc />
        public bool AllowReference(Reference reference, XYZ position)
        {
            // Reference picks are always refused.
            return false;
        }
    }
}

/*
 * Lets the user pick only rooms that RevitUtils.IsValidRoom accepts. References are always
 * refused, so only whole elements can be picked.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI.Selection;
using renreRa.Helpers;

namespace renreRa.SelectionFilters
{
    /// <summary>
    ///     Selection filter for rooms
    /// </summary>
    public class RoomSelectionFilter : ISelectionFilter
    {
        /// <inheritdoc />
        public bool AllowElement(Element elem)
        {
            return elem is Room room && RevitUtils.IsValidRoom(room);
        }

        /// <inheritdoc />
        public bool AllowReference(Reference reference, XYZ position)
        {
            return false;
        }
    }
}

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI.Selection;

namespace mprFloorByRoom
{
    /// <summary>
    /// Фильтр выбора помещений: только размещённые помещения с границей
    /// </summary>
    public class RoomSelectionFilter : ISelectionFilter
    {
        /// <inheritdoc />
        public bool AllowElement(Element elem)
        {
            return elem is Room room && room.Area > 0;
        }

        /// <inheritdoc />
        public bool AllowReference(Reference reference, XYZ position)
        {
            return false;
        }
    }
}

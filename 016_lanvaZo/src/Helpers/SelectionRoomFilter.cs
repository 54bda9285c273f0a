/*
 * Accepts only rooms that are placed, have an area above 0.0001 and yield at least one boundary
 * loop under the plugin's shared boundary options. Unplaced rooms and rooms without boundaries are
 * rejected.
 */
namespace lanvaZo.Helpers
{
    using Abstractions;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Architecture;
    using Autodesk.Revit.UI.Selection;

    public class SelectionRoomFilter : IFilter, ISelectionFilter
    {
        public bool AllowElement(Element elem) => IsAllowableElement(elem);

        public bool AllowReference(Reference reference, XYZ position) => false;

        public bool IsAllowableElement(Element elem) =>
            elem is Room { Location: not null, Area: > 0.0001 } room
            && room.GetBoundarySegments(Models.PluginSettings.SpatialElementBoundaryOptions).Count > 0;
    }
}

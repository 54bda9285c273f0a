/*
 * Plain name and type-id pair with no change notification.
 */
using Autodesk.Revit.DB;

namespace mprAlignViews.Models
{
    public class ViewportType
    {
        public string Name { get; set; }
        public ElementId TypeId { get; set; }
    }
}

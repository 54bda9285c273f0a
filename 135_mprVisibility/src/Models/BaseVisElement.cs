/*
 * Tree item for a Revit element: it stores the element's Id beside the name that BaseVisItem
 * holds.
 */
using Autodesk.Revit.DB;

namespace mprVisibility.Models
{
    internal abstract class BaseVisElement : BaseVisItem
    {
        protected BaseVisElement(Element element, string name)
            : base(name)
        {
            Id = element.Id;
        }

        public ElementId Id { get; }
    }
}

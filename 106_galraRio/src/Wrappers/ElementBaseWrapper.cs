/*
 * Base for element wrappers: keeps the element's Id and provides property-change notification
 * through ObservableObject.
 */
using Autodesk.Revit.DB;
using ModPlusAPI.Mvvm;

namespace galraRio.Wrappers
{
    public abstract class ElementBaseWrapper : ObservableObject
    {
        protected ElementBaseWrapper(Element element)
        {
            Id = element.Id;
        }

        public ElementId Id { get;  }
    }
}

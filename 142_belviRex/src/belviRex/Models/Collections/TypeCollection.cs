using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace belviRex.Models.Collections
{
    /// <summary>
    /// Same as ElementCollection, used for element types.
    /// </summary>
    internal class TypeCollection : ElementCollection
    {
        public TypeCollection(IEnumerable<Element> elements)
            : base(elements)
        {
        }
    }
}

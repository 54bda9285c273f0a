/*
 * Element collection built from materials, which the base constructor stores as material wrappers.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace belviRex.Models.Collections
{
    internal class MaterialCollection : ElementCollection
    {
        public MaterialCollection(IEnumerable<Material> elements)
            : base(elements)
        {
        }
    }
}

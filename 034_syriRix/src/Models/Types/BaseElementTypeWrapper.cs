/*
 * Base for the type wrappers; it keeps an element type together with its name and family name.
 */
using Autodesk.Revit.DB;

namespace syriRix.Models.Types
{
    internal abstract class BaseElementTypeWrapper
    {
        protected BaseElementTypeWrapper(ElementType flexDuctType)
        {
            Name = flexDuctType.Name;
            FamilyName = flexDuctType.FamilyName;
            Type = flexDuctType;
        }

        public string Name { get; }

        public string FamilyName { get; }

        /// <summary>
        /// Gives "FamilyName: Name", which the diffuser settings save and match when restoring a
        /// selection.
        /// </summary>
        public string DisplayName => FamilyName + ": " + Name;

        public ElementType Type { get; }
    }
}

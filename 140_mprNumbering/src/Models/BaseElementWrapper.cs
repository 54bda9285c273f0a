/*
 * Abstract base for a wrapped Revit element. It holds the element's id, unique id and document,
 * and a settable NumberingValue, and declares hooks that subclasses implement to read a parameter
 * as display text and as a sort key. Equality and hashing both use UniqueId alone, so two wrappers
 * of the same element match in hash sets and dictionaries.
 */
using Autodesk.Revit.DB;

namespace mprNumbering.Models
{
    internal abstract class BaseElementWrapper
    {
        protected BaseElementWrapper(
            ElementId id,
            string uniqueId,
            Document document)
        {
            Id = id;
            UniqueId = uniqueId;
            Document = document;
        }

        public ElementId Id { get; }
        public string UniqueId { get; }
        public Document Document { get; }
        public object NumberingValue { get; set; }

        public abstract string GetParameterStringValue(ExtParameter extParameter);
        public abstract object GetParameterSortValue(ExtParameter extParameter);

        public override int GetHashCode()
        {
            return UniqueId.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as BaseElementWrapper);
        }

        public bool Equals(BaseElementWrapper obj)
        {
            // A null argument, or one that is not a wrapper, compares unequal.
            return obj != null && obj.UniqueId == UniqueId;
        }
    }
}

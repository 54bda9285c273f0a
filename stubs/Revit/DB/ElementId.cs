// Stand-in of the Revit API for running the add-ins here: the id of an element in a document.
using System;

namespace Autodesk.Revit.DB
{
    public class ElementId : IEquatable<ElementId>, IComparable<ElementId>
    {
        public ElementId(long id) => Value = id;

        public ElementId(int id) => Value = id;

        public ElementId(BuiltInCategory category) => Value = (long)category;

        public ElementId(BuiltInParameter parameter) => Value = (long)parameter;

        public static ElementId InvalidElementId => new ElementId(-1L);

        public long Value { get; }

        public int IntegerValue => (int)Value;

        public bool Equals(ElementId other) => other is not null && other.Value == Value;

        public override bool Equals(object obj) => obj is ElementId other && other.Value == Value;

        public override int GetHashCode() => Value.GetHashCode();

        public int Compare(ElementId id) => CompareTo(id);

        public int CompareTo(ElementId other) => other is null ? 1 : Value.CompareTo(other.Value);

        public override string ToString() => Value.ToString();

        public static bool operator ==(ElementId a, ElementId b) => a is null ? b is null : a.Equals(b);

        public static bool operator !=(ElementId a, ElementId b) => !(a == b);

        public static bool operator <(ElementId a, ElementId b) => a.CompareTo(b) < 0;

        public static bool operator >(ElementId a, ElementId b) => a.CompareTo(b) > 0;

        public static bool operator <=(ElementId a, ElementId b) => a.CompareTo(b) <= 0;

        public static bool operator >=(ElementId a, ElementId b) => a.CompareTo(b) >= 0;
    }
}

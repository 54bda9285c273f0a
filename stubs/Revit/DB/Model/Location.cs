// Stand-in of the Revit API for running the add-ins here: element locations, references to elements and their
// geometry, and the copying of elements.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Autodesk.Revit.DB
{
    public abstract class Location : IOwnedState
    {
        public abstract bool Move(XYZ translation);

        public abstract bool Rotate(Line axis, double angle);

        internal abstract void Apply(Transform transform);
    }

    public class LocationPoint : Location
    {
        public LocationPoint(XYZ point, double rotation = 0)
        {
            Point = point;
            Rotation = rotation;
        }

        public XYZ Point { get; set; }

        /// <summary>The angle about Z from the X axis.</summary>
        public double Rotation { get; set; }

        public override bool Move(XYZ translation)
        {
            Point += translation;
            return true;
        }

        public override bool Rotate(Line axis, double angle)
        {
            Apply(Transform.CreateRotationAtPoint(axis.Direction, angle, axis.Origin));
            return true;
        }

        internal override void Apply(Transform transform)
        {
            Point = transform.OfPoint(Point);
            var x = transform.OfVector(new XYZ(Math.Cos(Rotation), Math.Sin(Rotation), 0));
            Rotation = Math.Atan2(x.Y, x.X);
        }
    }

    public class LocationCurve : Location
    {
        private Curve _curve;

        public LocationCurve(Curve curve) => _curve = curve;

        /// <summary>The element that the curve locates (for the joins at its ends).</summary>
        internal Element Owner { get; set; }

        /// <summary>A copy of the curve (changing it doesn't move the element); setting it moves the element.</summary>
        public Curve Curve
        {
            get => _curve.Clone();
            set => _curve = value ?? throw new Autodesk.Revit.Exceptions.ArgumentNullException("value");
        }

        public override bool Move(XYZ translation)
        {
            Apply(Transform.CreateTranslation(translation));
            return true;
        }

        public override bool Rotate(Line axis, double angle)
        {
            Apply(Transform.CreateRotationAtPoint(axis.Direction, angle, axis.Origin));
            return true;
        }

        internal override void Apply(Transform transform) => _curve = _curve.CreateTransformed(transform);

        /// <summary>The elements whose location curves end where this one's end is.</summary>
        public ElementArray get_ElementsAtJoin(int end)
        {
            var result = new ElementArray();
            var doc = Owner?.Document;
            if (doc == null)
                return result;
            // This stub finds the elements by comparing curve end points within 1e-6, whether or
            // not the elements are joined. It returns an empty array when the curve has no owner
            // document. Revit follows the element's actual joins.
            var point = _curve.GetEndPoint(end);
            foreach (var e in doc.AllElements())
            {
                if (e is not ElementType && e.Location is LocationCurve lc && lc.Curve.IsBound &&
                    (lc.Curve.GetEndPoint(0).IsAlmostEqualTo(point, 1e-6) || lc.Curve.GetEndPoint(1).IsAlmostEqualTo(point, 1e-6)))
                    result.Append(e);
            }

            return result;
        }
    }

    public enum ElementReferenceType
    {
        REFERENCE_TYPE_NONE,
        REFERENCE_TYPE_LINEAR,
        REFERENCE_TYPE_SURFACE,
        REFERENCE_TYPE_FOREIGN,
    }

    /// <summary>A reference to an element, to a face, edge or curve of its geometry, or to an element of a linked model.</summary>
    public class Reference
    {
        public Reference(Element element)
        {
            ElementId = element.Id;
            Document = element.Document;
        }

        internal Reference(Reference parent, int endIndex)
        {
            ElementId = parent.ElementId;
            Document = parent.Document;
            LinkedElementId = parent.LinkedElementId;
            GeometryIndex = parent.GeometryIndex;
            EndIndex = endIndex;
            ElementReferenceType = ElementReferenceType.REFERENCE_TYPE_LINEAR;
        }

        internal Reference(Element element, ElementReferenceType type, int geometryIndex) : this(element)
        {
            ElementReferenceType = type;
            GeometryIndex = geometryIndex;
        }

        internal Document Document { get; }

        internal int GeometryIndex { get; set; } = -1;

        internal int EndIndex { get; set; } = -1;

        public ElementId ElementId { get; private set; }

        public ElementId LinkedElementId { get; private set; } = ElementId.InvalidElementId;

        public ElementReferenceType ElementReferenceType { get; private set; }

        /// <summary>The point where the reference was picked.</summary>
        public XYZ GlobalPoint { get; set; }

        public UV UVPoint { get; set; }

        public Reference CreateLinkReference(RevitLinkInstance linkInstance) =>
            new Reference(linkInstance)
            {
                LinkedElementId = ElementId,
                GeometryIndex = GeometryIndex,
                EndIndex = EndIndex,
                ElementReferenceType = ElementReferenceType,
                GlobalPoint = GlobalPoint,
            };

        /// <summary>"unique id[/linked unique id]:kind:geometry index:end index".</summary>
        public string ConvertToStableRepresentation(Document document)
        {
            // The string layout belongs to this stub, not to Revit. Stable strings made by Revit
            // fail to parse here, and strings made here mean nothing to Revit.
            var element = document.GetElement(ElementId);
            var id = element?.UniqueId ?? ElementId.ToString();
            if (LinkedElementId != ElementId.InvalidElementId)
                id += "/" + LinkedElementId.Value;
            return $"{id}:{(int)ElementReferenceType}:{GeometryIndex}:{EndIndex}";
        }

        public static Reference ParseFromStableRepresentation(Document document, string representation)
        {
            var parts = representation?.Split(':') ?? Array.Empty<string>();
            if (parts.Length != 4)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The string is not a reference.");
            var ids = parts[0].Split('/');
            // Unlike Revit, this stub also accepts a plain numeric element id where the unique id
            // would be.
            var element = document.GetElement(ids[0]) ??
                          (long.TryParse(ids[0], out var raw) ? document.GetElement(new ElementId(raw)) : null);
            if (element == null)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The element of the reference is not in the document.");
            var reference = new Reference(element, (ElementReferenceType)int.Parse(parts[1]), int.Parse(parts[2]))
            {
                EndIndex = int.Parse(parts[3]),
            };
            if (ids.Length > 1)
                reference.LinkedElementId = new ElementId(long.Parse(ids[1]));
            return reference;
        }

        public override bool Equals(object obj) =>
            obj is Reference r && r.ElementId == ElementId && r.LinkedElementId == LinkedElementId &&
            r.GeometryIndex == GeometryIndex && r.EndIndex == EndIndex && r.ElementReferenceType == ElementReferenceType;

        public override int GetHashCode() => HashCode.Combine(ElementId.Value, LinkedElementId.Value, GeometryIndex, EndIndex);

        public static bool operator ==(Reference a, Reference b) => a is null ? b is null : a.Equals(b);

        public static bool operator !=(Reference a, Reference b) => !(a == b);
    }

    public class ReferenceArray : System.Collections.Generic.IEnumerable<Reference>
    {
        private readonly List<Reference> _items = new List<Reference>();

        public int Size => _items.Count;

        public bool IsEmpty => _items.Count == 0;

        public Reference get_Item(int index) => _items[index];

        [System.Runtime.CompilerServices.IndexerName("ItemAt")]
        public Reference this[int index] => _items[index];

        public void Append(Reference reference) => _items.Add(reference);

        public void Insert(Reference reference, int index) => _items.Insert(index, reference);

        public void Clear() => _items.Clear();

        public System.Collections.Generic.IEnumerator<Reference> GetEnumerator() => _items.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ElementArray : System.Collections.Generic.IEnumerable<Element>
    {
        private readonly List<Element> _items = new List<Element>();

        public int Size => _items.Count;

        public bool IsEmpty => _items.Count == 0;

        public Element get_Item(int index) => _items[index];

        [System.Runtime.CompilerServices.IndexerName("ItemAt")]
        public Element this[int index] => _items[index];

        public void Append(Element element) => _items.Add(element);

        public System.Collections.Generic.IEnumerator<Element> GetEnumerator() => _items.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ElementSet : System.Collections.Generic.IEnumerable<Element>
    {
        private readonly List<Element> _items = new List<Element>();

        public int Size => _items.Count;

        public bool IsEmpty => _items.Count == 0;

        public bool Contains(Element element) => _items.Contains(element);

        public bool Insert(Element element)
        {
            if (_items.Contains(element))
                return false;
            _items.Add(element);
            return true;
        }

        public int Erase(Element element) => _items.Remove(element) ? 1 : 0;

        public void Clear() => _items.Clear();

        public System.Collections.Generic.IEnumerator<Element> GetEnumerator() => _items.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>Gives the faces, edges and curves of an element's geometry references to them.</summary>
    internal static class GeometryReferences
    {
        public static void Assign(Element element, GeometryObject geometryObject)
        {
            var index = 0;
            void Set(GeometryObject o, ElementReferenceType type)
            {
                o.Owner = element;
                o.Id = index;
                var reference = new Reference(element, type, index++);
                switch (o)
                {
                    case Face f:
                        f.Reference = reference;
                        break;
                    case Edge e:
                        e.Reference = reference;
                        break;
                    case Curve c:
                        c.Reference = reference;
                        break;
                }
            }

            switch (geometryObject)
            {
                case Solid s:
                    foreach (Face f in s.Faces)
                        Set(f, ElementReferenceType.REFERENCE_TYPE_SURFACE);
                    foreach (Edge e in s.Edges)
                        Set(e, ElementReferenceType.REFERENCE_TYPE_LINEAR);
                    break;
                case Curve c:
                    Set(c, ElementReferenceType.REFERENCE_TYPE_LINEAR);
                    break;
            }
        }
    }

    internal static class GeometryPoints
    {
        public static IEnumerable<XYZ> Of(GeometryObject o)
        {
            switch (o)
            {
                case Solid s:
                    return s.Vertices();
                case Curve c:
                    return c.Tessellate();
                case Mesh m:
                    return m.Vertices;
                case PolyLine p:
                    return p.GetCoordinates();
                case Point p:
                    return new[] { p.Coord };
                case GeometryInstance gi:
                    return gi.GetInstanceGeometry().SelectMany(Of);
                case GeometryElement ge:
                    return ge.SelectMany(Of);
                default:
                    return Enumerable.Empty<XYZ>();
            }
        }
    }

    /// <summary>Copies an element: its fields, with new parameter objects and new containers.</summary>
    internal static class ElementCopier
    {
        public static Element Copy(Element source)
        {
            var copy = (Element)CloneObject(source);
            copy.Id = ElementId.InvalidElementId;
            copy.Document = null;
            copy.ParameterList = source.ParameterList.Select(p => (Parameter)CloneObject(p)).ToList();
            foreach (var p in copy.ParameterList)
                p.Element = copy;
            copy.Location = source.Location == null ? null : (Location)CloneObject(source.Location);
            if (copy.Location is LocationCurve lc)
                lc.Owner = copy;
            copy.HiddenInViews = new HashSet<long>();
            copy.OnCopied();
            return copy;
        }

        private static readonly MethodInfo MemberwiseCloneMethod =
            typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        private static object CloneObject(object source)
        {
            var clone = MemberwiseCloneMethod.Invoke(source, null);
            for (var t = source.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var v = f.GetValue(source);
                    if (v == null || v is string)
                        continue;
                    var type = v.GetType();
                    if (type.IsGenericType && (type.GetGenericTypeDefinition() == typeof(List<>) ||
                                               type.GetGenericTypeDefinition() == typeof(Dictionary<,>) ||
                                               type.GetGenericTypeDefinition() == typeof(HashSet<>)))
                        f.SetValue(clone, Activator.CreateInstance(type, v));
                }
            }

            return clone;
        }
    }
}

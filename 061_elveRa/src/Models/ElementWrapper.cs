/*
 * Wraps a placed Revit element, recording its id and built-in category up front and answering type
 * tests, host lookups, references and geometry on demand. Geometry is read from Revit at most once
 * per visibility flag while the result is non-null, and is then served from one of two cached
 * fields.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.Structure;
using elveRa.Enums;
#nullable disable
namespace elveRa.Models
{
    /// <summary>
    /// Элемент помещенный в модель
    /// </summary>
    public class ElementWrapper
    {
        private readonly Element _element;

        public ElementWrapper(Element element)
        {
            _element = element;
            Id = element.Id;
            // A null Category throws here, and the id value is cast to the enum without checking
            // that it names a defined member.
            BuiltInCategory = (BuiltInCategory)element.Category.Id.Value;
        }

        public ElementId Id { get; }

        public BuiltInCategory BuiltInCategory { get; }

        public List<Solid> Solids { get; set; }

        public List<Line> Lines { get; set; }

        private GeometryElement _geometry;

        private GeometryElement _geometryIncludeNonVisibleObjects;

        public Reference GetReference() => new Reference(_element);

        public IEnumerable<Reference> GetSubelementReferences() => _element.GetSubelements().Select(subelement => subelement.GetReference());

        public Element GetElement() => _element;

        public ElementWrapper GetHostElement()
        {
            // Each call builds a new wrapper, so the host must also have a category to get past
            // the constructor.
            if (_element is FamilyInstance { Host: not null } fi)
                return new ElementWrapper(fi.Host);

            return null;
        }

        public ICollection<ElementId> GetGeneratingElementIds(GeometryObject geometryObject)
        {
            return _element.GetGeneratingElementIds(geometryObject);
        }

        public IEnumerable<GeometryObject> GetGeometry(Options options, bool includeNonVisibleObjects = false)
        {
            // The cache is keyed only by the flag: once a result is stored, options passed on
            // later calls are ignored.
            if (!includeNonVisibleObjects && _geometry != null)
                return _geometry;

            if (includeNonVisibleObjects && _geometryIncludeNonVisibleObjects != null)
                return _geometryIncludeNonVisibleObjects;

            // This changes the caller's options object, and the change stays in effect after the
            // call returns.
            options.IncludeNonVisibleObjects = includeNonVisibleObjects;
            GeometryElement geometryElement = _element.get_Geometry(options);

            if (includeNonVisibleObjects)
            {
                if (geometryElement != null) _geometryIncludeNonVisibleObjects = geometryElement.GetTransformed(Transform.Identity);
                return _geometryIncludeNonVisibleObjects;
            }

            if (geometryElement != null)
                _geometry = geometryElement.GetTransformed(Transform.Identity);
            return (IEnumerable<GeometryObject>)_geometry ?? Enumerable.Empty<GeometryObject>();
        }

        public bool IsInHostPlaced()
        {
            // A family instance hosted by a level returns false.
            return _element is FamilyInstance { Host: not null } fi && !(fi.Host is Level);
        }

        public bool IsGrid() => _element is Grid;

        public bool IsLevel() => _element is Level;

        public bool IsRebar() => _element is Rebar;

        public bool IsPipe() => _element is Pipe;

        public bool IsDuct() => _element is Duct;

        public bool IsCableTray() => _element is CableTray;

        public bool IsFloor() => _element is Floor;

        /// <summary>
        /// This is a direct cast that throws for a non-rebar element, so call IsRebar first.
        /// </summary>
        public Rebar GetRebar() => (Rebar)_element;

        public Curve GetLocationCurve()
        {
            // Returns null when the element's location is not a curve.
            return (_element.Location as LocationCurve)?.Curve;
        }
    }
}

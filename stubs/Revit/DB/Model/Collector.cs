// Stand-in of the Revit API for running the add-ins here: the element collector and the element filters, which
// pick elements of a document by class, category, type-ness, parameter values, bounding box and more.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Autodesk.Revit.DB
{
    public class FilteredElementCollector : IEnumerable<Element>, IDisposable
    {
        private readonly Document _document;
        private readonly Func<IEnumerable<Element>> _source;
        private readonly List<Func<Element, bool>> _filters = new List<Func<Element, bool>>();

        public FilteredElementCollector(Document document)
        {
            _document = document;
            _source = document.AllElements;
        }

        public FilteredElementCollector(Document document, ICollection<ElementId> elementIds)
        {
            _document = document;
            var ids = elementIds.ToList();
            _source = () => ids.Select(document.GetElement).Where(e => e != null);
        }

        /// <summary>The elements visible in the view: those it owns and the model elements it doesn't hide.</summary>
        public FilteredElementCollector(Document document, ElementId viewId)
        {
            _document = document;
            // Revit also refuses a view template here, the case that
            // IsViewValidForElementIteration reports. This stub accepts any view, templates
            // included.
            if (!(document.GetElement(viewId) is View view))
                throw new Autodesk.Revit.Exceptions.ArgumentException("The id is not a view of the document.");
            _source = () => document.AllElements().Where(view.Shows);
        }

        public static bool IsViewValidForElementIteration(Document document, ElementId viewId) =>
            document.GetElement(viewId) is View view && !view.IsTemplate;

        /// <summary>
        /// Any type passes here, matched by IsInstanceOfType, so subclasses match too. Revit throws
        /// for some element classes that it does not support in this filter and expects a supported
        /// base class instead.
        /// </summary>
        public FilteredElementCollector OfClass(Type type) => Add(e => type.IsInstanceOfType(e));

        public FilteredElementCollector OfCategory(BuiltInCategory category) => OfCategoryId(new ElementId(category));

        public FilteredElementCollector OfCategoryId(ElementId categoryId) => Add(e => e.Category?.Id == categoryId);

        public FilteredElementCollector WhereElementIsElementType() => Add(e => e is ElementType);

        public FilteredElementCollector WhereElementIsNotElementType() => Add(e => !(e is ElementType));

        public FilteredElementCollector WhereElementIsViewIndependent() => Add(e => !e.ViewSpecific);

        public FilteredElementCollector OwnedByView(ElementId viewId) => Add(e => e.OwnerViewId == viewId);

        public FilteredElementCollector WherePasses(ElementFilter filter) => Add(filter.PassesFilter);

        public FilteredElementCollector Excluding(ICollection<ElementId> idsToExclude)
        {
            var ids = new HashSet<long>(idsToExclude.Select(i => i.Value));
            return Add(e => !ids.Contains(e.Id.Value));
        }

        public FilteredElementCollector IntersectWith(FilteredElementCollector other)
        {
            var ids = new HashSet<long>(other.Select(e => e.Id.Value));
            return Add(e => ids.Contains(e.Id.Value));
        }

        public FilteredElementCollector UnionWith(FilteredElementCollector other)
        {
            var mine = this.ToList();
            var union = mine.Concat(other.Where(e => mine.All(m => m.Id != e.Id))).ToList();
            _filters.Clear();
            var ids = new HashSet<long>(union.Select(e => e.Id.Value));
            return Add(e => ids.Contains(e.Id.Value));
        }

        private FilteredElementCollector Add(Func<Element, bool> filter)
        {
            _filters.Add(filter);
            return this;
        }

        public IList<Element> ToElements() => this.ToList();

        public ICollection<ElementId> ToElementIds() => this.Select(e => e.Id).ToList();

        public Element FirstElement() => this.FirstOrDefault();

        public ElementId FirstElementId() => FirstElement()?.Id ?? ElementId.InvalidElementId;

        /// <summary>
        /// Revit throws if a collector is iterated before any filter has been applied to it. This
        /// stub allows it and yields every element of the source. Each enumeration runs the source
        /// and the filters again and copies the result, so changes to the document show up on the
        /// next pass.
        /// </summary>
        public IEnumerator<Element> GetEnumerator() =>
            _source().Where(e => _filters.All(f => f(e))).ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// Does nothing in this stub. In Revit, disposing the collector frees its native resources.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public abstract class ElementFilter : IDisposable
    {
        protected ElementFilter(bool inverted) => Inverted = inverted;

        public bool Inverted { get; }

        internal abstract bool Passes(Element element);

        public bool PassesFilter(Element element) => element != null && Passes(element) != Inverted;

        public bool PassesFilter(Document document, ElementId id) => PassesFilter(document.GetElement(id));

        public void Dispose()
        {
        }
    }

    public abstract class ElementQuickFilter : ElementFilter
    {
        protected ElementQuickFilter(bool inverted) : base(inverted)
        {
        }
    }

    public abstract class ElementSlowFilter : ElementFilter
    {
        protected ElementSlowFilter(bool inverted) : base(inverted)
        {
        }
    }

    public class ElementCategoryFilter : ElementQuickFilter
    {
        public ElementCategoryFilter(BuiltInCategory category) : this(new ElementId(category), false)
        {
        }

        public ElementCategoryFilter(BuiltInCategory category, bool inverted) : this(new ElementId(category), inverted)
        {
        }

        public ElementCategoryFilter(ElementId categoryId) : this(categoryId, false)
        {
        }

        public ElementCategoryFilter(ElementId categoryId, bool inverted) : base(inverted) => CategoryId = categoryId;

        public ElementId CategoryId { get; }

        internal override bool Passes(Element element) => element.Category?.Id == CategoryId;
    }

    public class ElementMulticategoryFilter : ElementQuickFilter
    {
        private readonly HashSet<long> _ids;

        public ElementMulticategoryFilter(ICollection<BuiltInCategory> categories) : this(categories, false)
        {
        }

        public ElementMulticategoryFilter(ICollection<BuiltInCategory> categories, bool inverted) : base(inverted) =>
            _ids = new HashSet<long>(categories.Select(c => (long)c));

        public ElementMulticategoryFilter(ICollection<ElementId> categoryIds) : this(categoryIds, false)
        {
        }

        public ElementMulticategoryFilter(ICollection<ElementId> categoryIds, bool inverted) : base(inverted) =>
            _ids = new HashSet<long>(categoryIds.Select(c => c.Value));

        public ICollection<ElementId> GetCategoryIds() => _ids.Select(i => new ElementId(i)).ToList();

        internal override bool Passes(Element element) => element.Category != null && _ids.Contains(element.Category.Id.Value);
    }

    public class ElementClassFilter : ElementQuickFilter
    {
        public ElementClassFilter(Type type) : this(type, false)
        {
        }

        public ElementClassFilter(Type type, bool inverted) : base(inverted) => ElementClass = type;

        public Type ElementClass { get; }

        internal override bool Passes(Element element) => ElementClass.IsInstanceOfType(element);
    }

    public class ElementIsElementTypeFilter : ElementQuickFilter
    {
        public ElementIsElementTypeFilter() : base(false)
        {
        }

        public ElementIsElementTypeFilter(bool inverted) : base(inverted)
        {
        }

        internal override bool Passes(Element element) => element is ElementType;
    }

    public class ElementIsCurveDrivenFilter : ElementQuickFilter
    {
        public ElementIsCurveDrivenFilter() : base(false)
        {
        }

        public ElementIsCurveDrivenFilter(bool inverted) : base(inverted)
        {
        }

        internal override bool Passes(Element element) => element.Location is LocationCurve;
    }

    public class ElementWorksetFilter : ElementQuickFilter
    {
        private readonly WorksetId _worksetId;

        public ElementWorksetFilter(WorksetId worksetId) : this(worksetId, false)
        {
        }

        public ElementWorksetFilter(WorksetId worksetId, bool inverted) : base(inverted) => _worksetId = worksetId;

        internal override bool Passes(Element element) => element.WorksetId == _worksetId;
    }

    public class ElementDesignOptionFilter : ElementQuickFilter
    {
        private readonly ElementId _designOptionId;

        public ElementDesignOptionFilter(ElementId designOptionId) : this(designOptionId, false)
        {
        }

        public ElementDesignOptionFilter(ElementId designOptionId, bool inverted) : base(inverted) => _designOptionId = designOptionId;

        internal override bool Passes(Element element) =>
            (element.DesignOption?.Id ?? ElementId.InvalidElementId) == _designOptionId;
    }

    public class ExtensibleStorageFilter : ElementQuickFilter
    {
        private readonly Guid _schemaGuid;

        public ExtensibleStorageFilter(Guid schemaGuid) : this(schemaGuid, false)
        {
        }

        public ExtensibleStorageFilter(Guid schemaGuid, bool inverted) : base(inverted) => _schemaGuid = schemaGuid;

        internal override bool Passes(Element element) => element.Entities.ContainsKey(_schemaGuid);
    }

    public class FamilyInstanceFilter : ElementQuickFilter
    {
        private readonly ElementId _symbolId;

        public FamilyInstanceFilter(Document document, ElementId familySymbolId) : base(false) => _symbolId = familySymbolId;

        internal override bool Passes(Element element) => element is FamilyInstance && element.GetTypeId() == _symbolId;
    }

    public class ElementLevelFilter : ElementQuickFilter
    {
        private readonly ElementId _levelId;

        public ElementLevelFilter(ElementId levelId) : this(levelId, false)
        {
        }

        public ElementLevelFilter(ElementId levelId, bool inverted) : base(inverted) => _levelId = levelId;

        internal override bool Passes(Element element) => element.LevelId == _levelId;
    }

    public class ElementOwnerViewFilter : ElementQuickFilter
    {
        private readonly ElementId _viewId;

        public ElementOwnerViewFilter(ElementId viewId) : this(viewId, false)
        {
        }

        public ElementOwnerViewFilter(ElementId viewId, bool inverted) : base(inverted) => _viewId = viewId;

        internal override bool Passes(Element element) => element.OwnerViewId == _viewId;
    }

    /// <summary>Passes elements whose bounding box meets the outline.</summary>
    public class BoundingBoxIntersectsFilter : ElementQuickFilter
    {
        private readonly Outline _outline;
        private readonly double _tolerance;

        public BoundingBoxIntersectsFilter(Outline outline) : this(outline, 0, false)
        {
        }

        public BoundingBoxIntersectsFilter(Outline outline, bool inverted) : this(outline, 0, inverted)
        {
        }

        public BoundingBoxIntersectsFilter(Outline outline, double tolerance) : this(outline, tolerance, false)
        {
        }

        public BoundingBoxIntersectsFilter(Outline outline, double tolerance, bool inverted) : base(inverted)
        {
            _outline = outline;
            _tolerance = tolerance;
        }

        internal override bool Passes(Element element)
        {
            var box = element is ElementType ? null : element.get_BoundingBox(null);
            return box != null && BoxOutline.Of(box).Intersects(_outline, _tolerance);
        }
    }

    public class BoundingBoxIsInsideFilter : ElementQuickFilter
    {
        private readonly Outline _outline;
        private readonly double _tolerance;

        public BoundingBoxIsInsideFilter(Outline outline) : this(outline, 0, false)
        {
        }

        public BoundingBoxIsInsideFilter(Outline outline, double tolerance, bool inverted) : base(inverted)
        {
            _outline = outline;
            _tolerance = tolerance;
        }

        internal override bool Passes(Element element)
        {
            var box = element is ElementType ? null : element.get_BoundingBox(null);
            return box != null && _outline.ContainsOtherOutline(BoxOutline.Of(box), _tolerance);
        }
    }

    public class BoundingBoxContainsPointFilter : ElementQuickFilter
    {
        private readonly XYZ _point;
        private readonly double _tolerance;

        public BoundingBoxContainsPointFilter(XYZ point) : this(point, 0, false)
        {
        }

        public BoundingBoxContainsPointFilter(XYZ point, double tolerance, bool inverted) : base(inverted)
        {
            _point = point;
            _tolerance = tolerance;
        }

        internal override bool Passes(Element element)
        {
            var box = element is ElementType ? null : element.get_BoundingBox(null);
            return box != null && BoxOutline.Of(box).Contains(_point, _tolerance);
        }
    }

    internal static class BoxOutline
    {
        public static Outline Of(BoundingBoxXYZ box)
        {
            var corners = box.Corners().ToList();
            var b = BoundingBoxXYZ.Of(corners);
            return new Outline(b.Min, b.Max);
        }
    }

    /// <summary>Passes elements that meet the solid: whose solids share a point with it, or, for elements
    /// without solids, whose bounding box meets the solid's.</summary>
    public class ElementIntersectsSolidFilter : ElementSlowFilter
    {
        private readonly Solid _solid;

        public ElementIntersectsSolidFilter(Solid solid) : this(solid, false)
        {
        }

        public ElementIntersectsSolidFilter(Solid solid, bool inverted) : base(inverted) => _solid = solid;

        public Solid GetSolid() => _solid;

        internal override bool Passes(Element element) => SolidMeeting.Meets(_solid, element);
    }

    public class ElementIntersectsElementFilter : ElementSlowFilter
    {
        private readonly Element _element;

        public ElementIntersectsElementFilter(Element element) : this(element, false)
        {
        }

        public ElementIntersectsElementFilter(Element element, bool inverted) : base(inverted) => _element = element;

        internal override bool Passes(Element element)
        {
            if (element.Id == _element.Id)
                return false;
            var solids = _element.GeometryObjects.OfType<Solid>().ToList();
            if (solids.Count > 0)
                return solids.Any(s => SolidMeeting.Meets(s, element));
            var a = _element.get_BoundingBox(null);
            var b = element.get_BoundingBox(null);
            return a != null && b != null && BoxOutline.Of(a).Intersects(BoxOutline.Of(b), 0);
        }
    }

    internal static class SolidMeeting
    {
        public static bool Meets(Solid solid, Element element)
        {
            var box = solid.GetBoundingBox();
            var own = element.get_BoundingBox(null);
            if (own == null || !BoxOutline.Of(own).Intersects(new Outline(box.Min, box.Max), 1e-9))
                return false;
            var solids = element.GeometryObjects.OfType<Solid>().ToList();
            if (solids.Count == 0)
                return true;
            foreach (var s in solids)
            {
                // Two solids count as meeting only if a vertex of either lies inside the other, or
                // an edge of the element's solid crosses the given solid. Overlaps that touch
                // neither, such as the given solid's edges passing through the element's solid,
                // are missed, whereas Revit computes the real intersection.
                if (s.Vertices().Any(solid.Contains) || solid.Vertices().Any(s.Contains))
                    return true;
                foreach (Edge e in s.Edges)
                {
                    if (e.ApproximateLength > 1e-9 && solid.IntersectWithCurve(e.AsCurve(), null).SegmentCount > 0)
                        return true;
                }
            }

            return false;
        }
    }

    public abstract class ElementLogicalFilter : ElementFilter
    {
        private List<ElementFilter> _filters;

        protected ElementLogicalFilter(IList<ElementFilter> filters, bool inverted) : base(inverted) => _filters = filters.ToList();

        public IList<ElementFilter> GetFilters() => _filters.ToList();

        internal IReadOnlyList<ElementFilter> Filters => _filters;
    }

    public class LogicalOrFilter : ElementLogicalFilter
    {
        public LogicalOrFilter(IList<ElementFilter> filters) : base(filters, false)
        {
        }

        public LogicalOrFilter(IList<ElementFilter> filters, bool inverted) : base(filters, inverted)
        {
        }

        public LogicalOrFilter(ElementFilter filter1, ElementFilter filter2) : base(new[] { filter1, filter2 }, false)
        {
        }

        internal override bool Passes(Element element) => Filters.Any(f => f.PassesFilter(element));
    }

    public class LogicalAndFilter : ElementLogicalFilter
    {
        public LogicalAndFilter(IList<ElementFilter> filters) : base(filters, false)
        {
        }

        public LogicalAndFilter(IList<ElementFilter> filters, bool inverted) : base(filters, inverted)
        {
        }

        public LogicalAndFilter(ElementFilter filter1, ElementFilter filter2) : base(new[] { filter1, filter2 }, false)
        {
        }

        internal override bool Passes(Element element) => Filters.All(f => f.PassesFilter(element));
    }

    public class ElementParameterFilter : ElementSlowFilter
    {
        private readonly List<FilterRule> _rules;

        public ElementParameterFilter(FilterRule rule) : this(new List<FilterRule> { rule }, false)
        {
        }

        public ElementParameterFilter(FilterRule rule, bool inverted) : this(new List<FilterRule> { rule }, inverted)
        {
        }

        public ElementParameterFilter(IList<FilterRule> rules) : this(rules, false)
        {
        }

        public ElementParameterFilter(IList<FilterRule> rules, bool inverted) : base(inverted) => _rules = rules.ToList();

        public IList<FilterRule> GetRules() => _rules.ToList();

        internal override bool Passes(Element element) => _rules.All(r => r.ElementPasses(element));
    }
}

// Stand-in of the Revit API for running the add-ins here: moving, rotating, mirroring and copying elements,
// joining geometry, and the options of element geometry.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Moving, rotating and copying each build one Transform and hand every element found to Apply,
    /// which changes the element's location, geometry and the fields of known element kinds, then
    /// remaps its bounding box. Copies between documents go through CopyInto, which remembers each
    /// source id it has handled and brings along, or matches by name, the types and families the
    /// copies use.
    /// </summary>
    public static class ElementTransformUtils
    {
        public static void MoveElement(Document document, ElementId elementToMove, XYZ translation) =>
            MoveElements(document, new List<ElementId> { elementToMove }, translation);

        public static void MoveElements(Document document, ICollection<ElementId> elementsToMove, XYZ translation) =>
            Apply(document, elementsToMove, Transform.CreateTranslation(translation));

        public static void RotateElement(Document document, ElementId elementToRotate, Line axis, double angle) =>
            RotateElements(document, new List<ElementId> { elementToRotate }, axis, angle);

        public static void RotateElements(Document document, ICollection<ElementId> elementsToRotate, Line axis, double angle) =>
            Apply(document, elementsToRotate, Transform.CreateRotationAtPoint(axis.Direction, angle, axis.IsBound ? axis.GetEndPoint(0) : axis.Origin));

        public static ICollection<ElementId> CopyElement(Document document, ElementId elementToCopy, XYZ translation) =>
            CopyElements(document, new List<ElementId> { elementToCopy }, translation);

        /// <summary>
        /// Only the listed elements are copied here, unlike Revit, which may also copy their
        /// dependent elements, so its result can hold more ids than were given.
        /// </summary>
        public static ICollection<ElementId> CopyElements(Document document, ICollection<ElementId> elementsToCopy, XYZ translation)
        {
            var copies = elementsToCopy.Select(document.GetElement).Where(e => e != null).Select(e => document.CopyOf(e)).ToList();
            var ids = copies.Select(c => c.Id).ToList();
            Apply(document, ids, Transform.CreateTranslation(translation));
            return ids;
        }

        /// <summary>Copies elements between documents (or views); types they use that the target lacks are copied too,
        /// or, for a type of the same name, taken from the target where the options say so.</summary>
        public static ICollection<ElementId> CopyElements(Document sourceDocument, ICollection<ElementId> elementsToCopy, Document destinationDocument, Transform transform, CopyPasteOptions options)
        {
            var map = new Dictionary<long, ElementId>();
            var result = new List<ElementId>();
            foreach (var source in elementsToCopy.Select(sourceDocument.GetElement).Where(e => e != null))
            {
                var copy = CopyInto(sourceDocument, source, destinationDocument, options, map);
                result.Add(copy.Id);
            }

            if (transform != null && !transform.IsIdentity)
                Apply(destinationDocument, result, transform);
            return result;
        }

        public static ICollection<ElementId> CopyElements(View sourceView, ICollection<ElementId> elementsToCopy, View destinationView, Transform additionalTransform, CopyPasteOptions options)
        {
            var ids = CopyElements(sourceView.Document, elementsToCopy, destinationView.Document, additionalTransform, options);
            foreach (var e in ids.Select(destinationView.Document.GetElement).Where(e => e.OwnerViewId != ElementId.InvalidElementId))
                e.OwnerViewId = destinationView.Id;
            return ids;
        }

        private static Element CopyInto(Document from, Element source, Document to, CopyPasteOptions options, Dictionary<long, ElementId> map)
        {
            if (map.TryGetValue(source.Id.Value, out var done))
                return to.GetElement(done);
            var typeId = source.GetTypeId();
            ElementId newTypeId = typeId;
            if (from != to && from.GetElement(typeId) is ElementType type)
            {
                var same = to.AllElements().OfType<ElementType>().FirstOrDefault(t => t.GetType() == type.GetType() && t.Name == type.Name);
                if (same != null && options?.Handler != null &&
                    options.Handler.OnDuplicateTypeNamesFound(new DuplicateTypeNamesHandlerArgs(new[] { same.Id })) == DuplicateTypeAction.Abort)
                    throw new Autodesk.Revit.Exceptions.OperationCanceledException("The copy was aborted on a type of the same name.");
                newTypeId = same?.Id ?? CopyInto(from, type, to, options, map).Id;
            }

            // A type copied itself meets a type of the same name as the types it uses do
            if (from != to && source is ElementType sourceType && options?.Handler != null &&
                to.AllElements().OfType<ElementType>().FirstOrDefault(t =>
                    t.GetType() == source.GetType() && t.Name == source.Name && t.FamilyName == sourceType.FamilyName) is { } sameType)
            {
                if (options.Handler.OnDuplicateTypeNamesFound(new DuplicateTypeNamesHandlerArgs(new[] { sameType.Id })) == DuplicateTypeAction.Abort)
                    throw new Autodesk.Revit.Exceptions.OperationCanceledException("The copy was aborted on a type of the same name.");
                map[source.Id.Value] = sameType.Id;
                return sameType;
            }

            var copy = to.CopyOf(source, to);
            map[source.Id.Value] = copy.Id;
            if (newTypeId != typeId)
                copy.ChangeTypeId(newTypeId);

            // A family type brings its family (or joins the family of the same name)
            if (from != to && copy is FamilySymbol symbol && from.GetElement(symbol.FamilyId) is Family family)
                symbol.FamilyId = (to.AllElements().OfType<Family>().FirstOrDefault(f => f.Name == family.Name) ?? CopyInto(from, family, to, options, map)).Id;
            return copy;
        }

        internal static void Apply(Document document, IEnumerable<ElementId> ids, Transform transform)
        {
            foreach (var e in ids.Select(document.GetElement).Where(e => e != null))
                Apply(e, transform);
        }

        internal static void Apply(Element e, Transform transform)
        {
            e.Location?.Apply(transform);
            for (var i = 0; i < e.GeometryObjects.Count; i++)
                e.GeometryObjects[i] = GeometryTransform.Of(e.GeometryObjects[i], transform);
            switch (e)
            {
                case TextElement t:
                    t.Coord = transform.OfPoint(t.Coord);
                    break;
                case DatumPlane d when d.Curve != null:
                    d.Curve = d.Curve.CreateTransformed(transform);
                    break;
                case ImportInstance ii:
                    ii.Transform = transform.Multiply(ii.Transform);
                    break;
                case RevitLinkInstance li:
                    li.Transform = transform.Multiply(li.Transform);
                    break;
                case Viewport vp:
                    vp.SetBoxCenter(transform.OfPoint(vp.GetBoxCenter()));
                    break;
                case IndependentTag tag:
                    tag.TagHeadPosition = transform.OfPoint(tag.TagHeadPosition);
                    break;
                case Dimension dim when dim.Curve != null:
                    dim.Curve = dim.Curve.CreateTransformed(transform);
                    break;
                case SpatialElement se:
                    se.Boundary = se.Boundary.Select(l => l.Select(s => new BoundarySegment(s.GetCurve().CreateTransformed(transform), s.ElementId)).ToList()).ToList();
                    break;
                case FilledRegion fr:
                    fr.Boundaries = fr.Boundaries.Select(l => CurveLoop.CreateViaTransform(l, transform)).ToList();
                    break;
            }

            if (e.ModelBoundingBox != null)
            {
                var box = BoundingBoxXYZ.Of(e.ModelBoundingBox.Corners().Select(transform.OfPoint));
                e.ModelBoundingBox = box;
            }
        }
    }

    public class CopyPasteOptions
    {
        internal IDuplicateTypeNamesHandler Handler { get; private set; }

        public void SetDuplicateTypeNamesHandler(IDuplicateTypeNamesHandler handler) => Handler = handler;
    }

    public interface IDuplicateTypeNamesHandler
    {
        DuplicateTypeAction OnDuplicateTypeNamesFound(DuplicateTypeNamesHandlerArgs args);
    }

    public class DuplicateTypeNamesHandlerArgs
    {
        private readonly List<ElementId> _ids;

        internal DuplicateTypeNamesHandlerArgs(IEnumerable<ElementId> ids) => _ids = ids.ToList();

        public ICollection<ElementId> GetTypeIds() => _ids.ToList();
    }

    /// <summary>Joins are kept by the document as pairs of element ids.</summary>
    public static class JoinGeometryUtils
    {
        /// <summary>
        /// Any two elements are accepted here, unlike Revit, which throws when the elements cannot
        /// be joined.
        /// </summary>
        public static void JoinGeometry(Document document, Element firstElement, Element secondElement)
        {
            if (AreElementsJoined(document, firstElement, secondElement))
                throw new Autodesk.Revit.Exceptions.ArgumentException("The elements are already joined.");
            document.Joins.Add((firstElement.Id.Value, secondElement.Id.Value));
        }

        public static bool AreElementsJoined(Document document, Element firstElement, Element secondElement) =>
            document.Joins.Contains((firstElement.Id.Value, secondElement.Id.Value)) ||
            document.Joins.Contains((secondElement.Id.Value, firstElement.Id.Value));

        public static ICollection<ElementId> GetJoinedElements(Document document, Element element) =>
            document.Joins.Where(j => j.Item1 == element.Id.Value || j.Item2 == element.Id.Value)
                .Select(j => new ElementId(j.Item1 == element.Id.Value ? j.Item2 : j.Item1))
                .Where(id => document.GetElement(id) != null).ToList();
    }

    public class Options
    {
        public bool ComputeReferences { get; set; }

        public bool IncludeNonVisibleObjects { get; set; }

        public ViewDetailLevel DetailLevel { get; set; } = ViewDetailLevel.Undefined;

        public View View { get; set; }
    }

    public static class NamingUtils
    {
        /// <summary>Compares names as the project browser sorts them: runs of digits by their numbers, the rest
        /// by text, ignoring case.</summary>
        public static int CompareNames(string nameA, string nameB)
        {
            var a = System.Text.RegularExpressions.Regex.Split(nameA ?? string.Empty, @"(\d+)");
            var b = System.Text.RegularExpressions.Regex.Split(nameB ?? string.Empty, @"(\d+)");
            for (var i = 0; i < Math.Min(a.Length, b.Length); i++)
            {
                var result = i % 2 == 1 && decimal.TryParse(a[i], out var x) && decimal.TryParse(b[i], out var y)
                    ? x.CompareTo(y)
                    : string.Compare(a[i], b[i], StringComparison.OrdinalIgnoreCase);
                if (result != 0)
                    return result;
            }

            return a.Length.CompareTo(b.Length);
        }
    }
}

// Stand-in of the Revit API for running the add-ins here: the selection of a document. Picks answer from a queue
// that the one that runs the add-ins (or a test) fills: a Reference or Element for PickObject, a list of them for
// PickObjects and PickElementsByRectangle, an XYZ for PickPoint, a PickedBox for PickBox; an empty queue cancels
// the pick as the Esc key does.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI.Selection
{
    public class Selection
    {
        private readonly UIDocument _uiDocument;

        internal Selection(UIDocument uiDocument) => _uiDocument = uiDocument;

        private Document Document => _uiDocument.Document;

        /// <summary>The answers to the next picks.</summary>
        public Queue<object> Picks => _uiDocument.State.Picks;

        public ICollection<ElementId> GetElementIds() =>
            _uiDocument.State.Selected.Where(id => Document.GetElement(id) != null).ToList();

        public void SetElementIds(ICollection<ElementId> elementIds)
        {
            _uiDocument.State.Selected = elementIds.ToList();
        }

        public IList<Reference> GetReferences() => GetElementIds().Select(id => new Reference(Document.GetElement(id))).ToList();

        public void SetReferences(IList<Reference> references) => SetElementIds(references.Select(r => r.ElementId).ToList());

        public Reference PickObject(ObjectType objectType) => PickObject(objectType, null, null);

        public Reference PickObject(ObjectType objectType, string statusPrompt) => PickObject(objectType, null, statusPrompt);

        public Reference PickObject(ObjectType objectType, ISelectionFilter selectionFilter) => PickObject(objectType, selectionFilter, null);

        /// <summary>
        /// objectType and statusPrompt are ignored here, unlike Revit, where objectType limits what
        /// can be picked; empty answers and answers that fail the filter are dropped, and the next
        /// queued answer is taken.
        /// </summary>
        public Reference PickObject(ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt)
        {
            while (true)
            {
                var reference = ToReferences(Next()).FirstOrDefault();
                if (reference != null && Allowed(reference, selectionFilter))
                    return reference;
            }
        }

        public IList<Reference> PickObjects(ObjectType objectType) => PickObjects(objectType, null, null, null);

        public IList<Reference> PickObjects(ObjectType objectType, string statusPrompt) => PickObjects(objectType, null, statusPrompt, null);

        public IList<Reference> PickObjects(ObjectType objectType, ISelectionFilter selectionFilter) => PickObjects(objectType, selectionFilter, null, null);

        public IList<Reference> PickObjects(ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt) =>
            PickObjects(objectType, selectionFilter, statusPrompt, null);

        /// <summary>
        /// pPreSelected is ignored here, unlike Revit, where those references start out selected;
        /// one queued answer gives the whole pick.
        /// </summary>
        public IList<Reference> PickObjects(ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt, IList<Reference> pPreSelected) =>
            ToReferences(Next()).Where(r => Allowed(r, selectionFilter)).ToList();

        public IList<Element> PickElementsByRectangle() => PickElementsByRectangle(null, null);

        public IList<Element> PickElementsByRectangle(string statusPrompt) => PickElementsByRectangle(null, statusPrompt);

        public IList<Element> PickElementsByRectangle(ISelectionFilter selectionFilter) => PickElementsByRectangle(selectionFilter, null);

        public IList<Element> PickElementsByRectangle(ISelectionFilter selectionFilter, string statusPrompt) =>
            ToReferences(Next()).Where(r => Allowed(r, selectionFilter)).Select(Document.GetElement).ToList();

        public XYZ PickPoint() => PickPoint(ObjectSnapTypes.None, null);

        public XYZ PickPoint(string statusPrompt) => PickPoint(ObjectSnapTypes.None, statusPrompt);

        public XYZ PickPoint(ObjectSnapTypes snapSettings) => PickPoint(snapSettings, null);

        /// <summary>
        /// snapSettings is ignored here, unlike Revit, where it sets which snaps the pick uses.
        /// </summary>
        public XYZ PickPoint(ObjectSnapTypes snapSettings, string statusPrompt) =>
            Next() as XYZ ?? throw new Autodesk.Revit.Exceptions.InvalidOperationException("The next pick is not a point.");

        private object Next()
        {
            if (Picks.Count == 0)
                throw new Autodesk.Revit.Exceptions.OperationCanceledException("The pick was cancelled.");
            var answer = Picks.Dequeue();
            if (answer is Exception e)
                throw e;
            return answer;
        }

        private IList<Reference> ToReferences(object answer)
        {
            switch (answer)
            {
                case Reference r:
                    return new List<Reference> { r };
                case Element e:
                    return new List<Reference> { new Reference(e) };
                case ElementId id when Document.GetElement(id) != null:
                    return new List<Reference> { new Reference(Document.GetElement(id)) };
                case System.Collections.IEnumerable items:
                    return items.Cast<object>().SelectMany(ToReferences).ToList();
                default:
                    throw new Autodesk.Revit.Exceptions.InvalidOperationException("The next pick is not an element.");
            }
        }

        private bool Allowed(Reference reference, ISelectionFilter filter)
        {
            if (filter == null)
                return true;
            var element = Document.GetElement(reference.ElementId);
            return element != null && filter.AllowElement(element) &&
                   (reference.ElementReferenceType == ElementReferenceType.REFERENCE_TYPE_NONE || filter.AllowReference(reference, reference.GlobalPoint));
        }
    }

    public interface ISelectionFilter
    {
        bool AllowElement(Element elem);

        bool AllowReference(Reference reference, XYZ position);
    }

    public class PickedBox
    {
        public PickedBox(XYZ min, XYZ max)
        {
            Min = min;
            Max = max;
        }

        public XYZ Min { get; }

        public XYZ Max { get; }
    }
}

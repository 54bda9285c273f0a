/*
 * Lets the user pick one element, either in the active document or inside a linked model, and
 * wraps it in a RevitElementWrapper. Both pick methods can restrict the pick to family instances
 * and return null when the user cancels. For linked picks, a nested filter applies the family
 * restriction by resolving the linked element behind each hovered reference.
 */
using mprCopyParameterValues.ViewModels;
namespace mprCopyParameterValues.Services;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;

public class RevitSelectionService
{
    private readonly UIApplication _uiApplication;

    public RevitSelectionService(UIApplication uiApplication)
    {
        _uiApplication = uiApplication;
    }

    public RevitElementWrapper? PickElement(bool onlyFamilies)
    {
        var uiDocument = _uiApplication.ActiveUIDocument;
        try
        {
            var reference = onlyFamilies
                ? uiDocument.Selection.PickObject(ObjectType.Element, new OnlyFamiliesSelectionFilter())
                : uiDocument.Selection.PickObject(ObjectType.Element);

            return new RevitElementWrapper(uiDocument.Document.GetElement(reference));
        }
        catch (Autodesk.Revit.Exceptions.OperationCanceledException)
        {
            return null;
        }
    }
    
    public RevitElementWrapper? PickLinkElement(bool onlyFamilies)
    {
        var uiDocument = _uiApplication.ActiveUIDocument;
        try
        {
            var reference = onlyFamilies
                ? uiDocument.Selection.PickObject(
                    ObjectType.LinkedElement,
                    new LinkedSelectionFilter(uiDocument.Document, new OnlyFamiliesSelectionFilter()))
                : uiDocument.Selection.PickObject(ObjectType.LinkedElement);

            // The reference's ElementId points at the link instance in the host document, and
            // LinkedElementId identifies the element inside the linked document, so the element is
            // looked up there.
            var linkedDoc = ((RevitLinkInstance)uiDocument.Document.GetElement(reference.ElementId))
                .GetLinkDocument();

            return new RevitElementWrapper(linkedDoc.GetElement(reference.LinkedElementId));
        }
        catch (Autodesk.Revit.Exceptions.OperationCanceledException)
        {
            return null;
        }
    }

    /// <summary>
    /// Passes link instances and applies the inner filter to the element inside the linked document.
    /// </summary>
    private class LinkedSelectionFilter : ISelectionFilter
    {
        private readonly Document _document;
        private readonly ISelectionFilter _inner;

        public LinkedSelectionFilter(Document document, ISelectionFilter inner)
        {
            _document = document;
            _inner = inner;
        }

        /// <summary>
        /// Element-level checks accept any link instance; the family check happens per reference in
        /// AllowReference.
        /// </summary>
        public bool AllowElement(Element elem) => elem is RevitLinkInstance;

        public bool AllowReference(Reference reference, XYZ position)
        {
            // A reference that is not on a link instance, or whose linked element cannot be found,
            // is rejected.
            var linkedDoc = (_document.GetElement(reference.ElementId) as RevitLinkInstance)?.GetLinkDocument();
            var linkedElement = linkedDoc?.GetElement(reference.LinkedElementId);
            return linkedElement != null && _inner.AllowElement(linkedElement);
        }
    }
}

using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;
using ModPlusAPI.Mvvm;
using mprViewIn3D.Filters;
using mprViewIn3D.Model;

namespace mprViewIn3D.Services
{
    /// <summary>
    /// Gets the elements the section box is built around, and the element that orients it: the model
    /// elements selected before the command, or elements picked in the model or in its links.
    /// </summary>
    public class ElementSelectionService : ObservableObject
    {
        private bool _isPicking;

        /// <summary>Выбранные элементы</summary>
        public List<SelectedElementWrapper> SelectedElements { get; private set; } = new List<SelectedElementWrapper>();

        /// <summary>Элемент, задающий ориентацию секущего бокса</summary>
        public SelectedElementWrapper OrientElement { get; private set; }

        /// <summary>
        /// The user is picking in the model (the window hides meanwhile); the view model clears it after
        /// the pick.
        /// </summary>
        public bool IsPicking
        {
            get => _isPicking;
            set
            {
                if (_isPicking == value)
                    return;
                _isPicking = value;
                OnPropertyChanged();
            }
        }

        /// <summary>Nothing is selected in the active document</summary>
        public static bool IsUiSelectionEmpty()
        {
            var uiDoc = RenbeRia.ModPlus.UiApplication.ActiveUIDocument;
            return uiDoc == null || !uiDoc.Selection.GetElementIds().Any();
        }

        /// <summary>No element to build the box around</summary>
        public bool IsSelectionEmpty() => SelectedElements.Count == 0 || OrientElement == null;

        /// <summary>
        /// Takes the model elements selected in the document; with none of them (or for elements of links)
        /// asks the user to pick. In manual mode the user then picks the element that orients the box,
        /// otherwise the first element does. A cancelled pick leaves the selection empty.
        /// </summary>
        /// <param name="isModelElement">Elements of the model (false - of its links)</param>
        /// <param name="isManualMode">The orienting element is picked by the user</param>
        public void GetElements(bool isModelElement, bool isManualMode)
        {
            SelectedElements = new List<SelectedElementWrapper>();
            OrientElement = null;
            var uiDoc = RenbeRia.ModPlus.UiApplication.ActiveUIDocument;
            var doc = uiDoc.Document;
            var objectType = isModelElement ? ObjectType.Element : ObjectType.LinkedElement;

            try
            {
                if (isModelElement)
                {
                    var filter = new ModelElementSelectionFilter();
                    SelectedElements = uiDoc.Selection.GetElementIds()
                        .Select(doc.GetElement)
                        .Where(filter.AllowElement)
                        .Select(e => new SelectedElementWrapper { Element = e, ElementDocument = doc })
                        .ToList();
                }

                if (SelectedElements.Count == 0)
                {
                    IsPicking = true;
                    var references = isModelElement
                        ? uiDoc.Selection.PickObjects(objectType, new ModelElementSelectionFilter())
                        : uiDoc.Selection.PickObjects(objectType);
                    SelectedElements = references.Select(r => Wrap(doc, r)).Where(w => w != null).ToList();
                }

                if (SelectedElements.Count == 0)
                    return;

                if (isManualMode)
                {
                    IsPicking = true;
                    OrientElement = Wrap(doc, uiDoc.Selection.PickObject(objectType, new NoLevelsSelectionFilter(doc)));
                }
                else
                {
                    OrientElement = SelectedElements.First();
                }
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                SelectedElements = new List<SelectedElementWrapper>();
                OrientElement = null;
            }
        }

        /// <summary>
        /// The picked element with its document; for an element of a link, the link instance and the
        /// link's document.
        /// </summary>
        private static SelectedElementWrapper Wrap(Document doc, Reference reference)
        {
            if (reference.LinkedElementId != ElementId.InvalidElementId &&
                doc.GetElement(reference.ElementId) is RevitLinkInstance linkInstance &&
                linkInstance.GetLinkDocument() is { } linkDocument)
            {
                var linkedElement = linkDocument.GetElement(reference.LinkedElementId);
                return linkedElement == null
                    ? null
                    : new SelectedElementWrapper
                    {
                        Element = linkedElement,
                        ElementDocument = linkDocument,
                        ElementLinkInstance = linkInstance
                    };
            }

            var element = doc.GetElement(reference.ElementId);
            return element == null ? null : new SelectedElementWrapper { Element = element, ElementDocument = doc };
        }
    }
}

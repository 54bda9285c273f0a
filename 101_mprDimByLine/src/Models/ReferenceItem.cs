using Autodesk.Revit.DB;
using mprDimByLine.Services;

namespace mprDimByLine.Models
{
    /// <summary>
    /// Ссылка на базовый элемент (ось, уровень, опорную плоскость), который образмеривается целиком, а не по
    /// геометрии
    /// </summary>
    public class ReferenceItem
    {
        private readonly Reference _reference;
        private readonly Element _element;
        private readonly RevitLinkInstance _linkInstance;

        public ReferenceItem(Reference reference, Element element, RevitLinkInstance revitLinkInstance)
        {
            _reference = reference;
            _element = element;
            _linkInstance = revitLinkInstance;
        }

        /// <summary>
        /// Ссылка для размера в текущем документе
        /// </summary>
        public Reference FixReference(Document doc) => _reference.FixReference(doc, _element, _linkInstance);
    }
}

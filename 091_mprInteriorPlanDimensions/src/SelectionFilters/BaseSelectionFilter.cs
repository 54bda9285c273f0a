namespace mprInteriorPlanDimensions.SelectionFilters
{
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI.Selection;

    /// <summary>
    /// Базовый фильтр выбора элементов: в текущем документе или в связанных файлах
    /// </summary>
    public abstract class BaseSelectionFilter : ISelectionFilter
    {
        private bool _allowLinkedElements;

        /// <summary>
        /// Выбирать элементы связанных файлов (иначе - текущего документа)
        /// </summary>
        /// <param name="allowLinkedElements">Элементы связанных файлов</param>
        public void SetAllowLinkedElements(bool allowLinkedElements) => _allowLinkedElements = allowLinkedElements;

        /// <inheritdoc />
        public bool AllowElement(Element elem) =>
            _allowLinkedElements ? elem is RevitLinkInstance : IsAllowed(elem);

        /// <inheritdoc />
        public bool AllowReference(Reference reference, XYZ position)
        {
            if (!_allowLinkedElements)
                return true;
            var linkInstance = reference?.ElementId == null ? null : GetLinkInstance(reference);
            var linkedElement = linkInstance?.GetLinkDocument()?.GetElement(reference.LinkedElementId);
            return linkedElement != null && IsAllowed(linkedElement);
        }

        /// <summary>
        /// Элемент подходит фильтру
        /// </summary>
        /// <param name="element">Элемент</param>
        protected abstract bool IsAllowed(Element element);

        private static RevitLinkInstance GetLinkInstance(Reference reference) =>
            RenbeRia.ModPlus.GetCurrentDocument()?.GetElement(reference.ElementId) as RevitLinkInstance;
    }
}

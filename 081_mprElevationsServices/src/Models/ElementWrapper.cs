namespace mprElevations.Models
{
    using Autodesk.Revit.DB;

    /// <summary>
    /// Выбранный элемент и экземпляр связи, через который он выбран (null - элемент основной модели)
    /// </summary>
    public class ElementWrapper
    {
        public ElementWrapper(Element element, RevitLinkInstance linkInstance)
        {
            Element = element;
            LinkInstance = linkInstance;
        }

        /// <summary>
        /// Элемент
        /// </summary>
        public Element Element { get; }

        /// <summary>
        /// Экземпляр связи
        /// </summary>
        public RevitLinkInstance LinkInstance { get; }
    }
}

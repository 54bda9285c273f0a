namespace mprWarningViewer.Services
{
    using Autodesk.Revit.DB;

    /// <summary>
    /// Графика элемента на виде до раскраски: чтобы вернуть ее
    /// </summary>
    public class OverriddenElementData
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OverriddenElementData"/> class.
        /// </summary>
        /// <param name="document">Документ</param>
        /// <param name="viewId">Вид</param>
        /// <param name="elementId">Элемент</param>
        /// <param name="originOgs">Графика элемента на виде до раскраски</param>
        public OverriddenElementData(Document document, ElementId viewId, ElementId elementId, OverrideGraphicSettings originOgs)
        {
            Document = document;
            ViewId = viewId;
            ElementId = elementId;
            OriginOgs = originOgs;
        }

        /// <summary>Документ</summary>
        public Document Document { get; }

        /// <summary>Вид</summary>
        public ElementId ViewId { get; }

        /// <summary>Элемент</summary>
        public ElementId ElementId { get; }

        /// <summary>Графика элемента на виде до раскраски</summary>
        public OverrideGraphicSettings OriginOgs { get; }
    }
}

using Autodesk.Revit.DB;

namespace mprInteriorPlanDimensions.Models.Wrappers
{
    /// <summary>
    /// Base element
    /// </summary>
    public abstract class BaseElementWrapper
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BaseElementWrapper"/> class.
        /// </summary>
        /// <param name="element">The element.</param>
        protected BaseElementWrapper(SelectedElementWrapper element)
        {
            Element = element.Element;
            Id = element.Id;
            SelectedElement = element;
        }

        /// <summary>
        /// Element Id
        /// </summary>
        public ElementId Id { get; }

        /// <summary>
        /// Element
        /// </summary>
        public Element Element { get; }

        /// <summary>
        /// Selected Element
        /// </summary>
        public SelectedElementWrapper SelectedElement { get; }

        /// <summary>
        /// If true - wrapper created right
        /// </summary>
        public bool IsDefined { get; protected set; } = true;
    }
}

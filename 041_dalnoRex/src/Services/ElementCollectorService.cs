namespace dalnoRex.Services
{
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using Autodesk.Revit.DB;

    /// <summary>
    /// Collect selection/elements
    /// </summary>
    public class ElementCollectorService
    {
        /// <summary>
        /// The document is hidden from the debugger view because expanding it in the inspector
        /// would enumerate the whole Revit model.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Document _document;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="ElementCollectorService"/> class.
        /// </summary>
        /// <param name="doc">Revit document</param>
        public ElementCollectorService(Document doc) => _document = doc;

        /// <summary>
        /// Provide element of type Dimension in active document
        /// </summary>
        /// <returns>IEnumerable Dimension</returns>
        public IEnumerable<Dimension> GetDimensions()
        {
            // OfClass filters on the Revit side; OfType then only casts the already matching
            // elements to Dimension for the caller.
            return new FilteredElementCollector(_document).OfClass(typeof(Dimension)).OfType<Dimension>();
        }

        /// <summary>
        /// Provide element of type Array in active document
        /// </summary>
        /// <returns>IEnumerable BaseArray</returns>
        public IEnumerable<BaseArray> GetArrays()
        {
            // BaseArray covers both linear and radial arrays, so one class filter returns every
            // array group in the document.
            return new FilteredElementCollector(_document).OfClass(typeof(BaseArray)).OfType<BaseArray>();
        }

        /// <summary>
        /// Provide all element in active document
        /// </summary>
        /// <returns>IEnumerable Element</returns>
        public IEnumerable<Element> GetAllElements()
        {
            var fec1 = new FilteredElementCollector(_document).WhereElementIsElementType();
            var fec2 = new FilteredElementCollector(_document).WhereElementIsNotElementType();
            // Element types and instance elements are collected separately and merged, so the
            // result covers every element in the document whether or not it is a type.
            return fec1.UnionWith(fec2);
        }
    }
}

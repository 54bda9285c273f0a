/*
 * Lists the element types that connect operations can choose from: duct types, flex duct types,
 * and pipe-fitting family symbols. Each one is wrapped in a model type.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using static RenbeRia.ModPlus;
using syriRix.Models.Types;

namespace syriRix.Services
{
    internal class CollectorService
    {
        private readonly Document _doc;

        public CollectorService()
        {
            // The document is taken once, when the service is constructed.
            _doc = UiApplication.ActiveUIDocument.Document;
        }

        /// <summary>
        /// The query is lazy. Each enumeration runs the collector again and creates new wrapper
        /// objects, so materialise the result if you need stable references.
        /// </summary>
        public IEnumerable<DuctTypeWrapper> GetDuctTypes() =>
            new FilteredElementCollector(_doc).WhereElementIsElementType().OfClass(typeof(DuctType)).OfType<DuctType>()
                .Select(t => new DuctTypeWrapper(t));

        public IEnumerable<FlexDuctTypeWrapper> GetFlexDuctTypes() =>
            new FilteredElementCollector(_doc).WhereElementIsElementType().OfClass(typeof(FlexDuctType))
                .OfType<FlexDuctType>()
                .Select(t => new FlexDuctTypeWrapper(t));

        /// <summary>
        /// This keeps element types in the pipe-fitting category and drops any that are not
        /// `FamilySymbol`.
        /// </summary>
        public IEnumerable<PipeFittingTypeWrapper> GetPipeFittingSymbols() =>
            new FilteredElementCollector(_doc).WhereElementIsElementType()
                .OfCategory(BuiltInCategory.OST_PipeFitting).OfType<FamilySymbol>()
                .Select(s => new PipeFittingTypeWrapper(s));
    }
}

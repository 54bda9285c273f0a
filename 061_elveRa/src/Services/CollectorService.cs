/*
 * Runs filtered element collectors over one Revit document to list element types. These are types
 * of a given class, family symbols of a category, multi-reference annotation types, and dimension
 * types narrowed by a parameter test.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using elveRa.Enums;
#nullable disable

namespace elveRa.Services
{
    /// <summary>
    /// Элементы в документе
    /// </summary>
    public class CollectorService
    {
        private readonly Document _doc;

        public CollectorService(Document doc)
        {
            _doc = doc;
        }

        public IEnumerable<ElementType> GetTypes(System.Type type)
        {
            // The argument should be an ElementType subclass. The cast is lazy, so a mismatch
            // throws only when the result is enumerated.
            return new FilteredElementCollector(_doc)
                .WhereElementIsElementType().OfClass(type).Cast<ElementType>();
        }

        public IEnumerable<FamilySymbol> GetTagTypes(BuiltInCategory builtInCategory)
        {
            // Every type in the category is cast to FamilySymbol, so a category that holds other
            // type classes throws during enumeration.
            return new FilteredElementCollector(_doc)
                .WhereElementIsElementType().OfCategory(builtInCategory).Cast<FamilySymbol>();
        }

        public IEnumerable<DimensionType> GetLinerDimensionTypes()
        {
            // A dimension type is kept only when GetSimilarTypes returns a non-empty set and
            // HasLinerIdentityParameter finds the parameter.
            return new FilteredElementCollector(_doc)
                .WhereElementIsElementType().OfClass(typeof(DimensionType))
                .Cast<DimensionType>()
                .Where(t => t.GetSimilarTypes() != null && t.GetSimilarTypes().Any() &&
                            HasLinerIdentityParameter(t));
        }

        private bool HasLinerIdentityParameter(DimensionType type)
        {
            foreach (Parameter parameter in type.Parameters)
            {
                // A parameter whose definition is not an InternalDefinition is skipped, and the
                // first parameter whose built-in id equals this fixed value ends the scan with
                // true.
                if (parameter.Definition is InternalDefinition definition &&
                    (long)definition.BuiltInParameter == -1006467L) return true;
            }

            return false;
        }

        public IEnumerable<MultiReferenceAnnotationType> GetMultiAnnotationTypes()
        {
            return new FilteredElementCollector(_doc)
                .WhereElementIsElementType()
                .OfClass(typeof(MultiReferenceAnnotationType))
                .Cast<MultiReferenceAnnotationType>();
        }
    }
}

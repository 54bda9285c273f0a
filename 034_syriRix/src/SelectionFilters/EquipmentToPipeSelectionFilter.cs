/*
 * Picking filter for linking equipment to pipes. It accepts plumbing fixtures or mechanical
 * equipment that have an MEP model, or pipes in a piping system, and it refuses references.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI.Selection;
using RenbeRia.Utils;

namespace syriRix.SelectionFilters
{
    internal class EquipmentToPipeSelectionFilter : ISelectionFilter
    {
        /// <inheritdoc />
        public bool AllowElement(Element elem) => Match(elem);

        /// <inheritdoc />
        public bool AllowReference(Reference reference, XYZ position) => false;

        public static bool Match(Element element)
        {
            return element.Category != null && (AllowedFamily(element) || AllowedPipe(element));
        }

        private static bool AllowedFamily(Element element)
        {
            // Unlike the diffuser filter, connector count, shape and direction are not checked
            // here.
            return element is FamilyInstance fi &&
                   (
                       fi.Is(BuiltInCategory.OST_PlumbingFixtures) ||
                       fi.Is(BuiltInCategory.OST_MechanicalEquipment))
                   && fi.MEPModel != null;
        }

        private static bool AllowedPipe(Element element)
        {
            // A pipe with no system fails the type pattern.
            return element is Pipe pipe
                   && pipe.MEPSystem is PipingSystem;
        }
    }
}

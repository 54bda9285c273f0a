/*
 * Restricts interactive picking in Revit to straight, concrete or precast concrete structural
 * framing beams that have a swept profile. AllowElement delegates to the static
 * IsAllowableElement, which can be called elsewhere to check elements directly.
 */
using RenbeRia.Utils;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI.Selection;

namespace elraBex.Revit
{
    /// <summary>
    /// Beams selection filter
    /// </summary>
    public class BeamsSelectionFilter : ISelectionFilter
    {
        /// <inheritdoc />
        public bool AllowElement(Element elem)
        {
            return IsAllowableElement(elem);
        }

        /// <inheritdoc />
        public bool AllowReference(Reference reference, XYZ position)
        {
            // References are always rejected, so only whole elements can be picked.
            return false;
        }

        /// <summary>
        /// Элемент доступен для обработки
        /// </summary>
        /// <param name="elem">The element.</param>
        public static bool IsAllowableElement(Element elem)
        {
            // The checks short-circuit in order, so Category is tested for null before Category.Is
            // is called. A beam whose location is a curve other than a Line is rejected, as is any
            // non-concrete material.
            return elem is FamilyInstance familyInstance &&
                   familyInstance.Category != null &&
                   familyInstance.IsValidObject &&
                   familyInstance.StructuralType == StructuralType.Beam &&
                   familyInstance.Category.Is(BuiltInCategory.OST_StructuralFraming) &&
                   familyInstance.HasSweptProfile() &&
                   familyInstance.Location is LocationCurve { Curve: Line } &&
                   (familyInstance.Symbol.Family.StructuralMaterialType == StructuralMaterialType.Concrete ||
                    familyInstance.Symbol.Family.StructuralMaterialType == StructuralMaterialType.PrecastConcrete);
        }
    }
}

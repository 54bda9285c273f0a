/*
 * Treats a beam family instance as a relative element: the base constructor computes its
 * transformed solid, and the same instance is also kept typed as FamilyInstance.
 */
using Autodesk.Revit.DB;

namespace elmeVio.Models.RelativeElements
{
    /// <inheritdoc />
    public class RelativeBeam : BaseRelativeElement
    {
        /// <inheritdoc />
        public RelativeBeam(FamilyInstance familyInstance, RevitLinkInstance revitLinkInstance = null) : base(familyInstance,
            revitLinkInstance)
        {
            FamilyInstance = familyInstance;
        }

        /// <summary>
        /// Несущий элемент
        /// </summary>
        public FamilyInstance FamilyInstance { get; }
    }
}

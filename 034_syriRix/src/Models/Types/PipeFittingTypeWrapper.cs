/*
 * Wraps a pipe fitting family type using only the base name fields.
 */
using Autodesk.Revit.DB;

namespace syriRix.Models.Types
{
    internal class PipeFittingTypeWrapper : BaseElementTypeWrapper
    {
        public PipeFittingTypeWrapper(FamilySymbol familyType)
            : base(familyType)
        {
        }
    }
}

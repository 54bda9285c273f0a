/*
 * Pairs a Revit reference with a flag telling callers whether it may be used; both are fixed at
 * construction.
 */
using Autodesk.Revit.DB;

namespace mprInteriorPlanDimensions.Models.Wrappers
{
    public class ReferenceWrapper
    {
        public ReferenceWrapper(Reference reference, bool isValid)
        {
            Reference = reference;
            IsValid = isValid;
        }

        public Reference Reference { get; }

        public bool IsValid { get; }
    }
}

/*
 * Wraps a pipe fitting instance; all of its behaviour comes from MepFamilyWrapper.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;

namespace syriRix.Models.Fittings
{
    internal class PipeFittingWrapper : MepFamilyWrapper
    {
        public PipeFittingWrapper(FamilyInstance familyInstance) 
            : base(familyInstance)
        {
        }
    }
}

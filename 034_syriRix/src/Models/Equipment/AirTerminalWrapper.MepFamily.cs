/*
 * Wraps an air terminal instance; connector gathering comes entirely from MepFamilyWrapper.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;

namespace syriRix.Models.Equipment
{
    internal class AirTerminalWrapper : MepFamilyWrapper
    {
        public AirTerminalWrapper(FamilyInstance familyInstance)
            :base(familyInstance)
        {
        }
    }
}

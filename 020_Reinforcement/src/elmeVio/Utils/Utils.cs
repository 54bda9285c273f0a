/*
 * Gap of a coupler type in internal units: coupler length minus main and coupled engagements, for
 * example 100 − 40 − 40 = 20.
 */
using Autodesk.Revit.DB;

namespace elmeVio.Utils
{
    public static class Utils
    {
        public static double GetCouplerGapLength(FamilySymbol familySymbol)
        {
            return familySymbol.get_Parameter(BuiltInParameter.COUPLER_LENGTH).AsDouble()
                   - familySymbol.get_Parameter(BuiltInParameter.COUPLER_MAIN_ENGAGEMENT).AsDouble()
                   - familySymbol.get_Parameter(BuiltInParameter.COUPLER_COUPLED_ENGAGEMENT).AsDouble();
        }
    }
}

/*
 * Decides button availability by passing four fixed flags to RenbeRia's DefaultButtonAvailability,
 * whose meanings are defined there; selected categories are ignored.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;

namespace jalviTec.Application
{
    public class CommandAvailability : IExternalCommandAvailability
    {
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            return RenbeRia.App.DefaultButtonAvailability.IsCommandAvailable(
                applicationData, 
                true, 
                false, 
                true,
                true);
        }
    }
}

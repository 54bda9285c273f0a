/*
 * Decides whether the command button is enabled by passing four fixed flags to a shared
 * availability check.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RenbeRia;

namespace mprTagless
{
    public class CommandAvailability : IExternalCommandAvailability
    {
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            return RenbeRia.App.DefaultButtonAvailability.IsCommandAvailable(applicationData, true, false, true, true);
        }
    }
}

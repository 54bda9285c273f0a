/*
 * Decides whether the command button is enabled by passing the application and four fixed flags to
 * DefaultButtonAvailability and returning its answer unchanged.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RenbeRia.App;

namespace mprExportToExcel
{
    public class CommandAvailability : IExternalCommandAvailability
    {
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            return DefaultButtonAvailability.IsCommandAvailable(applicationData, true, false, false, false);
        }
    }
}

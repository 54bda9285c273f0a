/*
 * Tells Revit whether the command's button is enabled by delegating to DefaultButtonAvailability
 * with all four flags false; the selected categories are not used.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RenbeRia.App;

namespace mprCommands
{
    public class CommandAvailability : IExternalCommandAvailability
    {
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            return DefaultButtonAvailability.IsCommandAvailable(applicationData, false, false, false, false);
        }
    }
}

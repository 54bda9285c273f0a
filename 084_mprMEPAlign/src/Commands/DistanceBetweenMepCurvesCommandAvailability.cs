using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RenbeRia.App;

namespace mprMEPAlign.Commands
{
    public class DistanceBetweenMepCurvesCommandAvailability : IExternalCommandAvailability
    {
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            // Elements are picked in the active view of a project
            return DefaultButtonAvailability.IsCommandAvailable(applicationData, true, false, true, true);
        }
    }
}

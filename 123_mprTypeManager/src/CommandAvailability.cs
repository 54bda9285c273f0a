/*
 * Enables the ribbon button by deferring entirely to the shared default availability check for the
 * current Revit application.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RenbeRia.App;

// ReSharper disable CheckNamespace
namespace mprTypeManager
// ReSharper restore CheckNamespace
{
    public class CommandAvailability : IExternalCommandAvailability
    {
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            return DefaultButtonAvailability.IsCommandAvailable(applicationData);
        }
    }
}

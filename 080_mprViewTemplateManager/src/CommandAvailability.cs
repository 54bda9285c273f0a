/*
 * Tells Revit whether the command button is enabled by passing the application to
 * DefaultButtonAvailability with a true flag.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RenbeRia.App;

namespace mprViewTemplateManager
{
    // ReSharper disable once UnusedMember.Global
    public class CommandAvailability : IExternalCommandAvailability
    {
        /// <inheritdoc />
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            return DefaultButtonAvailability.IsCommandAvailable(applicationData, true);
        }
    }
}

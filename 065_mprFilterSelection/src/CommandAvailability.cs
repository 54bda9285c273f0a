/*
 * Enables the command button by delegating to the shared default availability check, passing false
 * for all four of its flags.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RenbeRia.App;

namespace mprFilterSelection
{
    /// <inheritdoc />
    public class CommandAvailability : IExternalCommandAvailability
    {
        /// <inheritdoc />
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            return DefaultButtonAvailability.IsCommandAvailable(applicationData, false, false, false, false);
        }
    }
}

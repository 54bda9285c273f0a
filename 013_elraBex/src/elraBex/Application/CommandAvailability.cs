/*
 * Tells Revit whether the command button is enabled by passing the application and four fixed
 * flags to RenbeRia.App.DefaultButtonAvailability. The selected categories are ignored.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace elraBex.Application
{
    /// <inheritdoc />
    public class CommandAvailability : IExternalCommandAvailability
    {
        /// <inheritdoc />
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

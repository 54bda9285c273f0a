/*
 * Decides whether the panel command is enabled by deferring entirely to DefaultButtonAvailability
 * with only the current application.
 */
namespace mprVisibility
{
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using RenbeRia.App;

    /// <inheritdoc />
    public class CommandAvailability : IExternalCommandAvailability
    {
        /// <inheritdoc />
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            return DefaultButtonAvailability.IsCommandAvailable(applicationData);
        }
    }
}

/*
 * Decides whether the command's button is enabled by passing the application and a fixed set of
 * flags to DefaultButtonAvailability; the selected categories are not used.
 */
namespace selraLia
{
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using RenbeRia.App;

    /// <summary>
    /// Availability of the command
    /// Доступность команды
    /// </summary>
    public class CommandAvailability : IExternalCommandAvailability
    {
        /// <inheritdoc />
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            return DefaultButtonAvailability.IsCommandAvailable(applicationData, true, false, true, true);
        }
    }
}

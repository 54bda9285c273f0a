/*
 * Decides whether the plugin's commands are enabled by delegating to the shared default
 * availability rule, with the first flag set to true and the other three set to false.
 */
namespace dorsaNix
{
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;

    /// <summary>
    /// Доступность команды
    /// </summary>
    public class CommandAvailability : IExternalCommandAvailability
    {
        /// <inheritdoc />
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            return RenbeRia.App.DefaultButtonAvailability.IsCommandAvailable(
                applicationData,
                true,
                false,
                false,
                false);
        }
    }
}

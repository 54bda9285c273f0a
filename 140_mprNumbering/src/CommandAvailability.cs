/*
 * Decides whether the numbering button is enabled by passing the application to a shared
 * availability check, with the first three flags off and the last one on.
 */
namespace mprNumbering
{
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using RenbeRia;

    /// <inheritdoc />
    public class CommandAvailability : IExternalCommandAvailability
    {
        /// <inheritdoc />
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            return RenbeRia.App.DefaultButtonAvailability.IsCommandAvailable(applicationData, false, false, false, true);
        }
    }
}

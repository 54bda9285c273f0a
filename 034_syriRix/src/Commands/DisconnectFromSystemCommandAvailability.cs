/*
 * Decides whether the disconnect-from-system command is enabled by delegating entirely to a shared
 * availability check, with fixed flags.
 */
namespace syriRix.Commands
{
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Mechanical;
    using Autodesk.Revit.DB.Plumbing;
    using Autodesk.Revit.UI;

    /// <summary>
    /// Определение доступности команды 
    /// <see cref="DisconnectFromSystemCommand"/>
    /// </summary>
    public class DisconnectFromSystemCommandAvailability : IExternalCommandAvailability
    {
        /// <inheritdoc/>
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            return RenbeRia.App.DefaultButtonAvailability.IsCommandAvailable(applicationData, true, false, true, true);
        }
    }
}

/*
 * Enables the fitting-connect command button through the shared default availability check, using
 * the same flag values as the disconnect command.
 */
namespace syriRix.Commands
{
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;

    /// <summary>
    /// Определение доступности команды <see cref="FittingConnectCommand"/>
    /// </summary>
    public class FittingConnectCommandAvailability : IExternalCommandAvailability
    {
        /// <inheritdoc/>
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            return RenbeRia.App.DefaultButtonAvailability.IsCommandAvailable(applicationData, true, false, true, true);
        }
    }
}

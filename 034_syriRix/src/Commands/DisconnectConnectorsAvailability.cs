/*
 * Decides whether the disconnect-connectors command button is enabled by handing the whole
 * decision to the shared default availability check with a fixed set of flags.
 */
namespace syriRix.Commands
{
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;

    /// <summary>
    /// Определение доступности команды <see cref="DisconnectConnectorsCommand"/>
    /// </summary>
    public class DisconnectConnectorsAvailability : IExternalCommandAvailability
    {
        /// <inheritdoc/>
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            // The four flags match the ones the fitting-connect availability class passes, so both
            // commands are enabled under the same conditions.
            return RenbeRia.App.DefaultButtonAvailability.IsCommandAvailable(applicationData, true, false, true, true);
        }
    }
}

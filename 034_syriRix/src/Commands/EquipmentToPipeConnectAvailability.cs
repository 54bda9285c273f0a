/*
 * Decides whether the equipment-to-pipe command is enabled by delegating to the same shared
 * availability check.
 */
namespace syriRix.Commands
{
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;

    /// <summary>
    /// Определение доступности команды <see cref="EquipmentToPipeConnectCommand"/>
    /// </summary>
    internal class EquipmentToPipeConnectAvailability : IExternalCommandAvailability
    {
        /// <inheritdoc/>
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            return RenbeRia.App.DefaultButtonAvailability.IsCommandAvailable(applicationData, true, false, true, true);
        }
    }
}

/*
 * Enables the command only when the default availability check passes and the active graphical
 * view's type name ends with "Plan".
 */
namespace lanvaZo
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
            // Because of &&, the view is read only after the default check passes. FloorPlan
            // passes the suffix test; ThreeD fails it.
            return DefaultButtonAvailability.IsCommandAvailable(applicationData, true, false, true, true) &&
                   applicationData.ActiveUIDocument.ActiveGraphicalView.ViewType.ToString().EndsWith("Plan");
        }
    }
}

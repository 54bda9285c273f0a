/*
 * Enables the command only in a project document with an active view whose active graphical view
 * is a plan view (ViewPlan).
 */
namespace mprInteriorPlanDimensions
{
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using RenbeRia.App;

    /// <summary>
    /// Доступность кнопки команды: на плане проекта
    /// </summary>
    public class CommandAvailability : IExternalCommandAvailability
    {
        /// <inheritdoc />
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            // The && short-circuits, so the ViewPlan test runs only when the default check has
            // passed.
            return DefaultButtonAvailability.IsCommandAvailable(applicationData, projectDocumentIsRequired: true, activeViewIsRequired: true) &&
                   applicationData.ActiveUIDocument.ActiveGraphicalView is ViewPlan;
        }
    }
}

/*
 * Gates WindowModeCommand by delegating to DefaultButtonAvailability with four fixed flag
 * arguments, whose meaning is set by that helper.
 */
namespace mprContextFilter
{
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using RenbeRia.App;
    using ModPlusAPI.Enums;

    /// <inheritdoc />
    public class WindowModeCommandAvailability : IExternalCommandAvailability
    {
        /// <inheritdoc />
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            return DefaultButtonAvailability
                .IsCommandAvailable(applicationData, false, false, true, true);
        }
    }
}

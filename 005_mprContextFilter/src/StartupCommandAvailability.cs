/*
 * Keeps StartupCommand enabled at all times, regardless of document or selected categories.
 */
namespace mprContextFilter
{
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;

    /// <inheritdoc />
    public class StartupCommandAvailability : IExternalCommandAvailability
    {
        /// <inheritdoc />
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            return true;
        } 
    }
}

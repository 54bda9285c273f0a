using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace elmeVio.Application
{
    /// <inheritdoc />
    public class CommandAvailability : IExternalCommandAvailability
    {
        /// <inheritdoc />
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            // Columns are reinforced in a project document from a graphical view.
            return RenbeRia.App.DefaultButtonAvailability.IsCommandAvailable(
                applicationData,
                true,
                false,
                true,
                true);
        }
    }
}

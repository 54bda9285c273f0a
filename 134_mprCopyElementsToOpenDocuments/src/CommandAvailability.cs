/*
 * Makes the copy command's button available by the RenbeRia default availability rule, with the
 * first flag set and the other three cleared.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace mprCopyElementsToOpenDocuments
{
    /// <inheritdoc />
    public class CommandAvailability : IExternalCommandAvailability
    {
        /// <inheritdoc />
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            return RenbeRia.App.DefaultButtonAvailability.IsCommandAvailable(applicationData, true, false, false, false);
        }
    }
}

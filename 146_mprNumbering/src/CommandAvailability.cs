/*
 * Decides whether the numbering command is enabled by delegating to the shared default
 * availability check, asking it not to prepare the active view, not to require a plan view and to
 * skip the document permission check.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RenbeRia;

namespace mprNumbering
{
    /// <summary>
    /// Command availability
    /// </summary>
    public class CommandAvailability : IExternalCommandAvailability
    {
        /// <inheritdoc />
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            return App.DefaultButtonAvailability.IsCommandAvailable(
                applicationData,
                activeViewPreparation: false,
                ignoreActiveDocumentCheck: false, 
                onlyWithActivePlanView: false,
                ignorePermissionForDocumentCheck: true);
        }
    }
}

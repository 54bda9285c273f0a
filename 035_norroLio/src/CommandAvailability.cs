/*
 * Tells Revit whether the command button is enabled by delegating to DefaultButtonAvailability,
 * which is asked to require an open project document but not a family document.
 */
namespace norroLio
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
            return DefaultButtonAvailability.IsCommandAvailable(
                applicationData,
                documentIsRequired: true,
                familyDocumentIsRequired: false,
                projectDocumentIsRequired: true);
        }
    }
}

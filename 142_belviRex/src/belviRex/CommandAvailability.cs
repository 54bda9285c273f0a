/*
 * Enables the ribbon button only when a document is open and it is a project document, delegating
 * the check to the shared availability helper.
 */
namespace belviRex
{
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;

    /// <summary>
    /// Доступность кнопки запуска на ленте
    /// </summary>
    public class CommandAvailability : IExternalCommandAvailability
    {
        /// <inheritdoc />
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            return RenbeRia.App.DefaultButtonAvailability.IsCommandAvailable(
                applicationData, 
                documentIsRequired: true, 
                projectDocumentIsRequired: true);
        }
    }
}

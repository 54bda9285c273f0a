/*
 * Enables the command button through the shared availability check, asking that the active
 * document be a project document.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RenbeRia.App;

namespace miveNix
{
    /// <summary>
    /// Доступность кнопки команды: открыт документ проекта
    /// </summary>
    public class CommandAvailability : IExternalCommandAvailability
    {
        /// <inheritdoc />
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            return DefaultButtonAvailability.IsCommandAvailable(applicationData, projectDocumentIsRequired: true);
        }
    }
}

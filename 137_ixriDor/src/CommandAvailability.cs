/*
 * Enables the command only when the shared default availability check passes with a project
 * document required.
 */
namespace ixriDor;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RenbeRia.App;

/// <summary>
/// Доступность кнопки команды: открытый проект
/// </summary>
public class CommandAvailability : IExternalCommandAvailability
{
    /// <inheritdoc />
    public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
    {
        // The selected categories are not used in this check.
        return DefaultButtonAvailability.IsCommandAvailable(applicationData, projectDocumentIsRequired: true);
    }
}

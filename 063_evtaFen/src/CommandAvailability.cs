/*
 * Enables the buttons of both the main command and its sub-command, which name this class, through
 * the shared availability check with fixed flags.
 */
namespace evtaFen;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RenbeRia.App;

/// <summary>
/// Доступность кнопок команд: документ проекта
/// </summary>
public class CommandAvailability : IExternalCommandAvailability
{
    /// <inheritdoc />
    public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
    {
        return DefaultButtonAvailability.IsCommandAvailable(applicationData, true, false, true, false);
    }
}

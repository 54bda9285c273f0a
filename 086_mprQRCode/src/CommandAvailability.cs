/*
 * Decides whether Revit enables the command by passing the current application and fixed flags to
 * a shared availability helper.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RenbeRia;
using RenbeRia.App;

namespace mprQRCode;

/// <summary>
/// Доступность
/// </summary>
public class CommandAvailability : IExternalCommandAvailability
{
    /// <inheritdoc />
    public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
    {
        return DefaultButtonAvailability.IsCommandAvailable(applicationData, true, false, true, true);
    }
}

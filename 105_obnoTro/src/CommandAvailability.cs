/*
 * Enables or disables the command button by passing the application data to a shared availability
 * check with four fixed flags.
 */
namespace obnoTro;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RenbeRia.App;

/// <inheritdoc />
public class CommandAvailability : IExternalCommandAvailability
{
    /// <inheritdoc />
    public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
    {
        return DefaultButtonAvailability.IsCommandAvailable(applicationData, true, false, true, true);
    }
}

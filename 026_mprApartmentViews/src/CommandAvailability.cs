/*
 * Enables or disables the command button by passing the Revit application and four fixed flags to
 * a shared availability helper.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RenbeRia.App;

namespace mprApartmentViews;

/// <inheritdoc />
public class CommandAvailability : IExternalCommandAvailability
{
    /// <inheritdoc/>
    public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
    {
        return DefaultButtonAvailability.IsCommandAvailable(applicationData, true, false, true, true);
    }
}

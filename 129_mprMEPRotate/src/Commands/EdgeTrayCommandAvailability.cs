/*
 * Enables the edge-tray command button by passing fixed flag arguments to the shared
 * DefaultButtonAvailability check.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RenbeRia.App;
using ModPlusAPI.Abstractions;

namespace mprMEPRotate.Commands
{
    public class EdgeTrayCommandAvailability : IExternalCommandAvailability
    {
        /// <inheritdoc />
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            return DefaultButtonAvailability.IsCommandAvailable(applicationData, true, false, true, true);
        }
    }
}

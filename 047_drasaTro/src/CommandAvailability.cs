/*
 * Reports whether the command is available by delegating to a shared availability helper, called
 * with four false flags.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RenbeRia.App;

namespace drasaTro
{
    /// <inheritdoc />
    public class CommandAvailability : IExternalCommandAvailability
    {
        /// <inheritdoc />
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            return DefaultButtonAvailability.IsCommandAvailable(applicationData, false, false, false, false);
        }
    }
}

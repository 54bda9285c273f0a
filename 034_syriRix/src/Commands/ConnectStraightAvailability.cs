using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RenbeRia;

namespace syriRix.Commands
{
    /// <summary>
    /// Class for define of availability of <see cref="ConnectStraight"/> command
    /// </summary>
    public class ConnectStraightAvailability : IExternalCommandAvailability
    {
        /// <inheritdoc cref="IExternalCommandAvailability"/>
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories) =>
            RenbeRia.App.DefaultButtonAvailability.IsCommandAvailable(
                applicationData,
                documentIsRequired: true,
                activeViewIsRequired: true) &&
            applicationData.ActiveUIDocument.ActiveView is View3D;
    }
}

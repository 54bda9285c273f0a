/*
 * Enables the multi-align command only when the shared default availability check passes and the
 * active view is not a 3D view.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RenbeRia.App;

namespace mprMEPAlign.Commands
{
    public class MultiAlignMepCurvesCommandAvailability : IExternalCommandAvailability
    {
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            return DefaultButtonAvailability.IsCommandAvailable(applicationData, true, false, true, true)
                   && !(applicationData.ActiveUIDocument.ActiveView is View3D);
        }
        
    }
}

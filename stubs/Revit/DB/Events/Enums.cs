// Stand-in of the Revit API for running the add-ins here: the enumerations of Autodesk.Revit.DB.Events, with the values
// that the add-ins use.

namespace Autodesk.Revit.DB.Events
{
    public enum RevitAPIEventStatus
    {
        Succeeded
    }
}

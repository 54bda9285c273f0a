// Stand-in of the Revit API for running the add-ins here: the enumerations of Autodesk.Revit.DB.Plumbing, with the values
// that the add-ins use.

namespace Autodesk.Revit.DB.Plumbing
{
    public enum PipeSystemType
    {

    }
}

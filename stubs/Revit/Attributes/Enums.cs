// Stand-in of the Revit API for running the add-ins here: the enumerations of Autodesk.Revit.Attributes, with the values
// that the add-ins use.

namespace Autodesk.Revit.Attributes
{
    public enum RegenerationOption
    {
        Manual
    }

    public enum TransactionMode
    {
        Manual,
        ReadOnly
    }
}

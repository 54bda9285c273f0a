// Stand-in of the Revit API for running the add-ins here: the enumerations of Autodesk.Revit.UI.Selection, with the values
// that the add-ins use.

namespace Autodesk.Revit.UI.Selection
{
    [System.Flags]
    public enum ObjectSnapTypes
    {
        None = 0,
        Centers = 1,
        Endpoints = 2,
        Intersections = 4,
        Midpoints = 8,
        Perpendicular = 16,
        Points = 32,
        WorkPlaneGrid = 64
    }

    public enum ObjectType
    {
        Element,
        LinkedElement
    }
}

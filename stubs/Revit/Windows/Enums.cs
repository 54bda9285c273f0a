// Stand-in of the Revit API for running the add-ins here: the enumerations of Autodesk.Windows, with the values
// that the add-ins use.

namespace Autodesk.Windows
{
    public enum RibbonItemSize
    {
        Large,
        Standard
    }

}

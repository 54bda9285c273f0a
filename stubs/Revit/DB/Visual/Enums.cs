// Stand-in of the Revit API for running the add-ins here: the enumerations of Autodesk.Revit.DB.Visual, with the values
// that the add-ins use.

namespace Autodesk.Revit.DB.Visual
{
    public enum AssetType
    {
        Appearance
    }
}

// Stand-in of the Revit API for running the add-ins here: the enumerations of Autodesk.Revit.DB.Electrical, with the values
// that the add-ins use.

namespace Autodesk.Revit.DB.Electrical
{
    public enum CircuitNaming
    {
        Custom,
        PanelName,
        Phase,
        Prefixed,
        ProjectSetting,
        Standard
    }
}

// Stand-in of the Revit API for running the add-ins here: the enumerations of Autodesk.Revit.DB.Structure, with the values
// that the add-ins use.

namespace Autodesk.Revit.DB.Structure
{
    public enum MultiplanarOption
    {
        IncludeAllMultiplanarCurves,
        IncludeOnlyPlanarCurves
    }

    public enum RebarDeformationType
    {
        Deformed,
        Plain
    }

    public enum RebarHookOrientation
    {
        Left,
        Right
    }

    public enum RebarLayoutRule
    {
        FixedNumber,
        MaximumSpacing,
        MinimumClearSpacing,
        NumberWithSpacing,
        Single
    }

    public enum RebarStyle
    {
        Standard,
        StirrupTie
    }

    public enum StructuralMaterialType
    {
        Concrete,
        PrecastConcrete
    }

    public enum StructuralType
    {
        Beam,
        Column,
        NonStructural,
        UnknownFraming
    }
}

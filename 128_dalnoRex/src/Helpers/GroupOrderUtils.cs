/*
 * Gives a Revit parameter group a number to sort by, taken from its position in a fixed static
 * list. Smaller numbers sort first, so the truss chord groups lead and identity data comes last.
 */
namespace dalnoRex.Helpers;

using System.Collections.Generic;
using Autodesk.Revit.DB;

/// <summary>
/// Parameters group order utils
/// </summary>
public static class GroupOrderUtils
{
    /// <summary>
    /// The order of this list is the sort order, so inserting or moving an entry shifts every index
    /// after it. The entry built with the parameterless ForgeTypeId constructor sits second to
    /// last, just before IdentityData.
    /// </summary>
    private static readonly List<ForgeTypeId> Order = new()
    {
        GroupTypeId.TrussFamilyTopChord,
        GroupTypeId.TrussFamilyVertWeb,
        GroupTypeId.TrussFamilyDiagWeb,
        GroupTypeId.TrussFamilyBottomChord,
        GroupTypeId.ToposolidSubdivision,
        GroupTypeId.Constraints,
        GroupTypeId.Construction,
        GroupTypeId.RebarArray,
        GroupTypeId.CouplerArray,
        GroupTypeId.Graphics,
        GroupTypeId.Text,
        GroupTypeId.Materials,
        GroupTypeId.DivisionGeometry,
        GroupTypeId.Electrical,
        GroupTypeId.ElectricalEngineering,
        GroupTypeId.ElectricalLighting,
        GroupTypeId.ElectricalLoads,
        GroupTypeId.SegmentsFittings,
        GroupTypeId.Plumbing,
        GroupTypeId.PrimaryEnd,
        GroupTypeId.SecondaryEnd,
        GroupTypeId.Structural,
        GroupTypeId.RebarSystemLayers,
        GroupTypeId.SlabShapeEdit,
        GroupTypeId.Geometry,
        GroupTypeId.Mechanical,
        GroupTypeId.MechanicalAirflow,
        GroupTypeId.MechanicalLoads,
        GroupTypeId.AnalyticalModel,
        GroupTypeId.AnalyticalProperties,
        GroupTypeId.AnalyticalAlignment,
        GroupTypeId.ReleasesMemberForces,
        GroupTypeId.StructuralAnalysis,
        GroupTypeId.Forces,
        GroupTypeId.Moments,
        GroupTypeId.Phasing,
        GroupTypeId.EnergyAnalysis,
        GroupTypeId.Ifc,
        GroupTypeId.FireProtection,
        GroupTypeId.Title,
        GroupTypeId.GreenBuilding,
        GroupTypeId.LightPhotometrics,
        GroupTypeId.AnalysisResults,
        GroupTypeId.AdskModelProperties,
        GroupTypeId.General,
        GroupTypeId.ElectricalCircuiting,
        GroupTypeId.Data,
        GroupTypeId.Visibility,
        GroupTypeId.OverallLegend,
        GroupTypeId.ElectricalAnalysis,
        GroupTypeId.LifeSafety,
        GroupTypeId.StructuralSectionGeometry,
        GroupTypeId.StructuralSectionDimensions,
        new ForgeTypeId(),
        GroupTypeId.IdentityData
    };

    /// <summary>
    /// Gets order number for group
    /// </summary>
    /// <param name="group">Revit group</param>
    public static int GetOrderIndex(ForgeTypeId group)
    {
        // Returns the zero-based position: TrussFamilyTopChord gives 0, Constraints gives 5 and
        // IdentityData gives 54. A group not in the list gives -1, so an ascending sort puts it
        // before every listed group.
        return Order.IndexOf(group);
    }
}

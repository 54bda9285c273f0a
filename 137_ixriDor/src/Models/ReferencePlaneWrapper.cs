using Autodesk.Revit.DB;
using ixriDor.Models.Contracts;

namespace ixriDor.Models;
/// <summary>
/// Обертка для базовой плоскости
/// </summary>
public class ReferencePlaneWrapper : ISplitByElement
{
    public ReferencePlaneWrapper(ReferencePlane referencePlane)
    {
        // The plane is read once here, so later edits to the reference plane are not reflected in
        // Plane or Z.
        Plane = referencePlane.GetPlane();
        Z = Plane.Origin.Z;
        Id = referencePlane.Id;
    }

    /// <summary>
    /// Id базовой плоскости
    /// </summary>
    public ElementId Id { get; }

    /// <summary>
    /// Плоскость Revit
    /// </summary>
    public Plane Plane { get; }

    /// <summary>
    /// Z-координата
    /// </summary>
    public double Z { get; }
}

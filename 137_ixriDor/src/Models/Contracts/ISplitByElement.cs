/*
 * Element to split by, exposing its id, a plane and Z.
 */
using Autodesk.Revit.DB;

namespace ixriDor.Models.Contracts;

public interface ISplitByElement
{
    ElementId Id { get; }

    Plane Plane { get; }

    double Z { get; }
}

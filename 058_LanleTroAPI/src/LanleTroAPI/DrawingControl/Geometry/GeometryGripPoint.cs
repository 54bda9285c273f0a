/*
 * Immutable grip key holding the owning geometry's GUID and a grip index, as Ellipse creates in
 * GetGripPoints.
 */
using System;
using ModPlusAPI.DrawingControl.Interfaces;

namespace ModPlusAPI.DrawingControl.Geometry
{
    public class GeometryGripPoint : IGeometryGripPoint
    {
        public GeometryGripPoint(Guid geometryGuid, int gripIndex)
        {
            GeometryGuid = geometryGuid;
            GripIndex = gripIndex;
        }

        public Guid GeometryGuid { get; }
        public int GripIndex { get; }
    }
}

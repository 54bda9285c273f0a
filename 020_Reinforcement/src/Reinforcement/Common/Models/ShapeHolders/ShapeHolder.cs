/*
 * Concrete shape holder whose constructor stores the given curves and point without checking or
 * copying them.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Reinforcement.Common.Models.ShapeHolders
{
    public class ShapeHolder : BaseShapeHolder
    {
        public ShapeHolder(List<Curve> shape, XYZ samePoint)
        {
            Shape = shape;
            SamePoint = samePoint;
        }
    }
}

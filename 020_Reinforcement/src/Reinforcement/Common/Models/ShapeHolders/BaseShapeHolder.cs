/*
 * Base holder for a rebar shape, stored as a list of curves together with one reference point.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Reinforcement.Common.Models.ShapeHolders
{
    public abstract class BaseShapeHolder
    {
        public List<Curve> Shape { get; set; }

        public XYZ SamePoint { get; set; }
    }
}

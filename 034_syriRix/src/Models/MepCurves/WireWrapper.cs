/*
 * Wraps a wire with MepCurveWrapper behaviour only.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;

namespace syriRix.Models.MepCurves
{
    internal class WireWrapper : MepCurveWrapper
    {
        public WireWrapper(Wire wire)
            : base(wire)
        {
        }
    }
}

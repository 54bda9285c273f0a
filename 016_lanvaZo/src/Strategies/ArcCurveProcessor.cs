/*
 * Accepts a curve for processing only when it is a Revit arc and declines every other curve type.
 */
using Autodesk.Revit.DB;

namespace lanvaZo.Strategies
{
    public class ArcCurveProcessor : CurveProcessorBase
    {
        public override bool CanProcess(Curve curve)
        {
            return curve is Arc;
        }
    }
}

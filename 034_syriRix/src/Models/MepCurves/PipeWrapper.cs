/*
 * Wraps a pipe with MepCurveWrapper behaviour only.
 */
using Autodesk.Revit.DB.Plumbing;

namespace syriRix.Models.MepCurves
{
    internal class PipeWrapper : MepCurveWrapper
    {
        public PipeWrapper(Pipe pipe)
            : base(pipe)
        {
        }
    }
}

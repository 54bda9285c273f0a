/*
 * Keeps only the piping system's classification, read once from the wrapped PipingSystem.
 */
using Autodesk.Revit.DB.Plumbing;

namespace syriRix.Models.Systems
{
    internal class PipingSystemWrapper
    {
        public PipingSystemWrapper(PipingSystem pipingSystem)
        {
            SystemType = pipingSystem.SystemType;
        }

        public PipeSystemType SystemType { get; }
    }
}

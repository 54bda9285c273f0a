/*
 * Declares four coverage options, Two, Three, Four and All; Two is the default value.
 */
namespace Reinforcement.Common.Models.TransverseShapes
{
    public enum TransverseShapeCoverage
    {
        Two,
        Three,
        Four,
        All
    }
}

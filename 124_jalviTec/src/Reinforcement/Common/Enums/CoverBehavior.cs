/*
 * Declares two cover options; SetToZero is the default value 0.
 */
namespace Reinforcement.Common.Enums
{
    public enum CoverBehavior
    {
        SetToZero,
        CalculateByReinforcement
    }
}

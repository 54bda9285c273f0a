/*
 * Declares two bend-rule source documents; Sp63 is the default value 0.
 */
namespace Reinforcement.Common.Enums
{
    public enum RebarBendRuleSourceDocument
    {
        Sp63,
        En1992
    }
}

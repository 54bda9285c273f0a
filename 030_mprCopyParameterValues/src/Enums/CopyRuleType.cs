/*
 * Kinds of copy rule: single, composite, and composite with arithmetic.
 */
namespace mprCopyParameterValues.Enums;

public enum CopyRuleType
{
    Single,
    Composite,
    CompositeArithmetic
}

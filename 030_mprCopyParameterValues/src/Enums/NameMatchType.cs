/*
 * How a parameter name is compared: exact equality or containment.
 */
namespace mprCopyParameterValues.Enums;

public enum NameMatchType
{
    Equal,
    Contain
}

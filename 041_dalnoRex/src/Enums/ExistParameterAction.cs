/*
 * Four choices of how to handle an already existing parameter.
 */
namespace dalnoRex.Enums
{
    public enum ExistParameterAction
    {
        Skip,
        UpdateFormula,
        SetValue,
        UpdateFormulaOrSetValue
    }
}

/*
 * Four contexts: create or edit parameters, in project or families.
 */
namespace dalnoRex.Enums
{
    public enum PartContextType
    {
        CreateParametersInProject,
        CreateParametersInFamilies,
        EditParametersInProject,
        EditParametersInFamiles
    }
}

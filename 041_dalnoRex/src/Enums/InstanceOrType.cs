/*
 * Instance, type, or a third case: not in binding map.
 */
namespace dalnoRex.Enums
{
    public enum InstanceOrType
    {
        Instance,
        Type,
        NotInBindingMap
    }
}

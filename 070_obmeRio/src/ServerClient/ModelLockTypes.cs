/*
 * Lists the kinds of model lock: on data or on permissions.
 */
namespace obmeRio.ServerClient
{
    public enum ModelLockTypes
    {
        Data,
        Permissions
    }
}

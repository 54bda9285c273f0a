/*
 * Lists the roles a server can hold: host, accelerator or admin.
 */
namespace obmeRio.ServerClient
{
    public enum ServerRoles
    {
        Host,
        Accelerator,
        Admin
    }
}

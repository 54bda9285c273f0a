/*
 * Lists model lock options whose values 1, 2 and 128 are distinct bits.
 */
namespace obmeRio.ServerClient
{
    public enum ModelLockOptions
    {
        Read = 1,
        Write = 2,
        NonExclusiveReadOrWrite = 128,
    }
}

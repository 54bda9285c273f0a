/*
 * Lists lock states, including the transitional being-locked and being-unlocked states.
 */
namespace obmeRio.ServerClient
{
    public enum LockState
    {
        Unlocked,
        Locked,
        LockedParent,
        LockedChildren,
        BeingUnlocked,
        BeingLocked,
    }
}

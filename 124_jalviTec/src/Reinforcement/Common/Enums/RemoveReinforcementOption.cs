/*
 * Declares three removal options; Settings.RemoveReinforcementOption falls back to RemoveSameType.
 */
namespace Reinforcement.Common.Enums
{
    public enum RemoveReinforcementOption
    {
        RemoveSameType,
        RemoveAll,
        NotRemove
    }
}

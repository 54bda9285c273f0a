/*
 * Two preset storage places: per user, or organization wide.
 */
namespace dalnoRex.Enums
{
    public enum PresetStorageType
    {
        User,
        Organization
    }
}

/*
 * Declares an enum of three ownership regions with explicit integer values.
 */
namespace norbeRa
{
    public enum Ownership
    {
        CIS = 0,
        Europe = 1,
        USA = 2
    }
}

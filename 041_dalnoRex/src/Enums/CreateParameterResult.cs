/*
 * Three outcomes: created, updated, or update skipped for a parameter.
 */
namespace dalnoRex.Enums
{
    public enum CreateParameterResult
    {
        Created,
        Updated,
        UpdateSkipped
    }
}

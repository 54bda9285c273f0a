/*
 * An immutable name paired with a difference count; ExtraName is empty unless it is set at
 * initialization.
 */
namespace norroLio.Models.Generic;

public class ItemSummary
{
    public ItemSummary(string name, int diffCount)
    {
        Name = name;
        DiffCount = diffCount;
    }

    public string Name { get; }

    public int DiffCount { get; }

    public string ExtraName { get; init; } = string.Empty;
}

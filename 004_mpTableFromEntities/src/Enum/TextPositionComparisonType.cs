/*
 * Selects the axis and direction MtextPositionComparer sorts text entities by.
 */
namespace mpTableFromEntities.Enum
{
    public enum TextPositionComparisonType
    {
        ByX,
        ByY,
        ByReverseY
    }
}

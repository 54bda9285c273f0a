/*
 * Horizontal alignment options, with implicit values 0, 1 and 2 in declared order.
 */
namespace mprAlignViews.Enum
{
    public enum HorizontalAlignmentType
    {
        Left,
        Center,
        Right
    }
}

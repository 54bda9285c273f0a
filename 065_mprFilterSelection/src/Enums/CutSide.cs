/*
 * Names the two sides, left or right, for a cut.
 */
namespace mprFilterSelection.Enums
{
    internal enum CutSide
    {
        Left,
        Right
    }
}

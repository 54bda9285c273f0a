// Stand-in of ModPlusStyle: the side of a window from which a flyout opens.
namespace ModPlusStyle.Controls
{
    /// <summary>
    /// Сторона открытия панели
    /// </summary>
    public enum Position
    {
        /// <summary>
        /// Слева
        /// </summary>
        Left,

        /// <summary>
        /// Справа
        /// </summary>
        Right
    }
}

// Stand-in of ModPlusStyle: where a notice shows in a window.
namespace ModPlusStyle.Controls
{
    /// <summary>
    /// Положение уведомления в окне
    /// </summary>
    public enum NotificationPosition
    {
        /// <summary>
        /// Справа внизу
        /// </summary>
        BottomRight,

        /// <summary>
        /// Внизу по центру
        /// </summary>
        BottomCenter,

        /// <summary>
        /// Внизу во всю ширину
        /// </summary>
        Bottom,

        /// <summary>
        /// По центру
        /// </summary>
        Center,

        /// <summary>
        /// Сверху во всю ширину
        /// </summary>
        Top,

        /// <summary>
        /// Сверху по центру
        /// </summary>
        TopCenter,

        /// <summary>
        /// Слева сверху
        /// </summary>
        TopLeft
    }
}

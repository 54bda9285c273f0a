namespace Reinforcement.Common.Models.WorkRebarsPosition
{
    /// <summary>
    /// Положение стержня относительно центра сечения
    /// </summary>
    public enum RelativeWorkRebarPosition
    {
        /// <summary>
        /// Положение не определено
        /// </summary>
        Undefined = 0,

        /// <summary>
        /// Сверху - слева
        /// </summary>
        TopLeft = 1,

        /// <summary>
        /// Сверху - справа
        /// </summary>
        TopRight = 2,

        /// <summary>
        /// Снизу - слева
        /// </summary>
        BottomLeft = 3,

        /// <summary>
        /// Снизу - справа
        /// </summary>
        BottomRight = 4,

        /// <summary>
        /// Сверху
        /// </summary>
        Top = 5,

        /// <summary>
        /// Снизу
        /// </summary>
        Bottom = 6,

        /// <summary>
        /// Слева
        /// </summary>
        Left = 7,

        /// <summary>
        /// Справа
        /// </summary>
        Right = 8
    }
}

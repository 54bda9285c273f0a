namespace Reinforcement.Common.Models.TransverseShapes
{
    /// <summary>
    /// Ориентация поперечного стержня
    /// </summary>
    public enum TransverseShapeOrientation
    {
        /// <summary>
        /// Горизонтальный
        /// </summary>
        Horizontal,

        /// <summary>
        /// Вертикальный
        /// </summary>
        Vertical,

        /// <summary>
        /// Круглый
        /// </summary>
        Circle
    }
}

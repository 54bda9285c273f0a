namespace jalviTec.Enums
{
    /// <summary>
    /// Назначение пары вертикальных линий стержней стены
    /// </summary>
    public enum VerticalLinePairType
    {
        /// <summary>
        /// Фоновые стержни
        /// </summary>
        Background,

        /// <summary>
        /// Дополнительные стержни на концах стены
        /// </summary>
        EndAdditional,

        /// <summary>
        /// Дополнительные стержни у пересечений
        /// </summary>
        NearIntersectionAdditional
    }
}

namespace jalviTec.Enums
{
    /// <summary>
    /// Длина концов П-образных горизонтальных стержней
    /// </summary>
    public enum HorizontalUShapedEndsType
    {
        /// <summary>
        /// Оба конца на длину стены
        /// </summary>
        BothByWallLength,

        /// <summary>
        /// Один конец на длину стены, другой на заданную длину
        /// </summary>
        OneByWallLength,

        /// <summary>
        /// Оба конца на заданную длину
        /// </summary>
        BothByLength
    }
}

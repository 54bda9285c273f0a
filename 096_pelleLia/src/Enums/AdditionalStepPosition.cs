namespace pelleLia.Enums
{
    /// <summary>
    /// Положение добора шага фоновой арматуры
    /// </summary>
    public enum AdditionalStepPosition
    {
        /// <summary>
        /// Добор в середине
        /// </summary>
        Middle = 0,

        /// <summary>
        /// Добор у края
        /// </summary>
        Edge = 1
    }
}

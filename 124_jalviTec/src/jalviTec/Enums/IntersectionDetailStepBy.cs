namespace jalviTec.Enums
{
    /// <summary>
    /// Шаг деталей в пересечении стен по шагу горизонтальных стержней стен
    /// </summary>
    public enum IntersectionDetailStepBy
    {
        /// <summary>
        /// По наименьшему шагу
        /// </summary>
        ByMinStep,

        /// <summary>
        /// По наибольшему шагу
        /// </summary>
        ByMaxStep
    }
}

namespace jalviTec.Enums
{
    /// <summary>
    /// Положение добавочного (неполного) шага вертикальных стержней
    /// </summary>
    public enum AdditionalStepPosition
    {
        /// <summary>
        /// В конце стены
        /// </summary>
        OnEnd,

        /// <summary>
        /// В середине стены
        /// </summary>
        Middle,

        /// <summary>
        /// На обоих концах стены
        /// </summary>
        OnBothEnd
    }
}

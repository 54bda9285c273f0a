namespace jalviTec.Enums
{
    /// <summary>
    /// Действие с выпусками при отсутствии плиты над стеной
    /// </summary>
    public enum BackgroundVerticalJointsNoPlateAction
    {
        /// <summary>
        /// Считать плиту условно существующей
        /// </summary>
        ConsiderFloorConventionallyExistent,

        /// <summary>
        /// Считать анкеровку от верха стены
        /// </summary>
        CalculateAnchoringFromWallTop,

        /// <summary>
        /// Не создавать выпуски
        /// </summary>
        NotCreateJoints
    }
}

namespace jalviTec.Enums
{
    /// <summary>
    /// Действие с выпусками над проемом
    /// </summary>
    public enum BackgroundVerticalJointsIfOpeningAction
    {
        /// <summary>
        /// Не создавать выпуски
        /// </summary>
        NotCreateJoints,

        /// <summary>
        /// Загибать в перекрытие, если оно есть
        /// </summary>
        BendInFloorIfExist
    }
}

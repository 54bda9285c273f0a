namespace elmeVio.Enums
{
    /// <summary>
    /// Действие для стыка с загибами в плите, если плита перекрытия над колонной не найдена
    /// </summary>
    public enum BendInFloorTopJointsNoFloorAction
    {
        /// <summary>
        /// Создать стержни без стыка
        /// </summary>
        CreateNoneJoints,

        /// <summary>
        /// Создать прямой перепуск
        /// </summary>
        CreateStraightJoints,

        /// <summary>
        /// Считать плиту условно существующей (с заданной толщиной)
        /// </summary>
        ConsiderFloorConventionallyExistent,

        /// <summary>
        /// Не учитывать стык
        /// </summary>
        IgnoreJoints
    }
}

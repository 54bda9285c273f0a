namespace Reinforcement.Common.Enums
{
    /// <summary>
    /// Вариант удаления существующего армирования
    /// </summary>
    public enum RemoveReinforcementOption
    {
        /// <summary>
        /// Удалить только армирование такого же типа - Продольное - Поперечное - Пересечение
        /// </summary>
        RemoveSameType = 0,

        /// <summary>
        /// Удалить все армирование выбранных стен
        /// </summary>
        RemoveAll = 1,

        /// <summary>
        /// Не удалять существующее армирование
        /// </summary>
        NotRemove = 2
    }
}

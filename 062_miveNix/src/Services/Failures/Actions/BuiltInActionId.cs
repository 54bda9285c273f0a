namespace miveNix.Services.Failures.Actions
{
    /// <summary>
    /// Идентификаторы встроенных действий над элементами
    /// </summary>
    public enum BuiltInActionId
    {
        /// <summary>Удаление элементов</summary>
        RemoveByIds,

        /// <summary>Разгруппировка групп</summary>
        UngroupByIds,

        /// <summary>Снятие закрепления</summary>
        UnpinByIds
    }
}

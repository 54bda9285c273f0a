namespace belviRex.Enums
{
    /// <summary>
    /// Группа видов стратегий. Номера входят в ключи названий и описаний групп (sg, sgd)
    /// </summary>
    public enum StrategyGroup
    {
        /// <summary>
        /// Без связей
        /// </summary>
        WithoutRelations = 1,

        /// <summary>
        /// Элементы в элементе
        /// </summary>
        InElement,

        /// <summary>
        /// Смежные элементы
        /// </summary>
        Adjacent,

        /// <summary>
        /// Помещения
        /// </summary>
        Rooms,

        /// <summary>
        /// Составные части
        /// </summary>
        Components,

        /// <summary>
        /// Произвольная связь
        /// </summary>
        ArbitraryRelation,

        /// <summary>
        /// Уровни и виды
        /// </summary>
        LevelsAndViews
    }
}

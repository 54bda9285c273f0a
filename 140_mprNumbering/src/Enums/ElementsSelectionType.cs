namespace mprNumbering.Enums
{
    /// <summary>
    /// Способ выбора элементов
    /// </summary>
    public enum ElementsSelectionType
    {
        /// <summary>Выбранные элементы в порядке их положения</summary>
        Selection,

        /// <summary>Элементы, пересекаемые линией, в порядке вдоль нее</summary>
        Curve,

        /// <summary>Элементы трассы от выбранного элемента</summary>
        Route,
    }
}

namespace dorsaNix.Enums
{
    /// <summary>
    /// Условие выбора помещения для отметки квартиры
    /// </summary>
    public enum FlatTagSetCondition
    {
        /// <summary>Наибольшее по площади помещение</summary>
        LargestArea,

        /// <summary>Наибольшее по площади помещение заданного типа</summary>
        LargesAreaOfRoomType
    }
}

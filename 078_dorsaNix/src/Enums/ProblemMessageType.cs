namespace dorsaNix.Enums
{
    /// <summary>
    /// Этап работы, на котором найдена проблема
    /// </summary>
    public enum ProblemMessageType
    {
        /// <summary>Первичная проверка</summary>
        InitialCheck,

        /// <summary>Чтение помещения</summary>
        RoomInit,

        /// <summary>Сбор квартир</summary>
        FlatCollect,

        /// <summary>Расчет квартир</summary>
        FlatCompute,

        /// <summary>Нумерация квартир</summary>
        FlatNumerate
    }
}

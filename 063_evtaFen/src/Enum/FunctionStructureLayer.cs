namespace evtaFen.Enum
{
    /// <summary>
    /// Функция слоя составной конструкции
    /// </summary>
    public enum FunctionStructureLayer
    {
        /// <summary>Несущая часть</summary>
        Structure,

        /// <summary>Основа</summary>
        Substrate,

        /// <summary>Теплоизоляция/воздушный слой</summary>
        Insulation,

        /// <summary>Отделка 1</summary>
        Finish1,

        /// <summary>Отделка 2</summary>
        Finish2,

        /// <summary>Мембранный слой</summary>
        Membrane,

        /// <summary>Несущий настил</summary>
        StructuralDeck,

        /// <summary>Без функции</summary>
        None
    }
}

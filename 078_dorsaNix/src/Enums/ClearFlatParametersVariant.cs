namespace dorsaNix.Enums
{
    /// <summary>
    /// Очистка параметров квартир перед сбором квартир
    /// </summary>
    public enum ClearFlatParametersVariant
    {
        /// <summary>Очищать у всех помещений</summary>
        Clear,

        /// <summary>Очищать только у помещений с функциональным назначением квартиры</summary>
        ClearWithFunctionalPurpose,

        /// <summary>Не очищать</summary>
        NotClear
    }
}

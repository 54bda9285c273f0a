namespace dorsaNix.Enums
{
    /// <summary>
    /// Площадь квартиры, по которой определяется тип квартиры
    /// </summary>
    public enum FlatAreaType
    {
        /// <summary>Площадь квартиры</summary>
        Area,

        /// <summary>Жилая площадь</summary>
        LivingArea,

        /// <summary>Общая площадь</summary>
        TotalArea,

        /// <summary>Общая площадь без коэффициента</summary>
        TotalAreaWithoutFactor
    }
}

namespace dorsaNix.Enums
{
    /// <summary>
    /// Площадь помещения, которая идет в площадь квартиры
    /// </summary>
    public enum SourceArea
    {
        /// <summary>Округленная площадь</summary>
        Square,

        /// <summary>Округленная площадь с коэффициентом</summary>
        RoundedAreaWithFactor
    }
}

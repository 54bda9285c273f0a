namespace dorsaNix.Enums
{
    /// <summary>
    /// Площадь, к которой применяется коэффициент площади помещения
    /// </summary>
    public enum SourceAreaForFactor
    {
        /// <summary>Округленная площадь</summary>
        RoundedArea,

        /// <summary>Вычисленная (исходная) площадь</summary>
        ComputedArea
    }
}

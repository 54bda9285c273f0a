namespace evtaFen.Enum
{
    /// <summary>
    /// Округление толщины слоя при подсчете объема
    /// </summary>
    public enum RoundType
    {
        /// <summary>До миллиметра</summary>
        Millimeter,

        /// <summary>До половины сантиметра</summary>
        HalfCentimeter,

        /// <summary>До сантиметра</summary>
        Centimeter
    }
}

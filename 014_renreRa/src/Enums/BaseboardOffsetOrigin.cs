namespace renreRa.Enums
{
    /// <summary>
    /// Точка отсчета высоты плинтуса
    /// </summary>
    public enum BaseboardOffsetOrigin
    {
        /// <summary>От уровня помещения</summary>
        FromLevel,

        /// <summary>От верха чистового пола</summary>
        FromFloor,
    }
}

namespace renreRa.Enums
{
    /// <summary>
    /// Точка отсчета высоты потолка
    /// </summary>
    public enum CeilingOffsetOrigin
    {
        /// <summary>От уровня помещения</summary>
        FromLevel,

        /// <summary>От отметки верха помещения</summary>
        RoomTop,
    }
}

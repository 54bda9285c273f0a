namespace renreRa.Enums
{
    /// <summary>
    /// Точка отсчета смещения низа отделки (плинтуса) от основания
    /// </summary>
    public enum BottomOffsetOrigin
    {
        /// <summary>От низа основания</summary>
        Base,

        /// <summary>От уровня помещения</summary>
        RoomLevel,
    }
}

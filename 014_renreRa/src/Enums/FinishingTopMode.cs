namespace renreRa.Enums
{
    /// <summary>
    /// Способ задания верха отделочных стен
    /// </summary>
    public enum FinishingTopMode
    {
        /// <summary>По верху помещения</summary>
        RoomTop,

        /// <summary>Заданная высота</summary>
        FixedHeight,
    }
}

namespace renreRa.Enums
{
    /// <summary>
    /// Тип заведения границы пола в дверной проём
    /// </summary>
    public enum LeadIntoDoorType
    {
        /// <summary>Без заведения: пол идёт по границе помещения</summary>
        None,

        /// <summary>На всю толщину стены</summary>
        FullWidth,

        /// <summary>До середины стены</summary>
        Center,

        /// <summary>На заданное значение (мм)</summary>
        Value,

        /// <summary>До полотна двери</summary>
        DoorLeaf,
    }
}

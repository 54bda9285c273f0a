namespace RenbeRia.Enums
{
    /// <summary>
    /// Какой диаметр стержня арматуры взять
    /// </summary>
    public enum DiameterType
    {
        /// <summary>Номинальный диаметр</summary>
        Nominal,

        /// <summary>Диаметр модели (с учетом выступов периодического профиля)</summary>
        Model,

        /// <summary>Наружный диаметр стержня (по выступам): диаметр модели</summary>
        Barrel
    }
}

namespace RenbeRia.Enums
{
    /// <summary>
    /// Диаметр арматурного стержня
    /// </summary>
    public enum DiameterType
    {
        /// <summary>Номинальный диаметр</summary>
        Nominal,

        /// <summary>Диаметр модели (по выступам периодического профиля)</summary>
        Model,

        /// <summary>Наружный диаметр стержня (по выступам): диаметр модели</summary>
        Barrel = Model
    }
}

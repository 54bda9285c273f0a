namespace galraRio.Enums
{
    /// <summary>
    /// Зависимость верха частей стены при разрезании не по уровням
    /// </summary>
    public enum WallTopBound
    {
        /// <summary>Ближайший уровень со смещением</summary>
        NearestLevel,

        /// <summary>Ближайший уровень выше со смещением вниз (или неприсоединенная высота, если уровня выше нет)</summary>
        NearestAboveLevel,

        /// <summary>Неприсоединенная высота</summary>
        Unbound
    }
}

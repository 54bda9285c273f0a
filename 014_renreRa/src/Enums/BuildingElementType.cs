namespace renreRa.Enums
{
    /// <summary>
    /// Вид элемента отделки, id которых хранятся в помещении (имя члена - ключ хранилища)
    /// </summary>
    public enum BuildingElementType
    {
        /// <summary>Пол</summary>
        Floor,

        /// <summary>Пол под отделочными стенами</summary>
        FloorUnderWalls,

        /// <summary>Пол поверх отделочных стен</summary>
        FloorAboveWalls,

        /// <summary>Пол, назначенный помещению вручную</summary>
        FloorManual,

        /// <summary>Отделочная стена</summary>
        Wall,

        /// <summary>Стена, назначенная помещению вручную</summary>
        WallManual,

        /// <summary>Потолок</summary>
        Ceiling,

        /// <summary>Потолок, назначенный помещению вручную</summary>
        CeilingManual,

        /// <summary>Плинтус</summary>
        Baseboard,

        /// <summary>Плинтус, назначенный помещению вручную</summary>
        BaseboardManual,
    }
}

namespace dorsaNix.Enums
{
    /// <summary>
    /// Ключ общего параметра, который использует плагин. Ключи дополнительных параметров начинаются с "Additional_"
    /// </summary>
    public enum ParameterKeyName
    {
        /// <summary>Идентификатор квартиры</summary>
        FlatId,

        /// <summary>Функциональное назначение</summary>
        FunctionalPurpose,

        /// <summary>Номер помещения</summary>
        RoomNumber,

        /// <summary>Индекс помещения</summary>
        RoomIndex,

        /// <summary>Тип помещения</summary>
        RoomType,

        /// <summary>Толщина отделки</summary>
        FinishingThickness,

        /// <summary>Коэффициент площади</summary>
        AreaFactor,

        /// <summary>Округленная площадь помещения</summary>
        RoundedArea,

        /// <summary>Площадь помещения с коэффициентом</summary>
        AreaWithFactor,

        /// <summary>Отметка квартиры (помещение, в котором марка квартиры)</summary>
        FlatTag,

        /// <summary>Количество жилых комнат</summary>
        LivingRoomsCount,

        /// <summary>Количество уровней квартиры</summary>
        LevelsCount,

        /// <summary>Тип квартиры</summary>
        FlatType,

        /// <summary>Номер квартиры</summary>
        FlatNumber,

        /// <summary>Жилая площадь квартиры</summary>
        LivingArea,

        /// <summary>Площадь квартиры</summary>
        FlatArea,

        /// <summary>Общая площадь квартиры</summary>
        TotalArea,

        /// <summary>Общая площадь квартиры без коэффициента</summary>
        TotalAreaWithoutFactor,

        /// <summary>Площадь неотапливаемых помещений</summary>
        UnheatedRoomsArea,

        /// <summary>Площадь неотапливаемых помещений с коэффициентом</summary>
        UnheatedRoomsAreaWithFactor,

        /// <summary>Антресоль (дополнительный параметр)</summary>
        Additional_Mezzanine
    }
}

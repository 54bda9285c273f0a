namespace renreRa.Models.DTOs
{
    /// <summary>
    /// Конфигурация для записи в Json
    /// </summary>
    public class ConfigurationDto
    {
        /// <summary>Версия схемы записи</summary>
        public int SchemaVersion { get; set; }

        /// <summary>Способ определения главного помещения</summary>
        public int MainRoomDeterminate { get; set; }

        /// <summary>Вырезать отделку дверными солидами</summary>
        public bool CutDoorSolids { get; set; }

        /// <summary>Обрабатывать французские окна</summary>
        public bool ShouldProcessFrenchWindows { get; set; }

        /// <summary>Привязать отделочные стены к основанию</summary>
        public bool AttachingFinishingToBase { get; set; }

        /// <summary>Соединять стены</summary>
        public bool JoinFinishingWalls { get; set; }

        /// <summary>Тип соединения</summary>
        public int WallJoinsType { get; set; }

        /// <summary>Удалять ранее созданные отделочные элементы</summary>
        public bool RemoveCreatedFinishingElements { get; set; }

        /// <summary>Условия</summary>
        public ConditionDto[] Conditions { get; set; }

        /// <summary>Точка отсчета смещения низа отделки</summary>
        public int BottomOffsetOrigin { get; set; }
    }
}

namespace dorsaNix.Enums
{
    /// <summary>
    /// Отбор параметров помещения
    /// </summary>
    public enum ConditionalRoomParameters
    {
        /// <summary>Любые параметры</summary>
        ReadAny,

        /// <summary>Параметры площади (для чтения)</summary>
        ReadArea,

        /// <summary>Текстовые параметры, доступные для записи</summary>
        WriteString
    }
}

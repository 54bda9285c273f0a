namespace ModPlusAPI.Enums
{
    /// <summary>
    /// Тип записи результата работы (лог, список результатов)
    /// </summary>
    public enum ResultItemType
    {
        /// <summary>Тип не указан</summary>
        None,

        /// <summary>Информация</summary>
        Info,

        /// <summary>Успешная операция</summary>
        Success,

        /// <summary>Предупреждение</summary>
        Warning,

        /// <summary>Ошибка</summary>
        Error,

        /// <summary>Пропущено</summary>
        Skip,

        /// <summary>Прочие проблемы</summary>
        OtherProblems,

        /// <summary>Сообщение (то же, что <see cref="Info"/>)</summary>
        Message = Info,

        /// <summary>Информация (то же, что <see cref="Info"/>)</summary>
        Information = Info,

        /// <summary>Успешная операция (то же, что <see cref="Success"/>)</summary>
        Successfully = Success,

        /// <summary>Успешная операция (то же, что <see cref="Success"/>)</summary>
        Ok = Success
    }
}

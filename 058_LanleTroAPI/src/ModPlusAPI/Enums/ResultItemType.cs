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

        /// <summary>Сообщение (то же, что <see cref="Info"/>)</summary>
        Message = Info,

        /// <summary>Информация (то же, что <see cref="Info"/>)</summary>
        Information = Info,

        /// <summary>Успешная операция (то же, что <see cref="Success"/>)</summary>
        Successfully = Success,

        /// <summary>Подсказка (то же, что <see cref="Info"/>)</summary>
        Tip = Info
    }
}

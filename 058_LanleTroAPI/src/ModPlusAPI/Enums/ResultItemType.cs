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

        /// <summary>Выполнено с ошибками</summary>
        CompleteWithErrors,

        /// <summary>Добавлено (записано) значение</summary>
        Added,

        /// <summary>Критическая ошибка</summary>
        Critical,

        /// <summary>Не поддерживается (пропущено)</summary>
        NotSupported,

        /// <summary>Значение успешно заменено</summary>
        SuccessfulReplace,

        /// <summary>Операция не выполнена</summary>
        Failed,

        /// <summary>Неустранимая ошибка: работа прервана</summary>
        Fatal,

        /// <summary>Пропущено</summary>
        Skip,

        /// <summary>Прочие проблемы</summary>
        OtherProblems,

        /// <summary>Сообщение (то же, что <see cref="Info"/>)</summary>
        Ok = Success,
        Message = Info,

        /// <summary>Объект - запись об элементе (то же, что <see cref="Info"/>)</summary>
        Object = Info,

        /// <summary>Информация (то же, что <see cref="Info"/>)</summary>
        Information = Info,

        /// <summary>Успешная операция (то же, что <see cref="Success"/>)</summary>
        Successfully = Success,

        /// <summary>Успешно выполнено (то же, что <see cref="Success"/>)</summary>
        SuccessfulCompleted = Success,

        /// <summary>Хороший результат (то же, что <see cref="Success"/>)</summary>
        Good = Success,

        /// <summary>Дефект (то же, что <see cref="Error"/>)</summary>
        Deffect = Error,

        /// <summary>Сообщение об успехе (то же, что <see cref="Success"/>)</summary>
        SuccessMessage = Success,

        /// <summary>Операция отменена пользователем (то же, что <see cref="Warning"/>)</summary>
        UserCanceled = Warning,

        /// <summary>Исключение при работе (то же, что <see cref="Error"/>)</summary>
        OtherException = Error,

        /// <summary>Системное исключение (то же, что <see cref="Error"/>)</summary>
        SystemException = Error,

        /// <summary>Подсказка (то же, что <see cref="Info"/>)</summary>
        Tip = Info
    }
}

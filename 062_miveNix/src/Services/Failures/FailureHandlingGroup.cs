namespace miveNix.Services.Failures
{
    /// <summary>
    /// Группа обработки снимка ошибки
    /// </summary>
    public enum FailureHandlingGroup
    {
        /// <summary>Вторичная ошибка (обрабатывается вместе с первичной)</summary>
        Secondary,

        /// <summary>Пропущена пользователем</summary>
        Skip,

        /// <summary>Обработка провалена</summary>
        Failed,

        /// <summary>Элементы заняты другим пользователем: запрос на редактирование в конце процесса</summary>
        PlaceRequest,

        /// <summary>Повтор действия с разрешением ошибок</summary>
        ToResolution,

        /// <summary>Повтор действия для откаченных элементов</summary>
        Rollback,

        /// <summary>Выполнение задач подготовки</summary>
        Preparation
    }
}

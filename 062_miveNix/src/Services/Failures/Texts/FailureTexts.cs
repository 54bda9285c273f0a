namespace miveNix.Services.Failures.Texts
{
    using ModPlusAPI;

    /// <summary>
    /// Предоставляет наименования и описания пользовательских ошибок
    /// </summary>
    internal static class FailureTexts
    {
        /// <summary>
        /// Заголовок действия для ошибки без автоматических способов исправления.
        /// Используется для случаев, когда утилита только информирует пользователя,
        /// но не может автоматически исправить ситуацию
        /// </summary>
        public static string WithoutResolutionCaption = Language.GetItem("WithoutResolutionCaption");

        /// <summary>
        /// Очень короткое описание внутренней ошибки
        /// </summary>
        public static string ErrorShortDescription = Language.GetItem("ErrorShortDescription");

        /// <summary>
        /// Очень короткое описание элементов, принадлежащих чужой рабочей доле.
        /// </summary>
        public static string OwnedShortDescription = Language.GetItem("OwnedShortDescription");

        /// <summary>
        /// Ошибка для закрепленных элементов
        /// </summary>
        public static FailureText Pinned { get; } = new FailureText(
            shortDescription: Language.GetItem("PinnedShortDescription"),
            descriptionText: Language.GetItem("PinnedDescription"),
            resolutionActionCaption: Language.GetItem("PinnedResolutionActionCaption"));

        /// <summary>
        /// Ошибка для элементов, входящих в группу
        /// </summary>
        public static FailureText Grouped { get; } = new FailureText(
            shortDescription: Language.GetItem("GroupedShortDescription"),
            descriptionText: Language.GetItem("GroupedDescription"),
            resolutionActionCaption: Language.GetItem("GroupedResolutionActionCaption"));

        /// <summary>
        /// Ошибка для элементов, которые блокируют операцию
        /// </summary>
        public static FailureText Blocking { get; } = new FailureText(
            shortDescription: Language.GetItem("BlockingShortDescription"),
            descriptionText: Language.GetItem("BlockingDescription"),
            resolutionActionCaption: Language.GetItem("RetryOperation"));

        /// <summary>
        /// Ошибка, вызывающая отмену операции (с возможностью просмотра элементов-виновников в рамках текущей транзакции)
        /// </summary>
        public static FailureText Rollback { get; } = new FailureText(
            shortDescription: Language.GetItem("RollbackShortDescription"),
            descriptionText: Language.GetItem("RollbackDescription"),
            resolutionActionCaption: Language.GetItem("RetryOperation"));

        /// <summary>
        /// Ошибка-обертка для внутреннего исключения
        /// </summary>
        public static FailureText Exception { get; } = new FailureText(
            shortDescription: ErrorShortDescription,
            descriptionText: Language.GetItem("ExceptionDescriptionText"),
            resolutionActionCaption: WithoutResolutionCaption);
    }
}

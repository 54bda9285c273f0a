namespace miveNix.Services.Failures.Texts
{
    /// <summary>
    /// Наименование и описание ошибки
    /// </summary>
    public class FailureText
    {
        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="FailureText"/>
        /// </summary>
        /// <param name="shortDescription">Краткое описание ошибки</param>
        /// <param name="descriptionText">Подробное описание ошибки</param>
        /// <param name="resolutionActionCaption">Заголовок действия по исправлению ошибки</param>
        public FailureText(string shortDescription, string descriptionText, string resolutionActionCaption)
        {
            // Null texts become empty strings, so consumers can use the properties without null
            // checks.
            ShortDescription = shortDescription ?? string.Empty;
            DescriptionText = descriptionText ?? string.Empty;
            ResolutionActionCaption = resolutionActionCaption ?? string.Empty;
        }

        /// <summary>
        /// Краткое описание ошибки
        /// </summary>
        public string ShortDescription { get; }

        /// <summary>
        /// Подробное описание ошибки
        /// </summary>
        public string DescriptionText { get; }

        /// <summary>
        /// Заголовок действия по исправлению ошибки
        /// </summary>
        public string ResolutionActionCaption { get; }
    }
}

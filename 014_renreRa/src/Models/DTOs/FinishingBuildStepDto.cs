namespace renreRa.Models.DTOs
{
    /// <summary>
    /// Шаг построения отделки для записи в Json
    /// </summary>
    public class FinishingBuildStepDto
    {
        /// <summary>Идентификатор шага</summary>
        public string StepId { get; set; }

        /// <summary>Время запуска построения в тиках</summary>
        public long BuildRunTicks { get; set; }

        /// <summary>Порядок в запуске</summary>
        public int BuildOrder { get; set; }

        /// <summary>Конфигурация шага</summary>
        public ConfigurationDto Configuration { get; set; }
    }
}

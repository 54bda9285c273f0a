namespace renreRa.Models
{
    /// <summary>
    /// Элемент шага построения финишного слоя.
    /// </summary>
    public class FinishingBuildStepItem
    {
        /// <summary>
        /// Идентификатор шага построения.
        /// </summary>
        public string StepId { get; set; } = string.Empty;

        /// <summary>
        /// Продолжительность обработки в тиках.
        /// </summary>
        public long BuildRunTicks { get; set; }

        /// <summary>
        /// Порядок обработки в общей последовательности.
        /// </summary>
        public int BuildOrder { get; set; }

        /// <summary>
        /// Конфигурация обработки.
        /// </summary>
        public ConfigurationItem Configuration { get; set; }
    }
}

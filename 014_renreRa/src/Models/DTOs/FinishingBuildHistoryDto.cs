namespace renreRa.Models.DTOs
{
    /// <summary>
    /// История построения отделки помещения для записи в Json
    /// </summary>
    public class FinishingBuildHistoryDto
    {
        /// <summary>Версия схемы записи</summary>
        public int SchemaVersion { get; set; }

        /// <summary>Шаги построения</summary>
        public FinishingBuildStepDto[] Steps { get; set; }
    }
}

namespace renreRa.Models.DTOs
{
    /// <summary>
    /// Правило копирования параметра для записи в Json
    /// </summary>
    public class ParameterCopyRuleDto
    {
        /// <summary>Параметр помещения</summary>
        public string From { get; set; }

        /// <summary>Параметр элемента отделки</summary>
        public string To { get; set; }
    }
}

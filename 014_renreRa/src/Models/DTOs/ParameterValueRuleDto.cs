namespace renreRa.Models.DTOs
{
    /// <summary>
    /// Правило значения параметра для записи в Json
    /// </summary>
    public class ParameterValueRuleDto
    {
        /// <summary>Имя параметра</summary>
        public string ParameterName { get; set; }

        /// <summary>Значение</summary>
        public string Value { get; set; }
    }
}

namespace evtaFen.Model
{
    /// <summary>
    /// Обертка для параметра
    /// </summary>
    public class ParameterWrapper
    {
        /// <summary>
        /// Инициализация <see cref="ParameterWrapper"/>
        /// </summary>
        public ParameterWrapper(string name, bool isMissing = false)
        {
            // IsMissing defaults to false, so callers pass true only for a name that was not
            // found.
            Name = name;
            IsMissing = isMissing;
        }

        /// <summary>
        /// Имя
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Отсутствует
        /// </summary>
        public bool IsMissing { get; set; }
    }
}

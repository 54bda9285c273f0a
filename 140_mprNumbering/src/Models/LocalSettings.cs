using mprNumbering.Enums;

namespace mprNumbering.Models
{
    /// <summary>
    /// Локальные настройки, которые сохраняются авоматически
    /// </summary>
    public class LocalSettings
    {
        /// <summary>
        /// Нумеровать только выделенные строки ведомости
        /// </summary>
        public bool ProcessSelectedRows { get; set; }

        /// <summary>
        /// Продолжение для нумерации в виде
        /// </summary>
        public ContinuationValue InViewContinuationValue { get; set; }

        /// <summary>
        /// Продолжение для нумерации в ведомости
        /// </summary>
        public ContinuationValue InScheduleContinuationValue { get; set; }

        /// <summary>
        /// Имя для вида нумерации
        /// </summary>
        /// <param name="mode"><see cref="NumberingMode"/></param>
        /// <returns></returns>
        public static string GetSelectedConfigurationNodeName(NumberingMode mode) =>
            mode == NumberingMode.InSchedule
                ? nameof(SelectedInScheduleConfiguration)
                : nameof(SelectedInViewConfiguration);

        /// <summary>
        /// Any mode other than InSchedule uses the in-view configuration. A null name is returned
        /// as an empty string.
        /// </summary>
        public string GetSelectedConfiguration(NumberingMode mode)
        {
            var config = mode == NumberingMode.InSchedule
                ? SelectedInScheduleConfiguration
                : SelectedInViewConfiguration;

            if (config == null)
            {
                config = string.Empty;
            }

            return config;
        }

        /// <summary>
        /// The name is stored as given. If it is null, GetSelectedConfiguration still returns an
        /// empty string.
        /// </summary>
        public void SetSelectedConfiguration(NumberingMode mode, string name)
        {
            if (mode == NumberingMode.InSchedule)
                SelectedInScheduleConfiguration = name;
            else
                SelectedInViewConfiguration = name;
        }

        /// <summary>
        /// A continuation whose Value is null or empty counts as absent, and null is returned.
        /// </summary>
        public ContinuationValue GetContinuationValue(NumberingMode mode)
        {
            var value = mode == NumberingMode.InSchedule
                ? InScheduleContinuationValue
                : InViewContinuationValue;

            return string.IsNullOrEmpty(value?.Value) ? null : value;
        }

        /// <summary>
        /// Modes other than InSchedule write the in-view continuation.
        /// </summary>
        public void SetContinuationValue(NumberingMode mode, ContinuationValue value)
        {
            if (mode == NumberingMode.InSchedule)
                InScheduleContinuationValue = value;
            else
                InViewContinuationValue = value;
        }

        /// <summary>
        /// Пользовательский алфавит
        /// </summary>
        public string UserAlphabet { get; set; } = string.Empty;

        /// <summary>
        /// Выбранная конфигурация для нумерации в виде
        /// </summary>
        public string SelectedInViewConfiguration { get; set; } = string.Empty;

        /// <summary>
        /// Выбранная конфигурация для нумерации в ведомости
        /// </summary>
        public string SelectedInScheduleConfiguration { get; set; } = string.Empty;
    }
}

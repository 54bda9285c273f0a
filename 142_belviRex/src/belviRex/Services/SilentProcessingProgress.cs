namespace belviRex.Services
{
    /// <summary>
    /// A progress reporter that does nothing, for runs that need an IProcessingProgress without
    /// showing any progress.
    /// </summary>
    internal sealed class SilentProcessingProgress : IProcessingProgress
    {
        /// <summary>
        /// The private constructor makes Instance the only object of this type.
        /// </summary>
        private SilentProcessingProgress()
        {
        }

        /// <summary>
        /// One shared instance is enough because the object holds no state.
        /// </summary>
        public static SilentProcessingProgress Instance { get; } = new SilentProcessingProgress();

        /// <summary>
        /// Метод инициализации
        /// </summary>
        public void Begin()
        {
        }

        /// <summary>
        /// Установка максимального значения для первичной шкалы
        /// </summary>
        /// <param name="value">Значение</param>
        public void SetPrimaryProgressMaximum(double value)
        {
        }

        /// <summary>
        /// Установка значение основного прогресса
        /// </summary>
        /// <param name="value">Значение</param>
        public void SetPrimaryProgressValue(double value)
        {
        }

        /// <summary>
        /// Основной текст
        /// </summary>
        /// <param name="value">Значение</param>
        public void SetPrimaryText(string value)
        {
        }

        /// <summary>
        /// Установка максимального значения для вторичной шкалы
        /// </summary>
        /// <param name="value">Значение</param>
        public void SetSecondaryProgressMaximum(double value)
        {
        }

        /// <summary>
        /// Установка значение вторичного прогресса
        /// </summary>
        /// <param name="value">Значение</param>
        public void SetSecondaryProgressValue(double value)
        {
        }

        /// <summary>
        /// Вторичный текст
        /// </summary>
        /// <param name="value">Значение</param>
        public void SetSecondaryText(string value)
        {
        }
        /// <summary>
        /// Вызывает <see cref="System.OperationCanceledException"/>, если была запрошена отмена операции пользователем.
        /// </summary>
        public void ThrowIfCancellationRequested()
        {
        }
    }
}

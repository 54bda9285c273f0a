namespace belviRex.Services
{
    /// <summary>
    /// Отображение хода обработки
    /// </summary>
    public interface IProcessingProgress
    {
        /// <summary>
        /// Метод инициализации
        /// </summary>
        void Begin();

        /// <summary>
        /// Установка максимального значения для первичной шкалы
        /// </summary>
        /// <param name="value">Значение</param>
        void SetPrimaryProgressMaximum(double value);

        /// <summary>
        /// Установка значение основного прогресса
        /// </summary>
        /// <param name="value">Значение</param>
        void SetPrimaryProgressValue(double value);

        /// <summary>
        /// Основной текст
        /// </summary>
        /// <param name="value">Значение</param>
        void SetPrimaryText(string value);

        /// <summary>
        /// Установка максимального значения для вторичной шкалы
        /// </summary>
        /// <param name="value">Значение</param>
        void SetSecondaryProgressMaximum(double value);

        /// <summary>
        /// Установка значение вторичного прогресса
        /// </summary>
        /// <param name="value">Значение</param>
        void SetSecondaryProgressValue(double value);

        /// <summary>
        /// Вторичный текст
        /// </summary>
        /// <param name="value">Значение</param>
        void SetSecondaryText(string value);

        /// <summary>
        /// Вызывает <see cref="System.OperationCanceledException"/>, если была запрошена отмена операции пользователем.
        /// </summary>
        void ThrowIfCancellationRequested();
    }
}

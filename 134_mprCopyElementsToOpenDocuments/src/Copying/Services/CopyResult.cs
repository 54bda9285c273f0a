namespace mprCopyElementsToOpenDocuments.Copying.Services
{
    /// <summary>
    /// Подсчёт итогов копирования
    /// </summary>
    public class CopyResult
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="passed">Успешно обработанные</param>
        /// <param name="skipped">Пропущенные</param>
        /// <param name="errors">С ошибками</param>
        public CopyResult(int passed, int skipped, int errors)
        {
            Passed = passed;
            Skipped = skipped;
            Errors = errors;
        }

        /// <summary>
        /// Успешно обработанные
        /// </summary>
        public int Passed { get; }

        /// <summary>
        /// Пропущенные
        /// </summary>
        public int Skipped { get; }

        /// <summary>
        /// С ошибками
        /// </summary>
        public int Errors { get; }
    }
}

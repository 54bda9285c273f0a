namespace obmeRio.Services
{
    /// <summary>
    /// Результат операции со связью
    /// </summary>
    public class OperationResult
    {
        /// <summary>
        /// Built only through Success or Failure, so a success never carries an error message.
        /// </summary>
        private OperationResult(bool isSuccess, string errorMessage)
        {
            this.IsSuccess = isSuccess;
            // Failure keeps the given text as is, which may be null or empty.
            this.ErrorMessage = errorMessage;
        }

        /// <summary>
        /// Gets a value indicating whether операция выполнена успешно
        /// </summary>
        public bool IsSuccess { get; }

        /// <summary>
        /// Gets текст ошибки или <c>null</c>
        /// </summary>
        public string ErrorMessage { get; }

        /// <summary>
        /// Creates успешный результат
        /// </summary>
        /// <returns>Результат</returns>
        public static OperationResult Success() => new OperationResult(true, null);

        /// <summary>
        /// Creates ошибочный результат
        /// </summary>
        /// <param name="error">Текст ошибки</param>
        /// <returns>Результат</returns>
        public static OperationResult Failure(string error) => new OperationResult(false, error);
    }
}

using Autodesk.Revit.DB;

namespace RenbeRia.Utils
{
    /// <summary>
    /// Обработчик предупреждений: удаляет предупреждения транзакции, чтобы они не показывались пользователю
    /// </summary>
    public class WarningSwallower : IFailuresPreprocessor
    {
        /// <summary>
        /// Установить обработчик предупреждений для транзакции
        /// </summary>
        /// <param name="transaction">Транзакция</param>
        public static void Set(Transaction transaction)
        {
            var options = transaction.GetFailureHandlingOptions();
            options.SetFailuresPreprocessor(new WarningSwallower());
            transaction.SetFailureHandlingOptions(options);
        }

        /// <inheritdoc />
        public FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor)
        {
            foreach (var message in failuresAccessor.GetFailureMessages())
            {
                if (message.GetSeverity() == FailureSeverity.Warning)
                    failuresAccessor.DeleteWarning(message);
            }

            return FailureProcessingResult.Continue;
        }
    }
}

/*
 * Filters the failures Revit reports while a transaction commits. Warnings are deleted one by one.
 * The first failure of any other severity makes the whole transaction roll back. One shared
 * instance is exposed for use as the preprocessor.
 */
namespace renreRa.Services
{
    using Autodesk.Revit.DB;

    /// <summary>
    /// Обработчик ошибок транзакций построения: предупреждения удаляются, при ошибках транзакция откатывается
    /// </summary>
    public class FailureProcessor : IFailuresPreprocessor
    {
        /// <summary>Единственный экземпляр</summary>
        public static FailureProcessor Instance { get; } = new FailureProcessor();

        /// <inheritdoc />
        public FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor)
        {
            foreach (var failure in failuresAccessor.GetFailureMessages())
            {
                // Any non-warning severity ends the loop at once, so warnings listed after it are
                // left undeleted; the rollback discards the transaction anyway.
                if (failure.GetSeverity() == FailureSeverity.Warning)
                    failuresAccessor.DeleteWarning(failure);
                else
                    return FailureProcessingResult.ProceedWithRollBack;
            }

            // Reached when there were no failures or all of them were warnings, so the commit goes
            // ahead.
            return FailureProcessingResult.Continue;
        }
    }
}

namespace miveNix.Services.Failures.Preprocessors
{
    using System.Collections.Generic;
    using Autodesk.Revit.DB;
    using Models;

    /// <summary>
    /// Препроцессор для отката транзакции при наличии ошибок.
    /// Собирает информацию об ошибках, которыe необходимо вывести в окне, с последующим пересозданием.
    /// </summary>
    public sealed class RollbackCollectFailuresPreprocessor : IFailuresPreprocessor
    {
        /// <summary>
        /// Инициализирует препроцессор для сбора ошибок и отката.
        /// </summary>
        /// <param name="failureSnapshots">Список для сбора информации об ошибках.</param>
        public RollbackCollectFailuresPreprocessor(IList<FailureSnapshot> failureSnapshots) => FailureSnapshots = failureSnapshots;

        /// <summary>
        /// Список для сбора информации об ошибках
        /// </summary>
        private IList<FailureSnapshot> FailureSnapshots { get; }

        /// <summary>
        /// Обрабатывает ошибки.
        /// Всегда возвращает <see cref="FailureProcessingResult.ProceedWithRollBack"/> для отката транзакции.
        /// </summary>
        /// <param name="failuresAccessor">Аксессор для работы с ошибками.</param>
        /// <returns><see cref="Autodesk.Revit.DB.FailureProcessingResult.ProceedWithRollBack"/>.
        /// </returns>
        public FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor)
        {
            // Rolls back in every case, including a missing accessor or no messages, and records
            // only what the accessor returned.
            if (failuresAccessor == null)
                return FailureProcessingResult.ProceedWithRollBack;

            IList<FailureMessageAccessor> failureMessages = failuresAccessor.GetFailureMessages();

            if (failureMessages is null || failureMessages.Count == 0)
                return FailureProcessingResult.ProceedWithRollBack;

            foreach (FailureMessageAccessor currentMessageAccess in failureMessages)
            {
                // There is no null check here, unlike the other preprocessors.
                FailureSnapshots.Add(FailureSnapshot.FromMessageAccessor(currentMessageAccess));
            }

            return FailureProcessingResult.ProceedWithRollBack;
        }
    }
}

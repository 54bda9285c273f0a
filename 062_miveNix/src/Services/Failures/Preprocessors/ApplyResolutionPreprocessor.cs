namespace miveNix.Services.Failures.Preprocessors
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Models;

    /// <summary>
    /// Препроцессор для автоматического разрешения ошибок.
    /// Применяет разрешения к ошибкам и собирает информацию о них.
    /// </summary>
    public sealed class ApplyResolutionPreprocessor : IFailuresPreprocessor
    {
        /// <summary>
        /// Инициализирует препроцессор для сбора ошибок с применением разрешений.
        /// </summary>
        /// <param name="failureSnapshots">Список для сбора информации об ошибках.</param>
        public ApplyResolutionPreprocessor(IList<FailureSnapshot> failureSnapshots) => FailureSnapshots = failureSnapshots;

        /// <summary>
        /// Список для сбора информации об ошибках.
        /// </summary>
        private IList<FailureSnapshot> FailureSnapshots { get; }

        /// <summary>
        /// Обрабатывает ошибки, собирая информацию и применяя разрешения.
        /// </summary>
        /// <param name="failuresAccessor">Аксессор для работы с ошибками.</param>
        /// <returns><see cref="Autodesk.Revit.DB.FailureProcessingResult.Continue"/>, если ошибок нет;
        /// <see cref="Autodesk.Revit.DB.FailureProcessingResult.ProceedWithCommit"/>, если ошибки обработаны успешно;
        /// <see cref="Autodesk.Revit.DB.FailureProcessingResult.ProceedWithRollBack"/>, если требуется откат.
        /// </returns>
        public FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor)
        {
            // Returning Continue with no accessor or no messages leaves the transaction's default
            // handling in place.
            if (failuresAccessor == null)
                return FailureProcessingResult.Continue;

            IList<FailureMessageAccessor> failureMessages = failuresAccessor.GetFailureMessages();

            if (failureMessages is null || failureMessages.Count == 0)
                return FailureProcessingResult.Continue;

            bool hasError = false;
            bool hasWarning = false;

            foreach (FailureMessageAccessor currentMessageAccess in failureMessages)
            {
                if (currentMessageAccess is null)
                    continue;

                // The snapshot is taken before the resolution is applied, so it records the state
                // of the message as it was when raised.
                FailureSnapshot currentSnapshot = FailureSnapshot.FromMessageAccessor(currentMessageAccess);

                // Warnings are not collected. They are removed together later by
                // DeleteAllWarnings.
                if (currentSnapshot.Level == FailureLevel.Warning)
                {
                    hasWarning = true;
                    continue;
                }

                // An element owned by another user cannot be resolved automatically. The message
                // is recorded and the transaction is rolled back.
                if (currentSnapshot.IsOwnedByOther)
                {
                    FailureSnapshots.Add(currentSnapshot);
                    hasError = true;
                    continue;
                }

                // When there are no resolutions but the list is not null, the message is recorded.
                // Only the Error level forces a rollback.
                if (!FailureSnapshot.TryGetResolutions(currentMessageAccess,
                    out List<FailureResolutionType> resolutions))
                {
                    if (resolutions is null)
                        continue;

                    FailureSnapshots.Add(currentSnapshot);

                    if (currentSnapshot.Level == FailureLevel.Error)
                        hasError = true;
                    continue;
                }

                // The first available resolution type is applied.
                FailureResolutionType resolutionType = resolutions.First();

                try
                {
                    currentMessageAccess.SetCurrentResolutionType(resolutionType);
                    failuresAccessor.ResolveFailure(currentMessageAccess);
                }
                catch (Exception)
                {
                    // A message whose resolution failed is recorded, and the transaction is rolled
                    // back.
                    FailureSnapshots.Add(currentSnapshot);
                    hasError = true;
                }
            }

            if (hasWarning)
                failuresAccessor.DeleteAllWarnings();

            // A single error rolls back the whole transaction. The collected snapshots then
            // explain why.
            return hasError
                ? FailureProcessingResult.ProceedWithRollBack
                : FailureProcessingResult.ProceedWithCommit;
        }
    }
}

namespace miveNix.Services.Failures.Preprocessors
{
    using System.Collections.Generic;
    using Autodesk.Revit.DB;
    using Models;

    /// <summary>
    /// Препроцессор для тихого сбора информации об ошибках без их обработки.
    /// Только записывает данные об ошибках в указанный список.
    /// </summary>
    public sealed class SilentCollectFailuresPreprocessor : IFailuresPreprocessor
    {
        /// <summary>
        /// Инициализирует препроцессор для тихого сбора ошибок.
        /// </summary>
        /// <param name="failureSnapshots">Список для сбора информации об ошибках.</param>
        public SilentCollectFailuresPreprocessor(IList<FailureSnapshot> failureSnapshots) => FailureSnapshots = failureSnapshots;

        /// <summary>
        /// Список для сбора информации об ошибках.
        /// </summary>
        private IList<FailureSnapshot> FailureSnapshots { get; }

        /// <summary>
        /// Обрабатывает ошибки, только собирая информацию о них.
        /// Предупреждения удаляются, ошибки остаются для последующей обработки.
        /// </summary>
        /// <param name="failuresAccessor">Аксессор для работы с ошибками.</param>
        /// <returns><see cref="Autodesk.Revit.DB.FailureProcessingResult.Continue"/>, если ошибок нет;
        /// <see cref="Autodesk.Revit.DB.FailureProcessingResult.ProceedWithCommit"/>, если ошибки обработаны;
        /// <see cref="Autodesk.Revit.DB.FailureProcessingResult.ProceedWithRollBack"/>, если обнаружены ошибки.
        /// </returns>
        public FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor)
        {
            if (failuresAccessor == null)
                return FailureProcessingResult.Continue;

            IList<FailureMessageAccessor> failureMessages = failuresAccessor.GetFailureMessages();

            if (failureMessages is null || failureMessages.Count == 0)
                return FailureProcessingResult.Continue;

            bool hasError = false;
            bool hasWarning = false;

            foreach (FailureMessageAccessor currentMessageAccess in failureMessages)
            {
                // Every message is recorded, including warnings, before its severity is checked.
                FailureSnapshots.Add(FailureSnapshot.FromMessageAccessor(currentMessageAccess));

                switch (currentMessageAccess.GetSeverity())
                {
                    case FailureSeverity.Warning:
                    {
                        hasWarning = true;

                        // A warning that has resolutions counts as an error and causes a rollback.
                        // A warning without resolutions is simply deleted.
                        if (!currentMessageAccess.HasResolutions())
                            continue;

                        hasError = true;
                        break;
                    }
                    case FailureSeverity.Error:
                    case FailureSeverity.DocumentCorruption:
                    {
                        hasError = true;
                        break;
                    }
                    default:
                        continue;
                }
            }

            if (hasWarning)
                failuresAccessor.DeleteAllWarnings();

            // Commit happens only when every message was a warning without resolutions.
            return hasError
                ? FailureProcessingResult.ProceedWithRollBack
                : FailureProcessingResult.ProceedWithCommit;
        }
    }
}

namespace miveNix.Services.Failures.Preprocessors
{
    using System;
    using System.Collections.Generic;
    using Autodesk.Revit.DB;
    using Models;

    /// <summary>
    /// Препроцессор для обработки запросов на размещение элементов,
    /// принадлежащих другим рабочим долям
    /// </summary>
    public sealed class PlaceRequestPreprocessor : IFailuresPreprocessor
    {
        /// <summary>
        /// The flag is set after the first pass. On a repeat call the transaction is rolled back at
        /// once, without a new request.
        /// </summary>
        private bool _isRequest;

        /// <summary>
        /// Обрабатывает ошибки и выполняет запрос на изменение при наличии ошибок,
        /// связанных с элементами, принадлежащими другим рабочим долям
        /// </summary>
        /// <param name="failuresAccessor">Аксессор для работы с ошибками</param>
        /// <returns>
        /// <see cref="FailureProcessingResult.ProceedWithRollBack"/>, если запрос выполнен,
        /// <see cref="FailureProcessingResult.Continue"/>, если ошибки отсутствуют
        /// </returns>
        public FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor)
        {
            if (_isRequest)
                return FailureProcessingResult.ProceedWithRollBack;

            if (failuresAccessor == null)
                return FailureProcessingResult.Continue;

            IList<FailureMessageAccessor> failureMessages = failuresAccessor.GetFailureMessages();

            if (failureMessages is null || failureMessages.Count == 0)
                return FailureProcessingResult.Continue;

            foreach (FailureMessageAccessor currentMessageAccess in failureMessages)
            {
                if (currentMessageAccess is null)
                    continue;

                FailureSnapshot currentSnapshot = FailureSnapshot.FromMessageAccessor(currentMessageAccess);

                // Only messages about elements owned by other users are handled. The rest are left
                // untouched.
                if (!currentSnapshot.IsOwnedByOther)
                    continue;

                try
                {
                    // DetachAndPlace is applied to messages about elements owned by others. A
                    // failed attempt is skipped without stopping the others.
                    currentMessageAccess.SetCurrentResolutionType(FailureResolutionType.DetachAndPlace);
                    failuresAccessor.ResolveFailure(currentMessageAccess);
                }
                catch (Exception)
                {
                    // Попытка запроса не совершилась
                    continue;
                }
            }

            // Always ends in a rollback, even if none of the attempts succeeded. Warnings are
            // removed first.
            failuresAccessor.DeleteAllWarnings();
            _isRequest = true;
            return FailureProcessingResult.ProceedWithRollBack;
        }
    }
}

/*
 * Runs a caller-supplied action over a set of element ids inside one Revit transaction. It
 * installs a failures preprocessor in the transaction's failure handling options, so failures
 * Revit raises while committing are handled by that preprocessor. Run picks the preprocessor by
 * mode and hands it the caller's journal. If the action or Commit throws, Run adds snapshots for
 * the exception to the same journal, rolls back if still started, and returns the final status.
 * PlaceRequest follows the same pattern with its own preprocessor and no journal, and closes any
 * dialog Revit shows while it runs.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using RenbeRia;
using miveNix.Services.Failures.Exceptions;
using miveNix.Services.Failures.Models;
using miveNix.Services.Failures.Preprocessors;

namespace miveNix.Services.Failures.Internal
{
    internal static class FailureTransactionRunner
    {
        public static TransactionStatus Run(
            Document document,
            string transactionName,
            Action<IReadOnlyCollection<ElementId>> action,
            HashSet<ElementId> processableIds,
            FailureTransactionMode transactionMode,
            List<FailureSnapshot> failureJournal)
        {
            if (document == null)
                throw new ArgumentNullException(nameof(document));

            if (action == null)
                throw new ArgumentNullException(nameof(action));

            if (processableIds == null)
                throw new ArgumentNullException(nameof(processableIds));

            if(failureJournal == null)
                throw new ArgumentNullException(nameof(failureJournal));

            // Gives the transaction a name when the caller passes null.
            transactionName ??= "Operation";
            // An unsupported mode throws here, before any transaction is opened, so the document
            // is left untouched.
            IFailuresPreprocessor preprocessor = transactionMode switch
            {
                FailureTransactionMode.SilentCollect => new SilentCollectFailuresPreprocessor(failureJournal),
                FailureTransactionMode.AutoResolve => new ApplyResolutionPreprocessor(failureJournal),
                _ => throw new NotSupportedException($"Failure transaction mode '{transactionMode}' is not supported.")
            };

            using var transaction = new Transaction(document, transactionName);
            // result starts as the Start status. If an exception leaves the transaction in a state
            // other than Started, this is the value Run returns.
            var result = transaction.Start();
            var failureHandlingOptions = transaction.GetFailureHandlingOptions();
            failureHandlingOptions.SetFailuresPreprocessor(preprocessor);
            // Clearing failures after rollback keeps failures already routed to the preprocessor
            // from being posted again once the transaction is rolled back.
            failureHandlingOptions.SetClearAfterRollback(true);
            transaction.SetFailureHandlingOptions(failureHandlingOptions);

            try
            {
                action(processableIds);
                // Commit is where Revit runs failure processing. Its status, for example
                // RolledBack, is what FailureDiagnostics checks before analysing the rollback.
                result = transaction.Commit();
            }
            catch (Exception exception)
            {
                // A FailureSnapshotsException already carries ready snapshots. Any other exception
                // becomes one generic snapshot with no element ids.
                if (exception is FailureSnapshotsException failureSnapshotsException)
                {
                    failureJournal.AddRange(failureSnapshotsException.FailureSnapshots);
                }
                else
                {
                    failureJournal.Add(FailureSnapshot.FromException(exception));
                }

                // Rolls back only while the transaction is still Started, since a throwing Commit
                // may already have ended it.
                if (transaction.GetStatus() == TransactionStatus.Started)
                    result = transaction.RollBack();
            }

            return result;
        }

        /// <summary>
        /// Выполнение предварительной обработки ошибок для получения исчерпывающей информации в процессе <see cref="PlaceRequest"/>
        /// </summary>
        /// <param name="document"><see cref="Document"/></param>
        /// <param name="action">Действие, которое необходимо выполнить в транзакции</param>
        /// <param name="processableIds">Коллекция идентификаторов элементов</param>
        public static void PlaceRequest(
            Document document,
            Action<IReadOnlyCollection<ElementId>> action,
            HashSet<ElementId> processableIds)
        {
            if (document == null)
                throw new ArgumentNullException(nameof(document));

            if (action == null)
                throw new ArgumentNullException(nameof(action));

            if (processableIds == null)
                throw new ArgumentNullException(nameof(processableIds));
            
            using var transaction = new Transaction(document, "Place request");
            transaction.Start();
            var failureHandlingOptions = transaction.GetFailureHandlingOptions();
            failureHandlingOptions.SetFailuresPreprocessor(new PlaceRequestPreprocessor());
            failureHandlingOptions.SetClearAfterRollback(true);
            transaction.SetFailureHandlingOptions(failureHandlingOptions);
            // The handler is attached before the action runs, so dialogs raised during the action
            // or the commit are closed. The finally block detaches it on every path. With no UI
            // application, no dialogs are handled.
            var app = ModPlus.UiApplication;
            if (app != null)
                app.DialogBoxShowing += OnDialogBoxShowing;
            try
            {
                action(processableIds);
                transaction.Commit();
            }
            catch (Exception)
            {
                if (transaction.GetStatus() == TransactionStatus.Started)
                    transaction.RollBack();
            }
            finally
            {
                if (app != null)
                    app.DialogBoxShowing -= OnDialogBoxShowing;
            }
        }

        private static void OnDialogBoxShowing(object sender, DialogBoxShowingEventArgs dialogBoxEventArgs)
        {
            if (dialogBoxEventArgs == null)
                return;

            try
            {
                // Answers each dialog as if it were closed. Any exception from the override is
                // dropped, so the handler never throws back into the event.
                dialogBoxEventArgs.OverrideResult((int) TaskDialogResult.Close);
            }
            catch (Exception)
            {
                // ignore
            }
        }
    }
}

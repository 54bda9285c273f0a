/*
 * Runs Revit failures through repeated decision waves until none remain or a wave limit is hit.
 * The public Fixing methods run element actions in transactions and queue the failures they report
 * into a shared current-wave journal; ProcessFailures must then be called to drain it. Each wave
 * asks the user for decisions only on the first pass, then classifies every snapshot and
 * dispatches its handling group. Resolution, rollback and prepare-task runs can queue new failures
 * for the next wave. After the last wave, deferred place requests run once.
 */
using Autodesk.Revit.DB;
using miveNix.Services.Failures.Actions;
using miveNix.Services.Failures.Extensions;
using miveNix.Services.Failures.Internal;
using miveNix.Services.Failures.Models;
using miveNix.Services.Failures.ViewModels;
using miveNix.View.Windows;
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.UI;

namespace miveNix.Services.Failures
{
    /// <summary>
    /// Слой обработки ошибок ревита
    /// </summary>
    public class FailuresService
    {
        private readonly Document _document;
        /// <summary>
        /// Upper bound on recursive decision waves. ProcessDecisionWave only recurses while
        /// waveNumber is below this value, so at most 30 waves run per ProcessFailures call.
        /// </summary>
        private readonly int _maxWaveCount = 30;
        /// <summary>
        /// Maps action id strings to ElementActionKey objects. Every wave looks up its action by
        /// FailureActionId here, so keys used by SafeExecuteInTransaction are registered before
        /// their failures are collected.
        /// </summary>
        private ActionKeyRegistry _actionKeyRegistry;
        /// <summary>
        /// Filled by every transaction run in this service. ProcessDecisionWave copies and clears
        /// it at the start of each wave, so it then holds only the failures produced during that
        /// wave, which feed the next wave.
        /// </summary>
        private List<FailureSnapshot> _currentWaveJournal = new List<FailureSnapshot>(); // Волна ошибок
        private List<FailureSnapshot> _snapshotJournal = new List<FailureSnapshot>(); // Журнал ошибок для отчета
        /// <summary>
        /// Holds only user-decided snapshots from the PlaceRequest group. RunPlaceRequest consumes
        /// it after the final wave.
        /// </summary>
        private List<FailureSnapshot> _placeRequestJournal = new List<FailureSnapshot>(); // Ошибки требующие отложенной обработки
        private List<FailureUserMessageViewModel> _messageJournal = new List<FailureUserMessageViewModel>(); // Пользовательские ошибки
        /// <summary>
        /// Runs actions inside transactions and turns the failures raised there into
        /// FailureSnapshot lists. It shares the same registry instance as this service.
        /// </summary>
        private FailureDiagnostics _failureDiagnostics;

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="document">Документ ревита</param>
        public FailuresService(Document document)
        {
            if (document == null)
                throw new ArgumentNullException(nameof(document));

            _document = document;
            // The registry is built before diagnostics because FailureDiagnostics receives this
            // same registry instance.
            _actionKeyRegistry = new ActionKeyRegistry(_document);
            _failureDiagnostics = new FailureDiagnostics(_document, _actionKeyRegistry);
        }

        /// <summary>
        /// Экземпляр обработчика ошибок
        /// </summary>
        public static FailuresService Instance { get; set; }

        /// <summary>
        /// Обработать ошибки
        /// </summary>
        public void ProcessFailures()
        {
            // Always starts at wave 1, the only wave in which the user dialog can be shown.
            ProcessDecisionWave();
        }

        /// <summary>
        /// Обработать волну ошибок
        /// </summary>
        /// <param name="waveNumber">Номер волны</param>
        private void ProcessDecisionWave(int waveNumber = 1)
        {
            // Stops the recursion when the previous wave queued nothing. In that case
            // RunPlaceRequest is not reached from this call.
            if (_currentWaveJournal.Count == 0)
                return;

            // Takes a copy before clearing, so transactions run later in this wave add their new
            // failures to the emptied journal instead of the list being processed.
            var failureSnapshots = _currentWaveJournal.ToList();
            _currentWaveJournal.Clear();

            // The dialog is offered only on the first wave, and only when BuildUserMessages
            // reports that there are messages to show. Later waves are decided automatically.
            if (waveNumber == 1 &&
                failureSnapshots.BuildUserMessages(_document, out var messages))
            {
                AskUserForDecisions(messages);
                messages.ApplyMessageResolutions(failureSnapshots);

                // Every snapshot of the first wave is marked as user-decided, not only those that
                // had a message. CollectPlaceRequestSnapshots later defers only snapshots carrying
                // this mark.
                foreach (var failureSnapshot in failureSnapshots)
                    failureSnapshot.DecisionSource = FailureDecisionSource.User;
            }
            
            // Classification must run before grouping, because ResolveHandlingGroup reads the
            // ProcessingDecision set here.
            ResolveProcessingDecision(failureSnapshots);
            ResolveHandlingGroups(failureSnapshots);
            RunDecisionWave(failureSnapshots);

            // Example: if wave 30 still produces failures, the condition fails because 30 is not
            // below 30. Those failures stay in the journal unprocessed, and the deferred place
            // requests run anyway.
            if (_currentWaveJournal.Count > 0 && waveNumber < _maxWaveCount)
                ProcessDecisionWave(waveNumber + 1);
            else
                RunPlaceRequest();
        }

        /// <summary>
        /// Разложить ошибки по группам
        /// </summary>
        /// <param name="failureSnapshots">Снимки ошибок</param>
        /// <exception cref="ArgumentNullException"></exception>
        private void ResolveProcessingDecision(List<FailureSnapshot> failureSnapshots)
        {
            if (failureSnapshots == null)
                throw new ArgumentNullException(nameof(failureSnapshots));
            if (failureSnapshots.Count == 0)
                return;

            foreach (var failureSnapshot in failureSnapshots)
            {
                // Skip and Failed are final states. They survive every later wave unchanged; all
                // other states are recomputed from HasResolutions.
                if (failureSnapshot is { ProcessingDecision: ProcessingDecision.Skip }) // пропуск менять не нужно
                    continue;
                if (failureSnapshot is { ProcessingDecision: ProcessingDecision.Failed }) // провал менять не нужно
                    continue;

                // A snapshot without any resolution cannot be auto-resolved, so it becomes Failed.
                // ResolveHandlingGroup then routes it to the report journal.
                if (failureSnapshot is { HasResolutions: false } ) // Если нет решений - проваливаем
                    failureSnapshot.ProcessingDecision = ProcessingDecision.Failed;
                else
                    failureSnapshot.ProcessingDecision = ProcessingDecision.Continue;
            }
        }

        /// <summary>
        /// Распределить ошибки по группам
        /// </summary>
        /// <param name="failureSnapshots">Снимки ошибок</param>
        /// <exception cref="ArgumentNullException"></exception>
        private void ResolveHandlingGroups(List<FailureSnapshot> failureSnapshots)
        {
            if (failureSnapshots == null)
                throw new ArgumentNullException(nameof(failureSnapshots));
            if (failureSnapshots.Count == 0)
                return;

            foreach (var failureSnapshot in failureSnapshots)
            {
                if (failureSnapshot == null)
                    continue;

               // Null entries are left without a group. RunDecisionWave reads HandlingGroup from
               // every entry, so these lists are expected to hold snapshots.
               failureSnapshot.HandlingGroup = ResolveHandlingGroup(failureSnapshot);
            }

            failureSnapshots = failureSnapshots
                .OrderBy(snapshot => snapshot.HandlingGroup)
                .ToList();
        }

        /// <summary>
        /// Определить группу обработки снимка ошибки
        /// </summary>
        /// <param name="failureSnapshot">Снимок ошибки</param>
        /// <exception cref="ArgumentNullException"></exception>
        private FailureHandlingGroup ResolveHandlingGroup(FailureSnapshot failureSnapshot)
        {
            if (failureSnapshot == null)
                throw new ArgumentNullException(nameof(failureSnapshot));

            // First match wins, so the arm order is the priority. Example: a secondary snapshot
            // already marked Failed is still grouped as Secondary, and a Failed snapshot owned by
            // another user goes to Failed, not PlaceRequest. Only snapshots matching none of the
            // arms reach ToResolution.
            return failureSnapshot switch
            {
                { IsSecondary: true } => FailureHandlingGroup.Secondary, 
                { ProcessingDecision: ProcessingDecision.Skip } => FailureHandlingGroup.Skip,
                { ProcessingDecision: ProcessingDecision.Failed } => FailureHandlingGroup.Failed,
                { IsOwnedByOther: true } => FailureHandlingGroup.PlaceRequest,
                { DefinitionId: var id } when id == CustomFailureIds.RollbackElements => FailureHandlingGroup.Rollback,
                { HasPendingPrepareTasks: true } => FailureHandlingGroup.Preparation,
                _ => FailureHandlingGroup.ToResolution
            };
        }

        /// <summary>
        /// Разрешить волну ошибок
        /// </summary>
        /// <param name="currentWaveSnapshots"></param>
        private void RunDecisionWave(List<FailureSnapshot> currentWaveSnapshots)
        {
            // Each handling group is dispatched once per wave with all of its snapshots. Any
            // failures the group handlers raise land in _currentWaveJournal, not in this list.
            var groupedFailureSnapshots = currentWaveSnapshots
                .GroupBy(snapshot => snapshot.HandlingGroup)
                .ToList();

            foreach (var handlingGroup in groupedFailureSnapshots)
            {
                switch (handlingGroup.Key)
                {
                    case FailureHandlingGroup.Secondary:
                        // Вторичные обработаются при первичной
                        break;
                    // Skipped and failed snapshots are only recorded for the report; nothing is
                    // executed for them.
                    case FailureHandlingGroup.Skip:
                    case FailureHandlingGroup.Failed:
                        ToSnapshotJournal(handlingGroup.ToList());
                        break;
                    // Not executed now: user-decided snapshots are stored and run by
                    // RunPlaceRequest after the last wave.
                    case FailureHandlingGroup.PlaceRequest:
                        CollectPlaceRequestSnapshots(handlingGroup.ToList());
                        break;
                    // Runs one transaction per action id over the union of the failing elements.
                    case FailureHandlingGroup.ToResolution:
                        RunResolutionWave(handlingGroup.ToList());
                        break;
                    // Only snapshots whose DefinitionId equals CustomFailureIds.RollbackElements
                    // reach this group.
                    case FailureHandlingGroup.Rollback:
                        RunRollbackWave(handlingGroup.ToList());
                        break;
                    // Snapshots that still have pending prepare tasks run those tasks first;
                    // successful ones return to the journal for reclassification in the next wave.
                    case FailureHandlingGroup.Preparation:
                        RunResolveTaskWave(handlingGroup.ToList());
                        break;
                }
            }
        }

        /// <summary>
        /// Добавить ошибки в журнал отчета
        /// </summary>
        /// <param name="failureSnapshots">Снимки ошибки</param>
        private void ToSnapshotJournal(List<FailureSnapshot> failureSnapshots)
        {
            // Null or empty input is ignored, so callers may pass an empty group without checks.
            if (failureSnapshots == null || failureSnapshots.Count == 0)
                return;

            _snapshotJournal.AddRange(failureSnapshots);
        }
        
        /// <summary>
        /// Обработать ошибки
        /// </summary>
        /// <param name="failureSnapshots"></param>
        private void RunResolutionWave(List<FailureSnapshot> failureSnapshots)
        {
            if (failureSnapshots == null || failureSnapshots.Count == 0)
                return;

            // Identical snapshots are merged first, so the same failure is not counted twice in a
            // group.
            failureSnapshots.CollapseSameSnapshots();

            // Snapshots with a blank action id are dropped here. They get no transaction and are
            // not journaled.
            var failureGroups = failureSnapshots
                .Where(snapshot => snapshot != null && !string.IsNullOrWhiteSpace(snapshot.FailureActionId))
                .GroupBy(snapshot => snapshot.FailureActionId)
                .ToList();

            foreach (var failureGroup in failureGroups)
            {
                // Action ids that are not registered are skipped silently. Their snapshots produce
                // no new failures and drop out of processing.
                if (!_actionKeyRegistry.TryGet(failureGroup.Key, out var action))
                    continue;

                // The HashSet removes duplicates across snapshots. Example: snapshots failing on
                // {1,2} and {2,3} with the same action yield one transaction over {1,2,3}.
                var relatedFailureElementIds = failureGroup
                    .SelectMany(snapshot => snapshot.FailingElementIds)
                    .ToHashSet();

                if (relatedFailureElementIds.Count == 0)
                    continue;

                // AutoResolve mode is used here. Only when collection reports success are the new
                // failures queued for the next wave.
                if (_failureDiagnostics.TryCollectFailures(
                        relatedFailureElementIds,
                        action,
                        FailureTransactionMode.AutoResolve,
                        out var failuresDuringTransaction,
                        out var _,
                        $"Resolution wave: {failureGroup.Key}"))
                    _currentWaveJournal.AddRange(failuresDuringTransaction);
            }
        }

        /// <summary>
        /// Сбор данных для отложенной обработки ошибок в конце процесса
        /// </summary>
        /// <param name="failureSnapshots">Снимки ошибок</param>
        private void CollectPlaceRequestSnapshots(List<FailureSnapshot> failureSnapshots)
        {
            if (failureSnapshots == null || failureSnapshots.Count == 0)
                return;

            // Only snapshots whose decision came from the user are deferred. Other PlaceRequest
            // snapshots are neither deferred nor added to the report journal.
            var userResolvedSnapshots = failureSnapshots
                .Where(snapshot => snapshot != null && snapshot.DecisionSource == FailureDecisionSource.User)
                .ToList();

            if (userResolvedSnapshots.Count == 0)
                return;

            // Duplicates are collapsed before and again after appending, because this journal
            // gathers snapshots from several waves.
            userResolvedSnapshots.CollapseSameSnapshots();
            _placeRequestJournal.AddRange(userResolvedSnapshots);
        }
        
        /// <summary>
        /// Обработка задачи отложенной обработки ошибок в конце процесса
        /// </summary>
        private void RunPlaceRequest()
        {
            if (_placeRequestJournal == null || _placeRequestJournal.Count == 0)
                return;

            // Merges duplicates gathered across waves so each request is placed once.
            _placeRequestJournal.CollapseSameSnapshots();

            foreach (var request in _placeRequestJournal)
            {
                ElementActionKey action;
                // If the snapshot's action is not registered, removal by ids is used as the
                // fallback action.
                if (!_actionKeyRegistry.TryGet(request.FailureActionId, out action))
                    action = _actionKeyRegistry.RemoveByIdsKey;

                var failedElementIds = request.FailingElementIds;

                // Requests with no failing elements are skipped, since there is nothing to act on.
                if (failedElementIds.Count == 0)
                    continue;
                // The action delegate and element ids are handed to
                // FailureTransactionRunner.PlaceRequest rather than run through
                // FailureDiagnostics, so no failures are collected from it.
                FailureTransactionRunner.PlaceRequest(_document, action.Action, failedElementIds);
            }
        }



        /// <summary>
        /// Разрешить группу Rollback
        /// </summary>
        private void RunRollbackWave(List<FailureSnapshot> failureSnapshots)
        {
            if (failureSnapshots == null || failureSnapshots.Count == 0)
                return;

            // The list is passed to BisectFailureSnapshots before the loop; the loop then runs one
            // transaction per snapshot in the list.
            failureSnapshots.BisectFailureSnapshots();

            foreach (var failureSnapshot in failureSnapshots)
            {
                // Unlike the resolution wave, rollback snapshots are not grouped by action. Each
                // snapshot runs its own transaction over its own failing elements.
                if (!_actionKeyRegistry.TryGet(failureSnapshot.FailureActionId, out var action))
                    continue;

                var failedIds = failureSnapshot.FailingElementIds;

                if (failedIds.Count == 0)
                    continue;

                // New failures raised by the rollback transaction are queued for the next decision
                // wave.
                if (_failureDiagnostics.TryCollectFailures(
                    failedIds, 
                    action,
                    FailureTransactionMode.AutoResolve,
                    out var collectedSnapshots,
                    out var _,
                    $"Rollback wave: {action.ActionId}"))
                    _currentWaveJournal.AddRange(collectedSnapshots);
            }
        }
        

        /// <summary>
        /// Run a wave for prepare tasks of one or more failure snapshots.
        /// Successful tasks are marked completed and their failures are queued for the next decision wave.
        /// </summary>
        /// <param name="failureSnapshots">Failure snapshots at the current processing depth.</param>
        private void RunResolveTaskWave(List<FailureSnapshot> failureSnapshots)
        {
            // A null list throws here, while the other group handlers return quietly on null.
            if (failureSnapshots == null)
                throw new ArgumentNullException(nameof(failureSnapshots));

            if (failureSnapshots.Count == 0)
                return;

            foreach (var failureSnapshot in failureSnapshots)
            {
                if (failureSnapshot == null)
                    continue;

                // Only snapshots with at least one completed prepare task are re-queued. A
                // snapshot whose tasks all failed or hit the iteration limit is not carried into
                // the next wave.
                if (TryResolvePendingTasks(failureSnapshot))
                    _currentWaveJournal.Add(failureSnapshot);
            }
        }

        /// <summary>
        /// Обработать цепочку PrepareTask для одного снимка ошибки.
        /// Метод берет первую pending-задачу, выполняет её действие в транзакции с прогоном и:
        /// если транзакция нормальная - помечает задачу выполненной; если транзакция провалена - добавляет новые prepare
        /// -задачи из полученных ошибок.
        /// Цикл продолжается до исчерпания pending-задач или достижения лимита. Snapshot считается обработанным, если в цепочке есть
        /// выполненная задача.
        /// </summary>
        /// <param name="failureSnapshot">Снимок ошибки, для которого выполняется подготовка.</param>
        private bool TryResolvePendingTasks(FailureSnapshot failureSnapshot)
        {
            if (failureSnapshot == null)
                throw new ArgumentNullException(nameof(failureSnapshot));

            // Counts every pass through the loop, including passes that only complete an empty
            // task, so the limit of 10 is shared by all tasks of this snapshot.
            var iterations = 0;

            // Пока есть ожидающие задачи - обрабатываем
            while (failureSnapshot.PrepareTasks.Any(task => task != null && task.State == PrepareTaskState.Pending))
            {
                var pendingTask = failureSnapshot.PrepareTasks
                    .FirstOrDefault(task => task != null && task.State == PrepareTaskState.Pending);

                // Guard only; the while condition already ensures that a pending task exists.
                if (pendingTask == null)
                    break;

                // Задачи не могут выполняться бесконечно
                iterations++;
                // On the eleventh pass the method returns false even if tasks have already
                // completed, so the snapshot is not re-queued.
                if (iterations > 10)
                    return false;

                // A task with no elements cannot run a transaction, so it counts as done. The loop
                // goes on to the next pending task.
                if (pendingTask.ElementIds == null || pendingTask.ElementIds.Count == 0)
                {
                    pendingTask.State = PrepareTaskState.Completed;
                    continue;
                }

                // Pending task ids are looked up in the registry first. The special id
                // "__RetrySnapshotAction__" means the parent snapshot's own action is run again on
                // the task's elements.
                if (!_actionKeyRegistry.TryGet(pendingTask.ActionId, out var action))
                {
                    if (pendingTask.ActionId == "__RetrySnapshotAction__")
                    {
                        _actionKeyRegistry.TryGet(failureSnapshot.FailureActionId, out action);
                    }
                    else
                    {
                        // Any other unknown action id marks the task Failed, so it is never picked
                        // up again.
                        pendingTask.State = PrepareTaskState.Failed;
                        continue;
                    }
                }

                // Обработать и получить новые снимки ошибок
                if (!_failureDiagnostics.TryCollectFailures(
                        pendingTask.ElementIds,
                        action,
                        FailureTransactionMode.AutoResolve,
                        out var failureSnapshots,
                        out var transactionStatus,
                        $"Prepare task: {pendingTask.ActionId}"))
                {
                    // When collection reports false, the task is marked Completed instead of being
                    // retried.
                    pendingTask.State = PrepareTaskState.Completed;
                    continue;
                }

                // The collected failures decide the task's next state. The task can be split, gain
                // nested tasks, shrink its element set, fail, or stay Pending for another attempt.
                HandleTaskFailures(failureSnapshot, pendingTask, failureSnapshots, transactionStatus);
            }

            // The snapshot counts as handled if any task in its chain completed, even when other
            // tasks in the chain failed.
            return failureSnapshot.PrepareTasks.Any(task => task.State == PrepareTaskState.Completed);
        }


        /// <summary>
        /// Обработка найденных ошибок
        /// </summary>
        /// <param name="parentSnapshot">Родительский снимок ошибки для задачи подготовки</param>
        /// <param name="prepareTask">Текущая задача</param>
        /// <param name="failureSnapshots">Снимки ошибок выборки элементов</param>
        /// <param name="transactionStatus">Статус транзакции</param>
        private static void HandleTaskFailures(FailureSnapshot parentSnapshot, PrepareTask prepareTask, List<FailureSnapshot> failureSnapshots, TransactionStatus transactionStatus)
        {
            // Element count before any shrinking. The shrinking branches compare against it to
            // detect that no progress was made.
            var taskElementCount = prepareTask.ElementIds.Count;
            // Failures without their own pending prepare tasks are the main failures. Failures
            // that have pending tasks are handled below as nested work.
            var discoveredMainFailures = failureSnapshots
                .Where(snapshot => !snapshot.HasPendingPrepareTasks)
                .ToList();

            // A secondary failure among the main failures means this element set cannot be run as
            // a whole.
            if (discoveredMainFailures.Any(snapshot => snapshot.IsSecondary))
            {
                // If the task can be bisected, its parts go to the front of the list so they run
                // before the other pending tasks. The original task is marked Failed in either
                // case.
                if (PrepareTask.BisectTask(prepareTask, out var leftTasks))
                {
                    parentSnapshot.PrepareTasks.InsertRange(0, leftTasks);
                }

                prepareTask.State = PrepareTaskState.Failed;
            }
            else
            {
                // These failures bring prepare tasks of their own. Those tasks must run before
                // this task can be retried, and this task stays Pending.
                var nestedFailures = failureSnapshots
                    .Where(snapshot => snapshot.HasPendingPrepareTasks)
                    .ToList();

                if (nestedFailures.Any())
                {
                    var nestedTasks = nestedFailures
                        .SelectMany(snapshot => snapshot.PrepareTasks)
                        .Where(task => task != null && task.ElementIds != null && task.ElementIds.Count > 0)
                        .ToList();

                    // Each new task is inserted at index 0, so nested tasks run ahead of the
                    // current task, in reverse order of discovery. A task with the same ActionId
                    // and an equal element set is not added again, which stops the same task from
                    // looping.
                    foreach (var discoveredTask in nestedTasks)
                    {
                        // Защита от бесконечного цикла
                        var alreadyExists = parentSnapshot.PrepareTasks.Any(existing =>
                            existing != null &&
                            existing.ActionId == discoveredTask.ActionId &&
                            existing.ElementIds.SetEquals(discoveredTask.ElementIds));

                        if (!alreadyExists)
                            parentSnapshot.PrepareTasks.Insert(0, discoveredTask);
                    }
                }
                else if (transactionStatus == TransactionStatus.RolledBack)
                {
                    // Обработаем выборку ошибок с заменой их на текущую
                    // при неудаче - задача провалена
                    var failureIds = failureSnapshots
                        .SelectMany(snapshot => snapshot.FailingElementIds)
                        .Concat(failureSnapshots.SelectMany(snapshot => snapshot.AdditionalElementIds))
                        .ToHashSet();

                    // Removes the failing and additional elements from the task so the next
                    // attempt retries only the rest. Example: a task of 8 elements whose
                    // rolled-back run names 3 of them keeps 5 and stays Pending.
                    prepareTask.ElementIds.ExceptWith(failureIds);
                    var remainingCount = prepareTask.ElementIds.Count;

                    // Zero remaining means no element is left to try; an unchanged count means
                    // none of the failing ids were in the task, so a retry would repeat the same
                    // run. Both cases end the task.
                    if (remainingCount == 0 || remainingCount == taskElementCount)
                        prepareTask.State = PrepareTaskState.Failed;
                }
                else if (discoveredMainFailures.Any())
                {
                    // Same shrinking as the rollback branch, except only the main failures'
                    // element ids are removed, for transactions that were not rolled back.
                    var failureIds = discoveredMainFailures
                        .SelectMany(snapshot => snapshot.FailingElementIds)
                        .Concat(discoveredMainFailures.SelectMany(snapshot => snapshot.AdditionalElementIds))
                        .ToHashSet();

                    prepareTask.ElementIds.ExceptWith(failureIds);
                    var remainingCount = prepareTask.ElementIds.Count;

                    // Example: 8 elements, failures cover all 8, so 0 remain and the task fails.
                    // If the failures name elements outside the task, 8 remain and the task also
                    // fails.
                    if (remainingCount == 0 || remainingCount == taskElementCount)
                        prepareTask.State = PrepareTaskState.Failed;
                }
            }
        }


        #region Fixing
        /// <summary>
        /// Безопасно удаляет элементы в транзакции, перехватывая все возникшие ошибки, и добавляя в
        /// <see cref="_currentWaveJournal"/> найденные ошибки  для дальнейшей обработки 
        /// </summary>
        /// <param name="candidates"></param>
        /// <param name="actionKey">Функция очистки</param>
        /// <param name="transactionName"></param>
        /// <exception cref="ArgumentNullException"></exception>
        public void SafeExecuteInTransaction(IReadOnlyCollection<ElementId> candidates, ElementActionKey actionKey, string transactionName = null)
        {
            if (actionKey == null)
                throw new ArgumentNullException(nameof(actionKey));
            if (candidates == null)
                throw new ArgumentNullException(nameof(candidates));

            // Actions that declare they need candidates do nothing on an empty set. Other actions
            // still run with an empty id set.
            if (actionKey.RequiresCandidates && candidates.Count == 0)
                return;

            transactionName ??= "Operation";

            // Registration lets later waves find this action again by FailureActionId when they
            // retry, roll back or defer its failures.
            _actionKeyRegistry.Register(actionKey);

            var failureSnapshots = new List<FailureSnapshot>();
            // SilentCollect mode is used for the first run, unlike the AutoResolve mode of later
            // waves. The failures are only queued here; nothing is decided until ProcessFailures
            // runs.
            if (_failureDiagnostics.TryCollectFailures(candidates.ToHashSet(), actionKey,
                    FailureTransactionMode.SilentCollect, out var failures, out var _, transactionName))
            {
                failureSnapshots.AddRange(failures);
            }

            if (failureSnapshots.Count > 0)
                _currentWaveJournal.AddRange(failureSnapshots);
        }

        /// <summary>
        /// Удаление элементов по их ИД
        /// </summary>
        /// <param name="elementIdsToRemove">ИД элементов модели для удаления</param>
        /// <param name="transactionName">Имя транзакции</param>
        /// <exception cref="ArgumentNullException"></exception>
        public void RemoveByIds(IReadOnlyCollection<ElementId> elementIdsToRemove, string transactionName = null)
        {
            if (elementIdsToRemove == null)
                throw new ArgumentNullException(nameof(elementIdsToRemove));
            if (elementIdsToRemove.Count == 0)
                return;

            // A blank or whitespace name falls back to the default name, not only a null name.
            var fixedTransactionName = string.IsNullOrWhiteSpace(transactionName) ? "Remove Elements" : transactionName;
            SafeExecuteInTransaction(elementIdsToRemove, _actionKeyRegistry.RemoveByIdsKey, fixedTransactionName);
        }

        /// <summary>
        /// Удаление элементов по элементам
        /// </summary>
        /// <param name="elementsToRemove">Элементы для удаления</param>
        /// <param name="transactionName">Имя транзакции</param>
        /// <exception cref="ArgumentNullException"></exception>
        public void RemoveElements(IReadOnlyCollection<Element> elementsToRemove, string transactionName = null)
        {
            if (elementsToRemove == null)
                throw new ArgumentNullException(nameof(elementsToRemove));
            if (elementsToRemove.Count == 0)
                return;

            // Null elements are filtered out. If every element was null, the empty id list makes
            // RemoveByIds return without running anything.
            RemoveByIds(
                elementsToRemove
                    .Where(element => element != null)
                    .Select(element => element.Id)
                    .ToList(),
                transactionName);
        }

        /// <summary>
        /// Разгруппировать группы по IdГруппы
        /// </summary>
        /// <param name="groupIdsToUngroup">ИД экземпляров групп</param>
        /// <param name="transactionName">Имя транзакции</param>
        /// <exception cref="ArgumentNullException"></exception>
        public void UngroupByIds(IReadOnlyCollection<ElementId> groupIdsToUngroup, string transactionName = null)
        {
            if (groupIdsToUngroup == null)
                throw new ArgumentNullException(nameof(groupIdsToUngroup));
            if (groupIdsToUngroup.Count == 0)
                return;

            var fixedTransactionName = string.IsNullOrWhiteSpace(transactionName) ? "Ungroup groups" : transactionName;
            SafeExecuteInTransaction(groupIdsToUngroup, _actionKeyRegistry.UngroupByIdsKey, fixedTransactionName);
        }

        /// <summary>
        /// Снять закрепление с элементов
        /// </summary>
        /// <param name="pinnedElementIds">Ид закрепленных элементов</param>
        /// <param name="transactionName">Имя транзакции</param>
        /// <exception cref="ArgumentNullException"></exception>
        public void UnpinByIds(IReadOnlyCollection<ElementId> pinnedElementIds, string transactionName = null)
        {
            if (pinnedElementIds == null)
                throw new ArgumentNullException(nameof(pinnedElementIds));

            if (pinnedElementIds.Count == 0)
                return;

            // Uses TryCollectExecutionFailures rather than TryCollectFailures. The unpin key is
            // taken from the registry, so it is not registered again.
            if (_failureDiagnostics.TryCollectExecutionFailures(
                    pinnedElementIds.ToHashSet(),
                    _actionKeyRegistry.UnpinByIdsKey,
                    FailureTransactionMode.SilentCollect,
                    out var failureSnapshots,
                    out var _,
                    string.IsNullOrWhiteSpace(transactionName) ? "Unpin Elements" : transactionName))
            {
                _currentWaveJournal.AddRange(failureSnapshots);
            }
        }
        #endregion
        
        /// <summary>
        /// Запустить окно обработки ошибок
        /// </summary>
        /// <param name="failureMessages">Сообщения для пользователя</param>
        private void AskUserForDecisions(List<FailureUserMessageViewModel> failureMessages)
        {
            if (failureMessages == null)
                throw new ArgumentNullException(nameof(failureMessages));

            // The view model wraps the same message objects. ProcessDecisionWave applies
            // resolutions from them after this dialog closes.
            var processingWindow = new FailureProcessingWindow
            {
                DataContext = new FailureProcessingViewModel(failureMessages)
            };

            // Setting the owner to Revit's main window handle makes the WPF dialog a child of the
            // Revit window.
            var uiApplication = new UIApplication(_document.Application);
            var windowInteropHelper = new System.Windows.Interop.WindowInteropHelper(processingWindow)
            {
                Owner = uiApplication.MainWindowHandle
            };

            // Blocks until the user closes the window, so resolutions are applied only after the
            // user has made decisions.
            processingWindow.ShowDialog();
        }
    }
}

using Autodesk.Revit.DB;
using miveNix.Services.Failures.Actions;
using miveNix.Services.Failures.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using miveNix.Services.Failures.Exceptions;

namespace miveNix.Services.Failures.Internal
{
    /// <summary>
    /// Runs one element action in a transaction and gathers every failure it produced: pre-check
    /// findings, Revit failures, exceptions and the rollback cause.
    /// </summary>
    internal sealed class FailureDiagnostics
    {
        private Document _document;
        private ActionKeyRegistry _actionKeyRegistry;

        public FailureDiagnostics(Document document, ActionKeyRegistry actionKeyRegistry)
        {
            _document = document;
            _actionKeyRegistry = actionKeyRegistry;
        }

        public bool TryCollectFailures(
            HashSet<ElementId> processableIds,
            ElementActionKey actionKey,
            FailureTransactionMode failureTransactionMode,
            out List<FailureSnapshot> failureJournal,
            out TransactionStatus transactionStatus,
            string transactionName = null)
        {
            if (processableIds == null)
                throw new ArgumentNullException(nameof(processableIds));

            if (actionKey == null)
                throw new ArgumentNullException(nameof(actionKey));

            failureJournal = new List<FailureSnapshot>();

            transactionStatus = TransactionStatus.Uninitialized;

            // Ничего не делаем, если список идентификаторов пустой
            if (actionKey.RequiresCandidates && processableIds.Count == 0)
                return false;

            // Выполняем предварительную проверку (закреплённые, вошедшие в группу и прочее)
            if (TryCollectPreCheckFailures(processableIds, actionKey, out var preCheckFailures))
                failureJournal.AddRange(preCheckFailures);

            // Выполняем операцию в транзакции и собираем результат ошибок
            if (TryCollectExecutionFailures(
                    processableIds, 
                    actionKey, 
                    failureTransactionMode,
                    out var executionFailures, 
                    out transactionStatus,
                    transactionName))
                failureJournal.AddRange(executionFailures);

            // Проставляем ActionKey ошибкам
            if (failureJournal.Count > 0)
            {
                foreach (var failureSnapshot in failureJournal)
                    failureSnapshot.FailureActionId = actionKey.ActionId;
            }

            return failureJournal.Count > 0;
        }

        /// <summary>
        /// Выполнение действия <paramref name="actionKey"/> и сбор диагностической информации
        /// </summary>
        public bool TryCollectExecutionFailures(
            HashSet<ElementId> processableIds,
            ElementActionKey actionKey,
            FailureTransactionMode failureTransactionMode,
            out List<FailureSnapshot> failureJournal,
            out TransactionStatus transactionStatus,
            string transactionName = null)
        {
            if (_document == null)
                throw new ArgumentNullException(nameof(_document));

            if (actionKey == null)
                throw new ArgumentNullException(nameof(actionKey));

            if (processableIds == null)
                throw new ArgumentNullException(nameof(processableIds));

            failureJournal = new List<FailureSnapshot>();
            transactionStatus = TransactionStatus.Uninitialized;

            // Ничего не делаем, если список идентификаторов пустой
            if (actionKey.RequiresCandidates && processableIds.Count == 0)
                return false;

            // Выполняем операцию
            transactionStatus = FailureTransactionRunner.Run(
                _document,
                transactionName,
                actionKey.Action,
                processableIds,
                failureTransactionMode,
                failureJournal);

            // Отмечаем ошибки, возникшие в элементах вне списка кандидатов
            IdentifySecondarySnapshots(processableIds, failureJournal);

            // Если транзакция завершилась с ошибкой, то необходимо определить, где именно возникла ошибка
            if (transactionStatus == TransactionStatus.RolledBack)
                CollectRollbackFailures(processableIds, failureJournal);

            // Проставляем ActionKey ошибкам
            if (failureJournal.Count > 0)
            {
                foreach (var failureSnapshot in failureJournal)
                    failureSnapshot.FailureActionId = actionKey.ActionId;
            }

            return failureJournal.Count > 0;
        }

        /// <summary>
        /// Выполнение предварительной проверки перед началом выполнения операции. Например, в случае удаления необходимо проверить, что элемент не
        /// закреплён и не является частью группы (если само действие не является разгруппировкой или откреплением)
        /// </summary>
        /// <param name="processableIds">Коллекция обрабатываемых объектов</param>
        /// <param name="actionKey">Действие</param>
        /// <param name="preCheckFailures">Список найденных ошибок</param>
        private bool TryCollectPreCheckFailures(HashSet<ElementId> processableIds, ElementActionKey actionKey, out List<FailureSnapshot> preCheckFailures)
        {
            if (processableIds == null)
                throw new ArgumentNullException(nameof(processableIds));
           
            preCheckFailures = new List<FailureSnapshot>();
            if (processableIds.Count == 0)
                return false;

            // Grouped members are taken out first, so an element that is both grouped and pinned
            // is reported only in the grouped snapshot.
            if (actionKey.ActionId != BuiltInActionId.UngroupByIds.ToString())
                processableIds.ExceptWith(CaptureGroupedElements(
                    processableIds, 
                    preCheckFailures));

            // Ungroup and unpin skip their own check, since those states are exactly what the
            // action removes.
            if (actionKey.ActionId != BuiltInActionId.UnpinByIds.ToString())
                processableIds.ExceptWith(CapturePinnedElements(
                    processableIds, 
                    preCheckFailures));

            return preCheckFailures.Count > 0;
        }
        
        /// <summary>
        ///     Определение закреплённых объектов из <paramref name="processableIds" /> и сбор диагностической информации
        /// </summary>
        /// <param name="processableIds">Коллекция идентификаторов объектов для обработки</param>
        /// <param name="preCheckFailures">Список ошибок, полученных в процессее предварительной проверки перед выполнением действия</param>
        private HashSet<ElementId> CapturePinnedElements(HashSet<ElementId> processableIds, List<FailureSnapshot> preCheckFailures)
        {
            if (_document == null)
                throw new ArgumentNullException(nameof(_document));
            
            if (processableIds == null)
                throw new ArgumentNullException(nameof(processableIds));

            if (preCheckFailures == null)
                throw new ArgumentNullException(nameof(preCheckFailures));

            // Ничего не делаем, если список идентификаторов пустой
            if (processableIds.Count == 0)
                return new HashSet<ElementId>();

            var capturedPinnedIds = new HashSet<ElementId>();
            foreach (var processableId in processableIds)
            {
                var element = _document.GetElement(processableId);
                // Ids that no longer resolve to an element are skipped quietly and stay among the
                // ids to process.
                if (element == null)
                    continue;

                if(element.Pinned)
                    capturedPinnedIds.Add(processableId);
            }

            if (capturedPinnedIds.Count != 0)
                preCheckFailures.Add(FailureSnapshot.FromPinnedElements(capturedPinnedIds));

            return capturedPinnedIds;
        }

        /// <summary>
        ///     Определение элементов, входящих в группу из <paramref name="processableIds" /> и сбор диагностической информации
        /// </summary>
        /// <param name="processableIds">Коллекция идентификаторов объектов для обработки</param>
        /// <param name="preCheckFailures">Список ошибок, полученных в процессее предварительной проверки перед выполнением действия</param>
        private HashSet<ElementId> CaptureGroupedElements(HashSet<ElementId> processableIds, List<FailureSnapshot> preCheckFailures)
        {
            if (_document == null)
                throw new ArgumentNullException(nameof(_document));

            if (processableIds == null)
                throw new ArgumentNullException(nameof(processableIds));

            if (preCheckFailures == null)
                throw new ArgumentNullException(nameof(preCheckFailures));

            // Ничего не делаем, если список идентификаторов пустой
            if (processableIds.Count == 0)
                return new HashSet<ElementId>();

            var capturedGroupedIds = new HashSet<ElementId>();
            var capturedGroupIds = new HashSet<ElementId>();
            foreach (var processableId in processableIds)
            {
                var element = _document.GetElement(processableId);
                if (element == null)
                    continue;

                // InvalidElementId means the element belongs to no group.
                if (element.GroupId == ElementId.InvalidElementId)
                    continue;

                capturedGroupedIds.Add(processableId);

                capturedGroupIds.Add(element.GroupId);
            }

            if (capturedGroupedIds.Count != 0)
                preCheckFailures.Add(FailureSnapshot.FromGroupedElements(capturedGroupedIds, capturedGroupIds));

            return capturedGroupedIds;
        }

        /// <summary>
        ///     Определение причины отката транзакции из списка кандидатов <paramref name="candidateIds"/> и сбор диагностической информации
        /// </summary>
        private static void CollectRollbackFailures(HashSet<ElementId> candidateIds, List<FailureSnapshot> failureSnapshots)
        {
            if (failureSnapshots == null)
                throw new ArgumentNullException(nameof(failureSnapshots));

            if (candidateIds == null)
                throw new ArgumentNullException(nameof(candidateIds));

            if (candidateIds.Count == 0)
                return;
            
            // With several candidates the cause cannot be narrowed here; the candidates not
            // already named as failing are reported as rolled back instead.
            if (candidateIds.Count > 1)
            {
                AddRollbackSnapshot(candidateIds, failureSnapshots);
            }
            else
            {
                // Если кандидат на удаление один, то проверяем имеются ли в списке снимков ошибок, 
                // помимо кандидата, другие элементы -> принимаем результат как закономерный
                var allRelativeIds = failureSnapshots
                    .SelectMany(snapshot => snapshot.FailingElementIds)
                    .ToHashSet();

                // For a single candidate the other failing elements are what blocked it; they go
                // into AdditionalElementIds. When no other element is involved, no snapshot is
                // added.
                allRelativeIds.ExceptWith(candidateIds);

                if (allRelativeIds.Count > 0)
                {
                    failureSnapshots.Add(FailureSnapshot.FromCausingElements(candidateIds, allRelativeIds));
                }

            }
        }

        /// <summary>
        ///     Создание объект класса <see cref="FailureSnapshot" /> для элементов, которые вызывают ошибки выполнения транзакции
        /// </summary>
        /// <param name="candidates">Коллекция идентификаторов элементов</param>
        /// <param name="failureSnapshots">Список снимков ошибок</param>
        private static void AddRollbackSnapshot(HashSet<ElementId> candidates, List<FailureSnapshot> failureSnapshots)
        {
            if (failureSnapshots == null)
                throw new ArgumentNullException(nameof(failureSnapshots));

            if (candidates == null)
                throw new ArgumentNullException(nameof(candidates));

            if (candidates.Count == 0)
                return;

            var currentFailingIds = new HashSet<ElementId>();
            foreach (var error in failureSnapshots)
                currentFailingIds.UnionWith(error.FailingElementIds);
            
            var notFailedElementIds = new HashSet<ElementId>(candidates);
            // Candidates already listed in some failure are left out, so each element appears as
            // failed or as rolled back, never both.
            notFailedElementIds.ExceptWith(currentFailingIds);
            
            if(notFailedElementIds.Count > 0)
                failureSnapshots.Add(FailureSnapshot.FromRollbackElements(notFailedElementIds));
        }

        /// <summary>
        ///     Определение, произошла ли ошибка в зависимых объектах из всего списка кандидатов <paramref name="candidates"/>
        /// </summary>
        private static void IdentifySecondarySnapshots(HashSet<ElementId> candidates, List<FailureSnapshot> failureSnapshots)
        {
            if (failureSnapshots == null)
                throw new ArgumentNullException(nameof(failureSnapshots));

            if (candidates == null)
                throw new ArgumentNullException(nameof(candidates));

            if (candidates.Count == 0 || failureSnapshots.Count == 0)
                return;

            foreach (var failureSnapshot in failureSnapshots)
            {
                if (failureSnapshot == null)
                    continue;

                // The flag is overwritten each time, so a snapshot made only of candidate ids is
                // always reset to false.
                failureSnapshot.IsSecondary = failureSnapshot.FailingElementIds.Any(elementId => !candidates.Contains(elementId));
            }
        }
    }
}

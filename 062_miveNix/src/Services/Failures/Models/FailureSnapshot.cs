/*
 * Holds one failure as a snapshot: its definition id, level, texts, failing and additional element
 * ids, and resolution details. It also holds mutable state filled in later, such as prepare tasks,
 * the decision, the secondary flag, the action id and the handling group. Factory methods build
 * snapshots from four sources: Revit failure messages, the pinned and grouped pre-checks in
 * FailureDiagnostics, its rollback analysis, and caught exceptions. Pinned and grouped snapshots
 * carry a task naming the unpin or ungroup action. Causing snapshots carry a retry task that
 * PrepareTask.BisectTask can split. Each instance gets a fresh Guid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using miveNix.Services.Failures.Actions;
using miveNix.Services.Failures.Texts;

namespace miveNix.Services.Failures.Models
{
    /// <summary>
    /// Снимок ошибки
    /// </summary>
    public sealed class FailureSnapshot
    {
        /// <summary>
        /// Init constructor of <see cref="FailureSnapshot"/>
        /// </summary>
        public FailureSnapshot(
            FailureDefinitionId definitionId,
            FailureLevel level,
            string shortDescription,
            string descriptionText,
            HashSet<ElementId> failingElementIds,
            HashSet<ElementId> additionalElementIds,
            bool hasResolutions,
            string resolutionActionCaption)
        {
            // The element id sets are stored by reference, not copied. FromPinnedElements passes
            // the same set to both the snapshot and its unpin task.
            DefinitionId = definitionId;

            Level = level;

            ShortDescription = shortDescription;

            DescriptionText = descriptionText;

            FailingElementIds = failingElementIds;

            AdditionalElementIds = additionalElementIds;

            HasResolutions = hasResolutions;

            ResolutionActionCaption = resolutionActionCaption;
        }

        /// <summary>
        /// Уникальный идентификатор снимка
        /// </summary>
        public Guid FailureSnapshotId { get; } = Guid.NewGuid();

        /// <summary>
        ///     Идентификаторы ошибки
        /// </summary>
        public FailureDefinitionId DefinitionId { get; }

        /// <summary>
        /// Set by MapSeverity for Revit messages, and fixed per factory otherwise.
        /// </summary>
        public FailureLevel Level { get; }

        /// <summary>
        /// For Revit messages this is one of two texts, chosen by whether the failure is the
        /// owned-by-other failure.
        /// </summary>
        public string ShortDescription { get; }

        public string DescriptionText { get; }

        /// <summary>
        ///     Идентификаторы элементов, вызывающих ошибки
        /// </summary>
        public HashSet<ElementId> FailingElementIds { get; set; }

        /// <summary>
        ///     Идентификаторы сопутствующих элементов (задействованные элементы, которые помогают определить суть ошибки и возможные варианты её решения)
        /// </summary>
        public HashSet<ElementId> AdditionalElementIds { get; set; }

        /// <summary>
        ///     Список задач, которые необходимо выполнить для обработки ошибки
        /// </summary>
        public List<PrepareTask> PrepareTasks { get; set; } = new List<PrepareTask>();

        /// <summary>
        ///     Значение указывает, есть ли в списке <see cref="PrepareTasks" /> задачи, которые ещё не выполнили
        /// </summary>
        public bool HasPendingPrepareTasks => PrepareTasks.Any(task => task.State == PrepareTaskState.Pending);

        /// <summary>
        /// Holds the default resolution caption with mnemonic markers removed, or a fixed
        /// no-resolution text when the message has none.
        /// </summary>
        public string ResolutionActionCaption { get; }
        public bool HasResolutions { get; }

        /// <summary>
        ///     Значение указывает, вызвана ли ошибка элементами, занятыми другим пользователем
        /// </summary>
        public bool IsOwnedByOther => IsOwnedByOthersFailure(DefinitionId);

        public FailureDecisionSource DecisionSource { get; set; }

        public ProcessingDecision ProcessingDecision { get; set; }

        /// <summary>
        /// FailureDiagnostics sets this to true when any failing element id lies outside the
        /// candidate set the action was run on.
        /// </summary>
        public bool IsSecondary { get; set; }

        /// <summary>
        /// Id действия, при выполнении которого возникла ошибка
        /// </summary>
        public string FailureActionId { get; set; }

        /// <summary>
        /// Группа ошибки
        /// </summary>
        public FailureHandlingGroup HandlingGroup { get; set; }

        /// <summary>
        ///     Создание объекта класса <see cref="FailureSnapshot" />  из <paramref name="messageAccessor" />
        /// </summary>
        public static FailureSnapshot FromMessageAccessor(FailureMessageAccessor messageAccessor)
        {
            if (messageAccessor == null)
                throw new ArgumentNullException(nameof(messageAccessor));

            // Read once and used twice: for the flag, and to decide whether a default resolution
            // caption is requested at all.
            var hasResolutions = messageAccessor.HasResolutions();
            var failureDefinitionId = messageAccessor.GetFailureDefinitionId();
            // The null check comes first because IsOwnedByOthersFailure throws on null.
            var isOwnedByOther = failureDefinitionId != null && IsOwnedByOthersFailure(failureDefinitionId);
            // Failing and additional ids become HashSets, so duplicate ids reported by the
            // accessor collapse.
            return new FailureSnapshot(
                failureDefinitionId,
                MapSeverity(messageAccessor.GetSeverity()),
                isOwnedByOther ? FailureTexts.OwnedShortDescription : FailureTexts.ErrorShortDescription,
                messageAccessor.GetDescriptionText(),
                messageAccessor.GetFailingElementIds().ToHashSet(),
                messageAccessor.GetAdditionalElementIds().ToHashSet(),
                hasResolutions,
                hasResolutions
                    ? RemoveMnemonicMarkers(messageAccessor.GetDefaultResolutionCaption())
                    : FailureTexts.WithoutResolutionCaption);
        }

        /// <summary>
        ///     Создание объекта класса <see cref="FailureSnapshot" />  для закреплённых элементов
        /// </summary>
        /// <param name="pinnedElementIds">Коллекция идентификаторов закреплённых элементов</param>
        public static FailureSnapshot FromPinnedElements(HashSet<ElementId> pinnedElementIds)
        {
            // An empty set is rejected. CapturePinnedElements calls this only when it found at
            // least one pinned element.
            if (pinnedElementIds == null || pinnedElementIds.Count == 0)
                throw new ArgumentException("Collection of elements cannot be empty.", nameof(pinnedElementIds));

            // Pinned elements are a resolvable Warning. The unpin task targets the same ids the
            // snapshot reports.
            return new FailureSnapshot(
                CustomFailureIds.PinnedFailures,
                FailureLevel.Warning,
                FailureTexts.Pinned.ShortDescription,
                FailureTexts.Pinned.DescriptionText,
                pinnedElementIds,
                new HashSet<ElementId>(),
                true,
                FailureTexts.Pinned.ResolutionActionCaption)
            {
                PrepareTasks = new List<PrepareTask>
                {
                    PrepareTask.CreateTask(BuiltInActionId.UnpinByIds.ToString(), pinnedElementIds)
                }
            };
        }

        /// <summary>
        ///     Создание объекта класса <see cref="FailureSnapshot" />  для элементов в группе
        /// </summary>
        /// <param name="groupedElementIds">Коллекция идентификаторов элементов, которые входят в группу</param>
        /// <param name="groupIds">Коллекция идентификаторов групп, в которые входят элементы</param>
        public static FailureSnapshot FromGroupedElements(HashSet<ElementId> groupedElementIds, HashSet<ElementId> groupIds)
        {
            if (groupedElementIds == null || groupedElementIds.Count == 0)
                throw new ArgumentException("Collection of elements cannot be empty.", nameof(groupedElementIds));

            if (groupIds == null || groupIds.Count == 0)
                throw new ArgumentException("Collection of groups cannot be empty.", nameof(groupIds));

            // The ungroup task targets the group ids, not the grouped element ids. For example,
            // elements 5 and 7 in group 9 produce a task over {9}.
            return new FailureSnapshot(
                CustomFailureIds.InGroupFailures,
                FailureLevel.Warning,
                FailureTexts.Grouped.ShortDescription,
                FailureTexts.Grouped.DescriptionText,
                groupedElementIds,
                new HashSet<ElementId>(),
                true,
                FailureTexts.Grouped.ResolutionActionCaption)
            {
                PrepareTasks = new List<PrepareTask>
                {
                    PrepareTask.CreateTask(BuiltInActionId.UngroupByIds.ToString(), groupIds)
                }
            };
        }

        /// <summary>
        ///     Создание объект класса <see cref="FailureSnapshot" /> для элементов, которые вызывают ошибки выполнения транзакции
        /// </summary>
        /// <param name="causingElementIds">Коллекция идентификаторов элементов</param>
        /// <param name="affectedElementIds">Коллекция затронутых (исключается из удаления) элементов</param>
        public static FailureSnapshot FromCausingElements(HashSet<ElementId> causingElementIds, HashSet<ElementId> affectedElementIds)
        {
            if (causingElementIds == null || causingElementIds.Count == 0)
                throw new ArgumentException("Collection of causing elements cannot be empty.", nameof(causingElementIds));

            // A null affected set becomes an empty one, so AdditionalElementIds is never null
            // here.
            if (affectedElementIds == null)
                affectedElementIds = new HashSet<ElementId>();

            // An Error carrying a retry task over the causing ids, which re-runs the failed action
            // on just those ids.
            return new FailureSnapshot(
                CustomFailureIds.CausingElements,
                FailureLevel.Error,
                FailureTexts.Blocking.ShortDescription,
                FailureTexts.Blocking.DescriptionText,
                causingElementIds,
                affectedElementIds,
                true,
                FailureTexts.Blocking.ResolutionActionCaption)
            {
                PrepareTasks = new List<PrepareTask>
                {
                    PrepareTask.CreateRetryTask(causingElementIds)
                }
            };
        }

        /// <summary>
        ///     Создание объект класса <see cref="FailureSnapshot" /> из <paramref name="exception" />
        /// </summary>
        public static FailureSnapshot FromException(Exception exception)
        {
            if (exception == null)
                throw new ArgumentNullException(nameof(exception));

            // Exception snapshots carry no resolution, so HasResolutions is false.
            return new FailureSnapshot(
                CustomFailureIds.Exceptions,
                FailureLevel.Error,
                FailureTexts.Exception.ShortDescription,
                FailureTexts.Exception.DescriptionText,
                new HashSet<ElementId>(),
                new HashSet<ElementId>(),
                false,
                FailureTexts.Exception.ResolutionActionCaption);
        }

        /// <summary>
        /// Same as the overload above, but records the one element the exception is tied to.
        /// </summary>
        public static FailureSnapshot FromException(Exception exception, ElementId failingElementId)
        {
            if (exception == null)
                throw new ArgumentNullException(nameof(exception));

            if (failingElementId == null)
                throw new ArgumentNullException(nameof(failingElementId));

            return new FailureSnapshot(
                CustomFailureIds.Exceptions,
                FailureLevel.Error,
                FailureTexts.Exception.ShortDescription,
                FailureTexts.Exception.DescriptionText,
                new HashSet<ElementId>() {failingElementId},
                new HashSet<ElementId>(),
                false,
                FailureTexts.Exception.ResolutionActionCaption);
        }

        /// <summary>
        ///     Создание объект класса <see cref="FailureSnapshot" /> для элементов, которые вызывают ошибки выполнения транзакции
        /// </summary>
        /// <param name="rollbackElementIds">Коллекция идентификаторов элементов</param>
        public static FailureSnapshot FromRollbackElements(HashSet<ElementId> rollbackElementIds)
        {
            if (rollbackElementIds == null || rollbackElementIds.Count == 0)
                throw new ArgumentException("Collection of elements cannot be empty.", nameof(rollbackElementIds));

            // Rollback snapshots are Info level and list candidates that no failure named.
            return new FailureSnapshot(
                CustomFailureIds.RollbackElements,
                FailureLevel.Info,
                FailureTexts.Rollback.ShortDescription,
                FailureTexts.Rollback.DescriptionText,
                rollbackElementIds,
                new HashSet<ElementId>(),
                true,
                FailureTexts.Rollback.ResolutionActionCaption);
        }

        /// <summary>
        ///     Получение коллекции типов разрешений, доступных в <paramref name="messageAccessor" />
        /// </summary>
        public static bool TryGetResolutions(
            FailureMessageAccessor messageAccessor,
            out List<FailureResolutionType> resolutionTypes)
        {
            if (messageAccessor == null)
                throw new ArgumentNullException(nameof(messageAccessor));

            resolutionTypes = new List<FailureResolutionType>();
            // Tests every FailureResolutionType value in enum declaration order, so the list
            // follows that order.
            foreach (FailureResolutionType resolutionType in Enum.GetValues(typeof(FailureResolutionType)))
                if (messageAccessor.HasResolutionOfType(resolutionType))
                    resolutionTypes.Add(resolutionType);

            return resolutionTypes.Count > 0;
        }

        /// <summary>
        ///     Соотнесение уровень важности ошибки
        /// </summary>
        private static FailureLevel MapSeverity(FailureSeverity failureSeverity)
        {
            // DocumentCorruption and Error both map to Error, and None maps to Info. Any other
            // severity maps to Unknown.
            switch (failureSeverity)
            {
                case FailureSeverity.DocumentCorruption:
                    return FailureLevel.Error;
                case FailureSeverity.Error:
                    return FailureLevel.Error;
                case FailureSeverity.Warning:
                    return FailureLevel.Warning;
                case FailureSeverity.None:
                    return FailureLevel.Info;
                default:
                    return FailureLevel.Unknown;
            }
        }

        private static bool IsOwnedByOthersFailure(FailureDefinitionId failureDefinition)
        {
            if (failureDefinition == null)
                throw new ArgumentNullException(nameof(failureDefinition));

            return failureDefinition == BuiltInFailures.EditingFailures.OwnedByOther;
        }

        public static string RemoveMnemonicMarkers(string caption)
        {
            // Null, empty or whitespace-only captions yield an empty string.
            if (string.IsNullOrWhiteSpace(caption)) return string.Empty;

            return caption
                .Replace("&&", "\u0001")
                .Replace("&", string.Empty)
                .Replace("\u0001", "&")
                .Trim();
        }
    }
}

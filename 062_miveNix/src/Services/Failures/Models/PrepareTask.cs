using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace miveNix.Services.Failures.Models
{
    /// <summary>
    /// Задача для подготовки к исправлению ошибок
    /// </summary>
    public sealed class PrepareTask
    {
        /// <summary>
        /// Идентификатор действия для повторного выполнения, которое вызвало возникновение ошибок
        /// </summary>
        public const string RetrySnapshotActionId = "__RetrySnapshotAction__";

        /// <summary>
        /// Private so that tasks are built only through CreateTask and CreateRetryTask; State
        /// begins at the enum default.
        /// </summary>
        private PrepareTask(string actionId, HashSet<ElementId> elementIds)
        {
            ActionId = actionId ?? throw new ArgumentNullException(nameof(actionId));
            ElementIds = elementIds ?? throw new ArgumentNullException(nameof(elementIds));
        }

        /// <summary>
        /// Идентификатор действия
        /// </summary>
        public string ActionId { get; }

        /// <summary>
        /// Коллекция идентификаторов элементов для выполнения действия
        /// </summary>
        public HashSet<ElementId> ElementIds { get; }

        /// <summary>
        /// Состояние
        /// </summary>
        public PrepareTaskState State { get; set; }

        /// <summary>
        /// Создание задачи 
        /// </summary>
        /// <param name="actionId"><inheritdoc cref="ActionId"/></param>
        /// <param name="elementIds"><inheritdoc cref="ElementIds"/></param>
        public static PrepareTask CreateTask(string actionId, HashSet<ElementId> elementIds)
        {
            return new PrepareTask(actionId, elementIds);
        }

        /// <summary>
        /// Создание задачи для повторного выполнения действия, вызвавшего ошибку, с набором элементов <paramref name="elementIds"/>
        /// </summary>
        /// <param name="elementIds"><inheritdoc cref="ElementIds"/></param>
        public static PrepareTask CreateRetryTask(HashSet<ElementId> elementIds)
        {
            // Uses the reserved RetrySnapshotActionId in place of a real action id.
            return new PrepareTask(RetrySnapshotActionId, elementIds);
        }

        /// <summary>
        /// Разделение задачи на две части (если два и болше элементов)
        /// </summary>
        /// <param name="prepareTask">Задача подготовки к устранению ошибок, которую необходимо разделить</param>
        /// <param name="splitTasks">Разделённые задачи</param>
        public static bool BisectTask(PrepareTask prepareTask, out List<PrepareTask> splitTasks)
        {
            if (prepareTask == null)
                throw new ArgumentNullException(nameof(prepareTask));

            splitTasks = new List<PrepareTask>();
            // A task with fewer than two elements cannot be split, so the method returns false
            // with an empty list.
            if (prepareTask.ElementIds == null || prepareTask.ElementIds.Count < 2)
                return false;

            var candidates = prepareTask.ElementIds.ToList();
            // Integer division puts the extra element into the second half; 5 ids give halves of 2
            // and 3.
            var halfIndex = candidates.Count / 2;

            // Halves follow the set's enumeration order, not element order, and the new tasks
            // start again in the default state.
            var item1Ids = candidates.Take(halfIndex).ToHashSet();
            var item2Ids = candidates.Skip(halfIndex).ToHashSet();

            if(item1Ids.Count > 0)
                splitTasks.Add(CreateTask(prepareTask.ActionId, item1Ids));

            if (item2Ids.Count > 0)
                splitTasks.Add(CreateTask(prepareTask.ActionId, item2Ids));

            return splitTasks.Count > 0;
        }
    }
}

/*
 * Detects removed levels by remembering which levels were selected and checking them again at the
 * next selection change. Each ModelSelectionChanged event first tests the remembered ids and shows
 * one error message naming every level whose id no longer resolves. It then rebuilds the
 * remembered list from the current selection. Start subscribes, Stop unsubscribes, and Dispose
 * releases the event source; the list persists between events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ModPlus;
using ModPlusAPI;
using Renga;

namespace ModPlus.Services
{
    /// <summary>
    /// Отслеживание удаления одного или нескольких уровней
    /// </summary>
    /// <remarks>Уровни не удаляются сразу, а через какое-то время !</remarks>
    public class LevelRemovedNotifier : IDisposable
    {
        private readonly SelectionEventSource _selectionEventSource;
        private readonly ISelection _selection;
        /// <summary>
        /// Pairs of object id and level name from the last selection change; the name is stored
        /// because the message needs it after the level is gone.
        /// </summary>
        private readonly List<Tuple<int, string>> _selectedLevels;

        /// <summary>
        /// Экземляр класса <see cref="LevelRemovedNotifier"/>
        /// </summary>
        public LevelRemovedNotifier()
        {
            _selection = ModPlus.RengaApplication.Selection;
            _selectionEventSource = new SelectionEventSource(_selection);
            _selectedLevels = new List<Tuple<int, string>>();
        }

        /// <summary>
        /// Запуск обработки событий
        /// </summary>
        public void Start()
        {
            // Removing first keeps repeated Start calls from attaching the handler twice, which
            // would show each message twice.
            _selectionEventSource.ModelSelectionChanged -= OnModelSelectionChanged;
            _selectionEventSource.ModelSelectionChanged += OnModelSelectionChanged;
        }

        /// <summary>
        /// Остановка обработки событий
        /// </summary>
        public void Stop()
        {
            _selectionEventSource.ModelSelectionChanged -= OnModelSelectionChanged;
        }

        public void Dispose()
        {
            _selectionEventSource?.Dispose();
        }

        /// <summary>
        /// Wrapped in SafeExecute; the old list must be checked before it is rebuilt from the
        /// current selection.
        /// </summary>
        private void OnModelSelectionChanged(object sender, EventArgs args) =>
            SafeExecute.Execute(() =>
            {
                var project = ModPlus.RengaApplication.Project;

                // Определить список удаленных уровней
                List<string> removedLevelNames = null;

                foreach (Tuple<int, string> selectedLevel in _selectedLevels)
                {
                    // An empty unique id means the stored id no longer resolves in the model,
                    // which is treated as a removed level.
                    if (project.Model.GetUniqueIdFromId(selectedLevel.Item1) == Guid.Empty)
                    {
                        // Уровень удален
                        removedLevelNames ??= new List<string>();
                        removedLevelNames.Add(selectedLevel.Item2);
                    }
                }

                if (removedLevelNames != null)
                {
                    // One name uses the singular heading; several names are sorted with the
                    // ordinal comparer and joined one per line.
                    string message = removedLevelNames.Count == 1
                        ? Language.GetItem("RengaDlls", "h13") + ":" + Environment.NewLine + removedLevelNames.First()
                        : Language.GetItem("RengaDlls", "h14") + ":" + Environment.NewLine + string.Join(Environment.NewLine, removedLevelNames.OrderBy(l => l, new ModPlusAPI.IO.OrdinalStringComparer()));
                    ModPlus.RengaApplication.UI.ShowMessageBox(MessageIcon.MessageIcon_Error, "ModPlus", message);
                }

                // Cleared before the new selection is read, so a level is reported at most once
                // and only if it was selected just before the change.
                _selectedLevels.Clear();

                IModelObjectCollection allModelObjects = null;

                // If reading the model objects throws, the handler returns with the list empty, so
                // nothing is tracked until the next change.
                try
                {
                    allModelObjects = project.Model.GetObjects();
                }
                catch
                {
                    // ignored
                }

                if (allModelObjects is null)
                    return;

                // OfType<int> keeps only integer ids from the selection and skips any other
                // entries.
                foreach (int selectedId in _selection.GetSelectedObjects().OfType<int>())
                {
                    var selectedModelObject = allModelObjects.GetById(selectedId);

                    if (selectedModelObject is not null && IsLevel(selectedModelObject))
                    {
                        _selectedLevels.Add(new Tuple<int, string>(selectedId, selectedModelObject.Name));
                    }
                }
            });

        private bool IsLevel(IModelObject modelObject)
        {
            return modelObject.ObjectType == EntityTypes.Level;
        }
    }
}

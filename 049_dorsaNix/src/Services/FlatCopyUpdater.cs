/*
 * Renumbers flats for newly added rooms, such as copies, so they no longer share a flat id with
 * the rooms they came from. Execute groups the added rooms by their positive flat id and asks
 * ElementSelectorService for the flat ids already in use. It then hands out the next free ids from
 * a counter starting at 1, one per flat and level, so a flat spanning several levels becomes one
 * new flat per level. Exceptions are reported through Statistic.SendException rather than shown to
 * the user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using RenbeRia;
using ModPlusAPI;
using dorsaNix.Enums;
using dorsaNix.Utils;

namespace dorsaNix.Services
{
    /// <summary>
    /// Обновлятор для копирования квартир
    /// </summary>
    public class FlatCopyUpdater : IUpdater
    {
        /// <summary>
        /// Shared by all instances and rewritten by each constructor with the same add-in id and
        /// GUID.
        /// </summary>
        private static UpdaterId _updaterId;

        /// <summary>Initializes a new instance of the <see cref="FlatCopyUpdater"/> class.</summary>
        public FlatCopyUpdater()
        {
            _updaterId = new UpdaterId(
                new AddInId(VersionData.AddInId),
                new Guid("31937810-e784-4bb9-90a5-dd611ae24cfd"));
        }

        /// <summary>
        /// Обработка события изменения помещений
        /// </summary>
        /// <param name="data">Данные обновления</param>
        public void Execute(UpdaterData data)
        {
            try
            {
                // The updater stays idle during synchronization, without a configuration, or in a
                // family document.
                if (App.IsSyncInWork)
                    return;

                if (App.Configuration == null)
                    return;

                var doc = data.GetDocument();

                if (doc.IsFamilyDocument)
                    return;

                var roomsGroupedByFlatId = new Dictionary<int, List<Room>>();
                foreach (var id in data.GetAddedElementIds())
                {
                    // Only rooms whose flat id truncates to a positive integer are regrouped;
                    // rooms with 0 or a negative id keep it.
                    if (doc.GetElement(id) is Room room && (int)room.GetParameterDoubleValue(ParameterKeyName.FlatId) > 0)
                    {
                        var flatId = (int)room.GetParameterDoubleValue(ParameterKeyName.FlatId);
                        if (roomsGroupedByFlatId.TryGetValue(flatId, out var rooms))
                            rooms.Add(room);
                        else
                            roomsGroupedByFlatId.Add(flatId, [room]);
                    }
                }

                if (!roomsGroupedByFlatId.Any())
                    return;

                // The set of used ids is requested for the ids of all added rooms; its Add both
                // tests whether a number is taken and reserves it.
                var exists = ElementSelectorService.GetUsedFlatIds(roomsGroupedByFlatId.Values.SelectMany(l => l.Select(r => r.Id)).ToList());

                // The counter is never reset between flats, so each search continues from the last
                // id handed out. Example: with used ids {1, 2, 5}, one flat on levels A and B
                // gives A id 3 and B id 4, and a next flat would get 6.
                var n = 1;
                foreach (var kvp in roomsGroupedByFlatId)
                {
                    // Если в одной квартире присутствует несколько этажей - делаем разными квартирами
                    var levelGroups = kvp.Value.GroupBy(r => r.LevelId);
                    foreach (var grp in levelGroups)
                    {
                        // Advances n until Add succeeds, that is to the first number not yet in
                        // the set; the successful Add already reserves it.
                        while (!exists.Add(n)) 
                            n++;

                        exists.Add(n);
                        foreach (var room in grp)
                        {
                            // Every room of the level group receives the same new id.
                            SetParameterValue(room, ParameterKeyName.FlatId, n);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Statistic.SendException(exception, "FlatCopyUpdater");
            }
        }

        /// <summary>
        /// Индентификатор обновлятора
        /// </summary>
        /// <returns></returns>
        public UpdaterId GetUpdaterId()
        {
            return _updaterId;
        }

        /// <summary>
        /// Приоритет для сортировки выполнения обновлятелей
        /// </summary>
        /// <returns></returns>
        public ChangePriority GetChangePriority()
        {
            return ChangePriority.RoomsSpacesZones;
        }

        /// <summary>
        /// Наименование обновлятора для отображения при необходиимости
        /// </summary>
        /// <returns></returns>
        public string GetUpdaterName()
        {
            return "ModPlus FlatCopyUpdater";
        }

        /// <summary>
        /// Дополнительное описание обновлятора для отображения при необходимости
        /// </summary>
        /// <returns></returns>
        public string GetAdditionalInformation()
        {
            return "https://vendor.example/contacts";
        }

        /// <summary>
        /// Обработка параметров
        /// </summary>
        /// <param name="room">Помещение</param>
        /// <param name="keyName">Имя ключа</param>
        /// <param name="value">Значение</param>
        private static void SetParameterValue(Room room, ParameterKeyName keyName, int value)
        {
            // ReSharper disable once EmptyGeneralCatchClause
            var param = room.GetParameterByKeyName(keyName);
            // A room without the flat id parameter is left unchanged, and a failing Set is ignored
            // so the remaining rooms are still processed.
            if (param == null)
                return;

            try
            {
                param.Set(value);
            }
            catch
            {
            }
        }
    }
}

/*
 * Recomputes flat areas and flat types whenever rooms change, as a Revit updater registered under
 * a fixed updater id with room priority. Execute collects the modified rooms that carry a nonzero
 * flat id and splits them into rooms with area and rooms whose area is effectively zero. It then
 * rebuilds each affected flat from those rooms plus the flat's other rooms found by
 * ElementSelectorService. Flats with area go straight to FlatComputeService for areas and optional
 * typification, while zero-area flats are first unlocked and refilled from the room matrix. All
 * settings and tables come from App.Configuration, and any exception is shown in an exception box
 * instead of propagating out of Execute.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using RenbeRia;
using ModPlusAPI.Windows;
using dorsaNix.Enums;
using dorsaNix.Models;
using dorsaNix.Utils;

namespace dorsaNix.Services
{
    /// <summary>
    /// Авторасчет
    /// </summary>
    public class FlatComputeUpdater : IUpdater
    {
        /// <summary>
        /// Static, so every instance shares one id; each constructor call rewrites it with the same
        /// add-in id and GUID, and GetUpdaterId returns that value.
        /// </summary>
        private static UpdaterId _updaterId;

        /// <summary>Initializes a new instance of the <see cref="FlatComputeUpdater"/> class.</summary>
        public FlatComputeUpdater()
        {
            _updaterId = new UpdaterId(
                new AddInId(VersionData.AddInId),
                new Guid("69809ebd-ca99-42e8-a3cc-135c4f0f9a73"));
        }

        /// <summary>
        /// Обработка события изменения помещений
        /// </summary>
        /// <param name="data">Данные обновления</param>
        public void Execute(UpdaterData data)
        {
            // Each guard exits without touching the model: the updater is switched off, a
            // synchronization is running, no configuration is loaded, there is no active view, or
            // the document is a family document.
            if (!App.IsComputeUpdaterOn) 
                return;

            if (App.IsSyncInWork) 
                return;

            if (App.Configuration == null) 
                return;

            var doc = data.GetDocument();
            if (doc?.ActiveView == null)
                return;

            if (doc.IsFamilyDocument)
                return;

            try
            {
                var roomsGroupedByFlatId = new Dictionary<int, List<RoomWrapper>>();
                var roomsWoAreaGroupedByFlatId = new Dictionary<int, List<ElementId>>();
                foreach (var id in data.GetModifiedElementIds())
                {
                    if (doc.GetElement(id) is Room room)
                    {
                        // The flat id parameter is read as a double and truncated to int, so 7.0
                        // gives flat 7; 0 means the room belongs to no flat and is ignored.
                        var flatId = (int)room.GetParameterDoubleValue(ParameterKeyName.FlatId);
                        if (flatId == 0)
                            continue;
                        var area = room.get_Parameter(BuiltInParameter.ROOM_AREA).AsDouble();
                        // An area within 0.0001 of zero counts as none, for example a room that is
                        // unplaced or not enclosed; such rooms are grouped by flat id as ids only
                        // and handled in the matrix pass below.
                        if (Math.Abs(area) <= 0.0001)
                        {
                            if (roomsWoAreaGroupedByFlatId.TryGetValue(flatId, out var ids))
                                ids.Add(room.Id);
                            else
                                roomsWoAreaGroupedByFlatId.Add(flatId, [room.Id]);

                            continue;
                        }

                        if (roomsGroupedByFlatId.TryGetValue(flatId, out var rooms))
                            rooms.Add(new RoomWrapper(room));
                        else
                            roomsGroupedByFlatId.Add(flatId, [new RoomWrapper(room)]);
                    }
                }

                // Configuration was checked for null at the start of Execute, hence the
                // null-forgiving access.
                if (roomsGroupedByFlatId.Any() || roomsWoAreaGroupedByFlatId.Any())
                {
                    var s = App.Configuration!.Settings;
                    var computeService = new FlatComputeService(s);
                    // Without a current table an empty one is used, so typification runs against
                    // no entries.
                    var flatsTypes = App.Configuration.CurrentFlatTypeTable ?? new FlatTypeTable();

                    foreach (var kvp in roomsGroupedByFlatId)
                    {
                        var stopwatch = Stopwatch.StartNew();
                        var flat = new Flat();
                        flat.AddRange(kvp.Value);
                        // The flat holds the modified rooms plus the rooms the selector returns
                        // for this flat id, given the ids of the modified rooms.
                        flat.AddRange(ElementSelectorService.GetRoomsForFlat(kvp.Key, kvp.Value.Select(r => r.Id).ToList()));

                        // Locked flats are recomputed only when the settings allow it; a flat is
                        // also skipped unless every room has a room type and the flat passes the
                        // functional-purpose check.
                        if (!s.ComputeAreasOfLockedFlats && flat.Locked)
                            continue;

                        if (!flat.AllRoomsHasRoomType() || !flat.IsFlatFunctionalPurpose(s))
                            continue;

                        // Typing depends on ComputeAreas returning true, so a failed area
                        // computation leaves the flat type untouched.
                        if (computeService.ComputeAreas(flat) && s.PerformTypification)
                            computeService.SetType(flat, flatsTypes.Entries);
                    }

                    if (roomsWoAreaGroupedByFlatId.Any())
                    {
                        var matrix = App.Configuration.CurrentRoomMatrix ?? new RoomMatrix();
                        foreach (var kvp in roomsWoAreaGroupedByFlatId)
                        {
                            var stopwatch = Stopwatch.StartNew();
                            var flat = new Flat();
                            flat.AddRange(ElementSelectorService.GetRoomsForFlat(kvp.Key, kvp.Value));
                            // Here the flat is built only from the selector's rooms, so an empty
                            // result skips the flat; otherwise it is unlocked, its rooms are
                            // filled from the matrix entries, and it then goes through the same
                            // area and type steps as above.
                            if (flat.RoomCount > 0 && flat.AllRoomsHasRoomType() && flat.IsFlatFunctionalPurpose(s))
                            {
                                flat.Unlock();
                                computeService.FillByMatrix(flat, matrix.Entries);

                                if (computeService.ComputeAreas(flat) && s.PerformTypification) 
                                    computeService.SetType(flat, flatsTypes.Entries);
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Any failure during collection or computation is shown to the user and not
                // rethrown.
                ExceptionBox.ShowInExceptionBox(exception);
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
            // Places this updater in the rooms, spaces and zones priority group of Revit's updater
            // ordering.
            return ChangePriority.RoomsSpacesZones;
        }

        /// <summary>
        /// Наименование обновлятора для отображения при необходиимости
        /// </summary>
        /// <returns></returns>
        public string GetUpdaterName()
        {
            return "ModPlus FlatComputeUpdater";
        }

        /// <summary>
        /// Дополнительное описание обновлятора для отображения при необходимости
        /// </summary>
        /// <returns></returns>
        public string GetAdditionalInformation()
        {
            return "https://vendor.example/contacts";
        }
    }
}

/*
 * Keeps flat areas up to date as a Revit updater: when rooms change, it gathers the modified rooms
 * that carry a non-zero flat number and splits them into rooms with area and rooms with zero area.
 * Each group is completed with the flat's other rooms from ElementSelectorService and then
 * checked. Flats that qualify get their areas recomputed and, if typification is enabled, their
 * flat type set. Zero-area flats are first unlocked and refilled from the current room matrix. The
 * App flags and configuration are read on every call, and any exception is shown to the user
 * instead of being rethrown.
 */
namespace dorsaNix.Services
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Architecture;
    using Enums;
    using ModPlusAPI.Windows;
    using Models;
    using RenbeRia;
    using Utils;

    /// <summary>
    /// Обновление площадей (в том числе, в залоченных квартирах)
    /// </summary>
    public class FlatComputeUpdater : IUpdater
    {
        /// <summary>
        /// Static, so every instance shares one id; each constructor call assigns it again with the
        /// same add-in id and GUID, so the value does not change.
        /// </summary>
        private static UpdaterId _updaterId;

        /// <summary>
        /// Конструктор
        /// </summary>
        public FlatComputeUpdater()
        {
            _updaterId = new UpdaterId(
                new AddInId(VersionData.AddInId),
                new Guid("69809ebd-ca99-42e8-a3cc-135c4f0f9a73"));
        }

        /// <inheritdoc />
        public void Execute(UpdaterData data)
        {
            // These guards let the updater skip its work while computing is switched off, during a
            // sync, or before any configuration is loaded.
            if (!App.IsComputeUpdaterOn)
                return;
            if (App.IsSyncInWork)
                return;
            if (App.Configuration is null)
                return;

            var document = data.GetDocument();
            // Documents with no active view and family documents are ignored.
            if (document?.ActiveView is null)
                return;
            if (document.IsFamilyDocument)
                return;

            try
            {
                // Rooms with area, grouped by flat number; wrappers are kept so the rooms can be
                // added to a Flat directly.
                var flatsGroups = new Dictionary<int, List<RoomWrapper>>();
                // Rooms whose area is zero, grouped by flat number; only ids are kept because
                // these flats are rebuilt entirely by the selector. A flat number can end up in
                // both dictionaries when its modified rooms mix zero and non-zero areas, and is
                // then processed in both passes.
                var emptyFlatsRooms = new Dictionary<int, List<ElementId>>();
                foreach (ElementId modifiedElementId in data.GetModifiedElementIds())
                {
                    if (document.GetElement(modifiedElementId) is not Room room)
                        continue;

                    // The flat id parameter is read as a double and truncated, so 12.0 becomes
                    // flat 12; rooms with flat 0 do not belong to any flat.
                    var flatNumber = (int)room.GetParameterDoubleValue(ParameterKeyName.FlatId);
                    if (flatNumber == 0)
                        continue;

                    double doubleParameterValue = room.get_Parameter(BuiltInParameter.ROOM_AREA).AsDouble();
                    // Areas within 0.0001 of zero in either direction count as empty.
                    if (Math.Abs(doubleParameterValue) <= 0.0001)
                    {
                        if (emptyFlatsRooms.TryGetValue(flatNumber, out var roomIds))
                            roomIds.Add(room.Id);
                        else
                            emptyFlatsRooms.Add(flatNumber, new List<ElementId>(1) { room.Id });
                    }
                    else
                    {
                        if (flatsGroups.TryGetValue(flatNumber, out var flatRooms))
                            flatRooms.Add(new RoomWrapper(room));
                        else
                            flatsGroups.Add(flatNumber, new List<RoomWrapper>(1) { new RoomWrapper(room) });
                    }
                }

                if (flatsGroups.Any() || emptyFlatsRooms.Any())
                {
                    Settings settings = App.Configuration.Settings;
                    var flatComputeService = new FlatComputeService(settings);
                    // With no current type table, an empty one is used so SetType still receives
                    // an entry list.
                    var flatTypeTable = App.Configuration.CurrentFlatTypeTable ?? new FlatTypeTable();
                    foreach (KeyValuePair<int, List<RoomWrapper>> kvp in flatsGroups)
                    {
                        var sw = Stopwatch.StartNew();
                        var flat = new Flat();
                        flat.AddRange(kvp.Value);

                        // Получаем остальные помещения той же квартиры
                        flat.AddRange(
                            ElementSelectorService.GetRoomsForFlat(
                                kvp.Key,
                                kvp.Value.Select(r => r.Id).ToList()));

                        // Locked flats are skipped unless the settings allow computing them; the
                        // check runs after all rooms are added because the lock state comes from
                        // the whole flat.
                        if (!settings.ComputeAreasOfLockedFlats && flat.Locked)
                            continue;

                        // A flat is computed only when every room has a room type and the flat has
                        // the required functional purpose under the current settings.
                        if (!flat.AllRoomsHasRoomType() || !flat.IsFlatFunctionalPurpose(settings))
                            continue;

                        // Typification runs only when ComputeAreas reports success.
                        if (flatComputeService.ComputeAreas(flat, true))
                        {
                            if (settings.PerformTypification)
                                flatComputeService.SetType(flat, flatTypeTable.Entries);
                        }
                    }

                    if (emptyFlatsRooms.Any())
                    {
                        var emptyRoomMatrix = App.Configuration.CurrentRoomMatrix ?? new RoomMatrix();

                        foreach (KeyValuePair<int, List<ElementId>> kvp in emptyFlatsRooms)
                        {
                            var sw = Stopwatch.StartNew();
                            var emptyFlat = new Flat();
                            // The flat is built only from what the selector returns for the flat
                            // number and the zero-area room ids, and it is skipped if that is
                            // empty.
                            emptyFlat.AddRange(ElementSelectorService.GetRoomsForFlat(kvp.Key, kvp.Value));

                            if (emptyFlat.RoomCount <= 0)
                                continue;

                            if (!emptyFlat.AllRoomsHasRoomType() || !emptyFlat.IsFlatFunctionalPurpose(settings))
                                continue;

                            emptyFlat.Unlock(); // при значении счетчика площадей = 0 принудительно переопределяем с учетом матрицы
                            // After the forced unlock, the matrix values are written first so that
                            // the area computation below works from them.
                            flatComputeService.FillByMatrix(emptyFlat, emptyRoomMatrix.Entries);

                            if (flatComputeService.ComputeAreas(emptyFlat, true))
                            {
                                if (settings.PerformTypification)
                                    flatComputeService.SetType(emptyFlat, flatTypeTable.Entries);
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Exceptions are shown in a dialog and not rethrown, so the change that triggered
                // the updater still goes through.
                ExceptionBox.ShowInExceptionBox(exception);
            }
        }

        /// <inheritdoc />
        public UpdaterId GetUpdaterId()
        {
            return _updaterId;
        }

        /// <inheritdoc />
        public ChangePriority GetChangePriority()
        {
            return ChangePriority.RoomsSpacesZones;
        }

        /// <inheritdoc />
        public string GetUpdaterName()
        {
            return "ModPlus FlatComputeUpdater";
        }

        /// <inheritdoc />
        public string GetAdditionalInformation()
        {
            return "https://modplus.org/contacts";
        }
    }
}

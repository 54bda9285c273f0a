/*
 * Gives copied rooms a fresh flat id: rooms added to the model that already carry a positive flat
 * number are grouped by that number and then by level. Each group gets the next number not found
 * among the used flat ids, and that number is written back to the rooms' flat id parameter.
 * Failures are sent to statistics and are not shown to the user.
 */
namespace dorsaNix.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Architecture;
    using Enums;
    using ModPlusAPI;
    using RenbeRia;
    using Utils;

    /// <summary>
    /// Изменение ID квартиры в случае копирования помещений
    /// Только помещения со значением ID квартиры
    /// </summary>
    public class FlatCopyUpdater : IUpdater
    {
        /// <summary>
        /// Shared by all instances and assigned again with the same value by each constructor.
        /// </summary>
        private static UpdaterId _updaterId;

        /// <summary>
        /// Конструктор
        /// </summary>
        public FlatCopyUpdater()
        {
            _updaterId = new UpdaterId(
                new AddInId(VersionData.AddInId),
                new Guid("31937810-e784-4bb9-90a5-dd611ae24cfd"));
        }

        /// <inheritdoc />
        public void Execute(UpdaterData data)
        {
            try
            {
                if (App.IsSyncInWork)
                    return;
                if (App.Configuration is null)
                    return;
                Document doc = data.GetDocument();
                if (doc.IsFamilyDocument)
                    return;
                var added = new Dictionary<int, List<Room>>();
                foreach (ElementId addedElementId in data.GetAddedElementIds())
                {
                    // Only added rooms with a flat number above zero are collected, which excludes
                    // rooms copied without a flat.
                    if (doc.GetElement(addedElementId) is Room room && (int)room.GetParameterDoubleValue(ParameterKeyName.FlatId) is var flatNumber && flatNumber > 0)
                    {
                        if (added.TryGetValue(flatNumber, out var addedRooms))
                            addedRooms.Add(room);
                        else
                            added[flatNumber] = new List<Room>(1) { room };
                    }
                }

                // Запись полного ID новой копии квартиры
                if (!added.Any())
                    return;

                // The used flat numbers are fetched with the ids of the new rooms passed in; the
                // result is treated as a set whose Add returns false for a number that is already
                // present.
                var currentFlatNumbers = ElementSelectorService.GetUsedFlatIds(added.Values.SelectMany(l => l.Select(r => r.Id)).ToList());

                // Starts at 1 and is not reset between groups, so the numbers handed out only
                // increase during one call.
                var maxFlatId = 1;
                foreach (KeyValuePair<int, List<Room>> flatIdRoomValuePair in added)
                {
                    // Each level of each copied flat becomes its own new flat. For example, with
                    // used numbers {1, 2, 4}, the first group gets 3; for the next group 3 and 4
                    // are taken, so it gets 5.
                    foreach (IGrouping<ElementId, Room> levelGrouping in flatIdRoomValuePair.Value.GroupBy(r => r.LevelId))
                    {
                        // The number found is bigger than the one found on the previous iteration.
                        while (!currentFlatNumbers.Add(maxFlatId))
                            maxFlatId += 1;

                        currentFlatNumbers.Add(maxFlatId);

                        foreach (Room room in levelGrouping)
                        {
                            SetParameterValue(room, ParameterKeyName.FlatId, maxFlatId);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Errors are only reported, so a failed renumbering does not interrupt the copy.
                Statistic.SendException(exception, "FlatCopyUpdater");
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
            return "ModPlus FlatCopyUpdater";
        }

        /// <inheritdoc />
        public string GetAdditionalInformation()
        {
            return "https://modplus.org/contacts";
        }

        /// <summary>
        /// Rooms without the parameter are skipped, and a failed Set is swallowed, so one read-only
        /// parameter does not stop the other rooms from being renumbered.
        /// </summary>
        private static void SetParameterValue(Room room, ParameterKeyName keyName, int value)
        {
            Parameter parameter = room.GetParameterByKeyName(keyName);
            if (parameter is null)
                return;
            try
            {
                // The flat id is stored as a double, matching how it is read back with
                // GetParameterDoubleValue.
                parameter.Set((double)value);
            }
            catch
            {
                // ignore
            }
        }
    }
}

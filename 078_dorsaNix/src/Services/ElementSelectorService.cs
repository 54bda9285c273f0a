/*
 * Static queries over the active Revit document that supply rooms, levels, shared parameters and
 * lists of room parameters. Most room and level queries honour the active design option, and a
 * ViewOrModel scope chooses between the whole model and the active graphical view through
 * GetCollector. The flat lookups read the FlatId parameter from valid rooms returned by GetRooms
 * and leave out ids the caller passes in. Room parameter lists are read from an existing room, or
 * from a room created inside a transaction that is then rolled back. Most results are lazy
 * sequences, so the collectors run only when the caller enumerates them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using ModPlusAPI.IO;
using dorsaNix.Enums;
using dorsaNix.Models;
using dorsaNix.Utils;
using RenbeRia.Models;
using RenbeRia.Utils;

namespace dorsaNix.Services
{
    /// <summary>
    /// Методы выбора элементов
    /// </summary>
    public static class ElementSelectorService
    {
        /// <summary>
        /// The result is lazy, with one GUID read per shared parameter element of the active
        /// document when enumerated.
        /// </summary>
        public static IEnumerable<Guid> GetGuidsOfExistSharedParameters()
        {
            return new FilteredElementCollector(RevitInterop.Document)
                   .OfClass(typeof(SharedParameterElement))
                   .OfType<SharedParameterElement>()
                   .Select(s => s.GuidValue);
        }

        /// <summary>
        /// Returns the elements themselves, where the previous method projects their GUIDs.
        /// </summary>
        public static IEnumerable<SharedParameterElement> GetExistSharedParameters()
        {
            return new FilteredElementCollector(RevitInterop.Document)
                .OfClass(typeof(SharedParameterElement))
                .OfType<SharedParameterElement>();
        }

        /// <summary>
        /// Returns the rooms of the active design option in the given scope. skipInvalid keeps only
        /// rooms that RoomSelectionFilter.IsValid accepts, and roomFilter applies only when it is
        /// present and not empty.
        /// </summary>
        public static IEnumerable<Room> GetRooms(
            ViewOrModel scope,
            bool skipInvalid = false,
            ElementApplyFilter roomFilter = null)
        {
            var activeOptId = DesignOption.GetActiveDesignOptionId(RevitInterop.Document);

            var designOptionFilter = new ElementDesignOptionFilter(activeOptId);

            // A null or empty filter takes this branch without IsMatch, so every room passes that
            // stage.
            if (roomFilter == null || roomFilter.IsEmpty())
            {
                return GetCollector(scope)
                        .WhereElementIsNotElementType()
                        .WherePasses(designOptionFilter)
                        .OfClass(typeof(SpatialElement))
                        .OfCategory(BuiltInCategory.OST_Rooms)
                        .OfType<Room>()
                        .Where(r => !skipInvalid || RoomSelectionFilter.IsValid(r, null));
            }

            return GetCollector(scope)
                    .WhereElementIsNotElementType()
                    .WherePasses(designOptionFilter)
                    .OfClass(typeof(SpatialElement))
                    .OfCategory(BuiltInCategory.OST_Rooms)
                    .OfType<Room>()
                    .Where(r => !skipInvalid || RoomSelectionFilter.IsValid(r, null))
                    .Where(roomFilter.IsMatch);
        }

        /// <summary>
        /// Yields the rooms of the whole model whose level LevelWrapper.IsMatch accepts for the
        /// given descriptions.
        /// </summary>
        public static IEnumerable<RoomWrapper> GetTypicalFloorRooms(List<string> typicalFloorDescriptions)
        {
            var activeOptId = DesignOption.GetActiveDesignOptionId(RevitInterop.Document);

            var designOptionFilter = new ElementDesignOptionFilter(activeOptId);

            foreach (Room room in GetCollector(ViewOrModel.Model)
                         .WhereElementIsNotElementType()
                         .WherePasses(designOptionFilter)
                         .OfClass(typeof(SpatialElement))
                         .OfCategory(BuiltInCategory.OST_Rooms))
            {
                var level = room.Document.GetElement(room.LevelId) as Level;
                // Rooms whose LevelId does not resolve to a Level are skipped.
                if (level == null)
                    continue;

                var levelWrapper = new LevelWrapper(level);
                if (levelWrapper.IsMatch(typicalFloorDescriptions))
                    yield return new RoomWrapper(room);
            }
        }

        /// <summary>
        /// FlatId is stored as a double and truncated by the cast, so 3.9 compares as 3. Rooms
        /// listed in except are left out even when their flat matches.
        /// </summary>
        public static IEnumerable<RoomWrapper> GetRoomsForFlat(int flatId, ICollection<ElementId> except)
        {
            foreach (Room room in GetRooms(ViewOrModel.Model, true))
            {
                if ((int)room.GetParameterDoubleValue(ParameterKeyName.FlatId) == flatId &&
                    !except.Contains(room.Id))
                    yield return new RoomWrapper(room);
            }
        }

        /// <summary>
        /// Applies the same test as GetRoomsForFlat but yields bare ids without wrapping them.
        /// </summary>
        public static IEnumerable<ElementId> GetRoomIdsForFlat(int flatId, ICollection<ElementId> except)
        {
            foreach (Room room in GetRooms(ViewOrModel.Model, true))
            {
                if ((int)room.GetParameterDoubleValue(ParameterKeyName.FlatId) == flatId &&
                    !except.Contains(room.Id))
                    yield return room.Id;
            }
        }

        /// <summary>
        /// Duplicates collapse in the set, so ten rooms of flat 4 add 4 only once.
        /// </summary>
        public static HashSet<int> GetUsedFlatIds(ICollection<ElementId> except)
        {
            var result = new HashSet<int>();
            foreach (var room in GetRooms(ViewOrModel.Model, true))
            {
                if (!except.Contains(room.Id))
                {
                    result.Add((int)room.GetParameterDoubleValue(ParameterKeyName.FlatId));
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the levels of the active design option in the whole active document; unlike the
        /// room queries, it takes no scope.
        /// </summary>
        public static IEnumerable<Level> GetAllLevels()
        {
            var activeOptId = DesignOption.GetActiveDesignOptionId(RevitInterop.Document);
            var designOptionFilter = new ElementDesignOptionFilter(activeOptId);

            return new FilteredElementCollector(RevitInterop.Document)
                .WhereElementIsNotElementType()
                .WherePasses(designOptionFilter)
                .OfClass(typeof(Level))
                .OfType<Level>();
        }

        /// <summary>
        /// Lists the room area sources. The built-in room area always comes first, followed by
        /// parameters bound to rooms as instance parameters of the area data type.
        /// </summary>
        internal static IEnumerable<RoomAreaSourceParameter> GetRoomAreaSourceParameters(Document? doc)
        {
            yield return new RoomAreaSourceParameter("ROOM_AREA", LabelUtils.GetLabelFor(BuiltInParameter.ROOM_AREA), false);

            // For a null document or a family document, only the built-in room area is returned.
            if (doc == null || doc.IsFamilyDocument)
                yield break;

            Category? roomsCategory = doc.Settings.Categories[BuiltInCategory.OST_Rooms];

            if (roomsCategory == null)
                yield break;

            var parameters = new List<RoomAreaSourceParameter>();

            var iterator = doc.ParameterBindings.ForwardIterator();
            while (iterator.MoveNext())
            {
                // Skips entries that are not internal definitions, not instance bindings, or not
                // bound to the rooms category.
                if (!(iterator.Key is InternalDefinition definition) ||
                    !(iterator.Current is InstanceBinding binding) ||
                    !binding.Categories.Contains(roomsCategory))
                {
                    continue;
                }

                if (definition.GetDataType() != SpecTypeId.Area)
                {
                    continue;
                }

                var elem = doc.GetElement(definition.Id);
                // Shared parameters are identified by their GUID text and others by their name.
                // Two bindings with the same identifier give one entry, the first one met.
                var identifier = elem is SharedParameterElement parameterElement
                    ? parameterElement.GuidValue.ToString()!
                    : definition.Name;

                if(parameters.Any(p => p.Identifier == identifier))
                    continue;
                parameters.Add(new RoomAreaSourceParameter(identifier, definition.Name, false));
            }

            // Sorted by name with OrdinalStringComparer, while the built-in entry stays first
            // because it was yielded earlier.
            foreach (var parameter in parameters.OrderBy(p => p.Name, new OrdinalStringComparer()))
            {
                yield return parameter;
            }
        }

        /// <summary>
        /// Yields a single item listing the room parameters of the requested kind, read from the
        /// first room of the active design option.
        /// </summary>
        internal static IEnumerable<CategoryParameterNamesItem> GetRoomParameters(ConditionalRoomParameters parameterType)
        {
            var activeOptId = DesignOption.GetActiveDesignOptionId(RevitInterop.Document);

            var designOptionFilter = new ElementDesignOptionFilter(activeOptId);
            var room = new FilteredElementCollector(RevitInterop.Document)
                .WhereElementIsNotElementType()
                .WherePasses(designOptionFilter) // учитываем активные варианты
                .OfCategory(BuiltInCategory.OST_Rooms)
                .OfType<Room>()
                .FirstOrDefault();
            // The level at elevation 0 and the room at the origin exist only inside this
            // transaction, which is rolled back after the item is yielded, so the model keeps
            // neither.
            if (room == null)
            {
                // If the room is not exists in the active document, we create it temporarily
                using (var tr = new Transaction(RevitInterop.Document, "Temporary transaction"))
                {
                    tr.Start();
                    var level = Level.Create(RevitInterop.Document, 0);
                    room = RevitInterop.Document.Create.NewRoom(level, UV.Zero);
                    yield return GetRoomParameters(room, parameterType);
                    tr.RollBack();
                }
            }
            else
            {
                yield return GetRoomParameters(room, parameterType);
            }
        }

        /// <summary>
        /// Picks parameters by kind: WriteString keeps writable string parameters, ReadArea keeps
        /// double parameters of the area data type, and any other kind keeps every parameter.
        /// </summary>
        private static CategoryParameterNamesItem GetRoomParameters(
            Room room,
            ConditionalRoomParameters parameterType)
        {
            var resultParameters = new List<DisplayParameter>();
            foreach (Parameter parameter in room.Parameters.OfType<Parameter>())
            {
                if (parameterType == ConditionalRoomParameters.WriteString)
                {
                    if (parameter.IsReadOnly)
                        continue;
                    if (parameter.StorageType != StorageType.String)
                        continue;
                }

                if (parameterType == ConditionalRoomParameters.ReadArea)
                {
                    if (parameter.StorageType != StorageType.Double)
                        continue;
                    if (parameter.Definition.GetDataType() != SpecTypeId.Area)
                        continue;
                }

                resultParameters.Add(new DisplayParameter(parameter));
            }

            // The second parameter list of the item is always empty here.
            return new CategoryParameterNamesItem(
                new RevitBuiltInCategory(BuiltInCategory.OST_Rooms),
                resultParameters,
                new List<DisplayParameter>());
        }

        private static FilteredElementCollector GetCollector(ViewOrModel scope)
        {
            // Model scope searches the whole active document, and any other scope limits the
            // collector to the active graphical view.
            return scope == ViewOrModel.Model
                ? new FilteredElementCollector(RevitInterop.Document)
                : new FilteredElementCollector(RevitInterop.Document, RevitInterop.ActiveGraphicalView.Id);
        }
    }
}

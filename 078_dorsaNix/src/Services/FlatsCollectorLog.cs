/*
 * Helpers for debug logging of flat collection. The logging methods carry Conditional("DEBUG"), so
 * calls to them, including their argument expressions, are left out of builds where DEBUG is not
 * defined. The Format methods build readable strings for rooms, openings and flats. Flats are
 * labelled with short sequential numbers that are stable for the lifetime of one log instance, so
 * the same Flat object always prints with the same label.
 */
namespace dorsaNix.Services
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Text;
    using Autodesk.Revit.DB;
    using Models;

    /// <summary>
    /// Логирование хода работ, которое будет выводиться в отладочном режиме сборки (Debug)
    /// </summary>
    internal class FlatsCollectorLog
    {
        private const string NoRoom = "<нет помещения>";
        private const string NoFlat = "<нет квартиры>";

        /// <summary>
        /// Maps each Flat seen by FormatFlat to its label number, using the Flat type's own
        /// equality as the key comparison.
        /// </summary>
        private readonly Dictionary<Flat, int> _tempFlatNumbers = new Dictionary<Flat, int>();

        /// <summary>
        /// The last label number handed out; it starts at 0, so the first flat gets 1.
        /// </summary>
        private int _lastTempFlatNumber;

        /// <summary>
        /// CallerMemberName fills memberName with the calling method's name when no argument is
        /// passed.
        /// </summary>
        [Conditional("DEBUG")]
        public void Stage(string title, [CallerMemberName] string? memberName = null)
        {
        }

        [Conditional("DEBUG")]
        public void Info(string message, [CallerMemberName] string? memberName = null)
        {
        }

        [Conditional("DEBUG")]
        public void Join(string message, [CallerMemberName] string? memberName = null)
        {
        }

        [Conditional("DEBUG")]
        public void Warning(string message, [CallerMemberName] string? memberName = null)
        {
        }

        [Conditional("DEBUG")]
        public void Error(Exception exception, [CallerMemberName] string? memberName = null)
        {
        }

        public string FormatRoom(RoomWrapper? room)
        {
            if (room is null)
                return NoRoom;
            // Produces the room id followed by its number and name, for example "123 (№ 5
            // «Kitchen»)".
            return $"{room.Id} (№ {room.Number} «{room.Name}»)";
        }

        public string FormatRoomInFlat(RoomWrapper? room)
        {
            if (room is null)
                return NoRoom;
            // Appends the flat label in brackets, or a "without flat" marker when the room has no
            // flat.
            return $"{FormatRoom(room)}" + (room.Flat is null ? " [без квартиры]" : $" [{FormatFlat(room.Flat)}]");
        }

        public string FormatRoomDetails(RoomWrapper? room, DoorsAndWindowsStorage doorsAndWindowsStorage)
        {
            if (room is null)
                return NoRoom;

            var builder = new StringBuilder();

            builder
                .Append(FormatRoom(room))
                .Append("; уровень: «").Append(room.Level?.Name).Append('»')
                .Append("; ФН: «").Append(room.FunctionalPurpose).Append('»');

            // Openings are looked up through the given door and window storage, so the listing
            // depends on what that storage holds.
            List<OpeningWrapper> openings = room.GetBoundaryOpenings(doorsAndWindowsStorage);
            builder
                .Append("; проемы: ").Append(openings.Count == 0 ? "нет" : string.Join(", ", openings.Select(FormatOpening)));

            // Room separators are listed by element id only, or as "нет" (none) when there are
            // none.
            builder.Append("; разделители: ").Append(room.RoomSeparators.Count == 0 ? "нет" : string.Join(", ", room.RoomSeparators.Select(s => s.Id)));

            return builder.ToString();
        }

        public string FormatOpening(OpeningWrapper? opening)
        {
            if (opening is null)
                return "<нет проема>";

            var builder = new StringBuilder();

            builder
                .Append(opening.IsDoor ? "дверь " : "окно ")
                .Append(opening.Id);

            // The host is shown by its runtime type name and id, which distinguishes, for example,
            // a wall host from other host types.
            if (opening.Host is not null)
                builder.Append(" [основа: ").Append(opening.Host.GetType().Name).Append(' ').Append(opening.Host.Id).Append(']');

            // Openings from a linked model show only the link instance name; per-phase From/To
            // rooms are printed only for openings in this model.
            if (opening.IsFromLink)
            {
                builder.Append(" [связь: ").Append(opening.RevitLinkInstance?.Name).Append(']');
            }
            else
            {
                // Phases with neither a FromRoom nor a ToRoom are skipped, and a missing side
                // prints as "нет".
                foreach (OpeningPhaseRooms phaseRooms in opening.PhaseRooms.Values.Where(p => p.HasFromOrToRoom))
                {
                    builder.Append(" [");
                    if (!string.IsNullOrEmpty(phaseRooms.PhaseName))
                        builder.Append(phaseRooms.PhaseName).Append(": ");

                    builder
                        .Append("FromRoom: ").Append(phaseRooms.FromRoom?.Id.ToString() ?? "нет")
                        .Append(", ToRoom: ").Append(phaseRooms.ToRoom?.Id.ToString() ?? "нет")
                        .Append(']');
                }
            }

            return builder.ToString();
        }

        public string FormatFlat(Flat? flat)
        {
            if (flat is null)
                return NoFlat;
            // A Flat seen for the first time gets the next number; later calls reuse it. For
            // example, flats A, B, A print as Кв#1, Кв#2, Кв#1.
            if (!_tempFlatNumbers.TryGetValue(flat, out var number))
                _tempFlatNumbers.Add(flat, ++_lastTempFlatNumber);
            number = _tempFlatNumbers[flat];
            return $"Кв#{number}";
        }

        public string FormatFlatRooms(Flat? flat)
        {
            if (flat is null)
                return NoFlat;
            // The doubled braces in the interpolated string produce a literal "{", giving output
            // such as "Кв#2 {101, 102}".
            return $"{FormatFlat(flat)} {{" + string.Join(", ", flat.GetRooms().Select(r => r.Id)) + "}";
        }

        public string FormatRooms(IEnumerable<RoomWrapper>? rooms)
        {
            // A null sequence and an empty one both print as "нет".
            List<string>? strings = rooms?.Select(FormatRoom).ToList();
            if (strings is null || strings.Count == 0)
                return "нет";

            return string.Join(", ", strings);
        }
    }
}

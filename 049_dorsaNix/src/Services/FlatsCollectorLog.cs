/*
 * Builds readable descriptions of rooms, openings and flats for debug logging during flat
 * collection. The logging methods carry the Conditional("DEBUG") attribute, so calls to them,
 * including their argument expressions, are dropped from builds without the DEBUG symbol, and the
 * caller's member name is filled in automatically. The Format methods turn null inputs into
 * placeholder text and build on one another, with FormatRoom as the base for the room variants.
 * Flats have no readable id here, so FormatFlat numbers them in order of first appearance and
 * keeps those numbers for the life of the log object.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Autodesk.Revit.DB;
using dorsaNix.Models;

namespace dorsaNix.Services
{
    internal class FlatsCollectorLog
    {
        private const string NoRoom = "<нет помещения>";
        private const string NoFlat = "<нет квартиры>";

        /// <summary>
        /// Maps each flat already formatted to its temporary number; lookups use Flat's equality.
        /// </summary>
        private readonly Dictionary<Flat, int> _tempFlatNumbers = new Dictionary<Flat, int>();

        /// <summary>
        /// Last number handed out; it starts at 0, so the first flat gets 1.
        /// </summary>
        private int _lastTempFlatNumber;

        /// <summary>
        /// Arguments such as formatted strings are not evaluated at call sites compiled without
        /// DEBUG.
        /// </summary>
        [Conditional("DEBUG")]
        public void Stage(string title, [CallerMemberName] string memberName = null)
        {
        }

        [Conditional("DEBUG")]
        public void Info(string message, [CallerMemberName] string memberName = null)
        {
        }

        [Conditional("DEBUG")]
        public void Join(string message, [CallerMemberName] string memberName = null)
        {
        }

        [Conditional("DEBUG")]
        public void Warning(string message, [CallerMemberName] string memberName = null)
        {
        }

        [Conditional("DEBUG")]
        public void Error(Exception exception, [CallerMemberName] string memberName = null)
        {
        }

        public string FormatRoom(RoomWrapper room)
        {
            if (room is null) return NoRoom;
            return $"{room.Id} (№ {room.Number} «{room.Name}»)";
        }

        public string FormatRoomInFlat(RoomWrapper room)
        {
            if (room is null) return NoRoom;
            return room.Flat is null
                ? FormatRoom(room) + " [без квартиры]"
                : FormatRoom(room) + " [" + FormatFlat(room.Flat) + "]";
        }

        /// <summary>
        /// Appends the room's level name, its functional purpose, the openings returned by
        /// GetBoundaryOpenings for the given storage, and the ids of its room separators, writing
        /// "нет" for an empty list.
        /// </summary>
        public string FormatRoomDetails(RoomWrapper room, DoorsAndWindowsStorage doorsAndWindowsStorage)
        {
            if (room is null) return NoRoom;

            var sb = new StringBuilder();
            sb.Append(FormatRoom(room))
                .Append("; уровень: «").Append(room.Level?.Name).Append('»')
                .Append("; ФН: «").Append(room.FunctionalPurpose).Append('»');

            var openings = room.GetBoundaryOpenings(doorsAndWindowsStorage);
            sb.Append("; проемы: ")
                .Append(openings.Count == 0 ? "нет" : string.Join(", ", openings.Select(FormatOpening)));

            sb.Append("; разделители: ")
                .Append(room.RoomSeparators.Count == 0
                    ? "нет"
                    : string.Join(", ", room.RoomSeparators.Select(s => s.Id)));

            return sb.ToString();
        }

        public string FormatOpening(OpeningWrapper opening)
        {
           if (opening is null) return "<нет проема>";
            var sb = new StringBuilder();

            sb.Append(opening.IsDoor ? "дверь " : "окно ").Append(opening.Id);

            if (opening.Host is not null)
                sb.Append(" [основа: ").Append(opening.Host.GetType().Name).Append(' ').Append(opening.Host.Id).Append(']');

            // Openings from a linked model end after the link name, so their phase room pairs are
            // never listed.
            if (opening.IsFromLink)
            {
                sb.Append(" [связь: ").Append(opening.RevitLinkInstance?.Name).Append(']');
                return sb.ToString();
            }

            // Each phase entry that has a from or to room adds its own bracket, with the phase
            // name only when it is set and "нет" for a missing side.
            foreach (var pp in opening.PhaseRooms.Values.Where(p => p.HasFromOrToRoom))
            {
                sb.Append(" [");
                if (!string.IsNullOrEmpty(pp.PhaseName)) sb.Append(pp.PhaseName).Append(": ");
                sb.Append("FromRoom: ")
                    .Append(pp.FromRoom?.Id.ToString() ?? "нет")
                    .Append(", ToRoom: ")
                    .Append(pp.ToRoom?.Id.ToString() ?? "нет")
                    .Append(']');
            }

            return sb.ToString();
        }

        public string FormatFlat(Flat flat)
        {
            if (flat is null) return NoFlat;

            // First sight of a flat assigns the next number: formatting flats A, B, then A again
            // gives Кв#1, Кв#2, Кв#1.
            if (!_tempFlatNumbers.TryGetValue(flat, out var n))
            {
                n = ++_lastTempFlatNumber;
                _tempFlatNumbers.Add(flat, n);
            }

            return $"Кв#{n}";
        }

        public string FormatFlatRooms(Flat flat)
        {
            if (flat is null) return NoFlat;
            return FormatFlat(flat) + " {" + string.Join(", ", flat.GetRooms().Select(r => r.Id)) + "}";
        }

        public string FormatRooms(IEnumerable<RoomWrapper> rooms)
        {
            var items = rooms?.Select(FormatRoom).ToList();
            // Both a null sequence and an empty one produce "нет".
            if (items is null || items.Count == 0) return "нет";
            return string.Join(", ", items);
        }
    }
}

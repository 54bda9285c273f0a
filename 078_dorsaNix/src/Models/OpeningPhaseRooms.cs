/*
 * Holds a phase's id and name together with three Revit rooms, any of which may be null, plus
 * read-only checks for which of them are present.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;

namespace dorsaNix.Models
{
    public class OpeningPhaseRooms
    {
        public OpeningPhaseRooms(
            ElementId phaseId,
            string phaseName,
            Room fromRoom,
            Room toRoom,
            Room room)
        {
            PhaseId = phaseId;
            PhaseName = phaseName;
            FromRoom = fromRoom;
            ToRoom = toRoom;
            Room = room;
        }

        public ElementId PhaseId { get; }

        public string PhaseName { get; }

        public Room FromRoom { get; }

        public Room ToRoom { get; }

        public Room Room { get; }

        /// <summary>
        /// Requires both sides. HasFromOrToRoom needs only one. HasAnyRoom also counts Room, so a
        /// lone Room makes it true while the other two stay false.
        /// </summary>
        public bool HasFromAndToRooms => FromRoom != null && ToRoom != null;

        public bool HasFromOrToRoom => FromRoom != null || ToRoom != null;

        public bool HasAnyRoom => HasFromOrToRoom || Room != null;
    }
}

/*
 * Keeps a per-room lock flag as an extended parameter holding the text of a bool, with writes and
 * deletion wrapped in SafeExecute.Execute.
 */
namespace dorsaNix.Utils;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using RenbeRia.Utils;
using ModPlusAPI;

internal static class RoomExtensions
{
    public static void Lock(this Room room) =>
        SafeExecute.Execute(() => { room.SetExtParameter("ModPlus_dorsaNix_Lock", true.ToString()); });

    public static void Unlock(this Room room) =>
        SafeExecute.Execute(() => { room.SetExtParameter("ModPlus_dorsaNix_Lock", false.ToString()); });

    public static bool IsLocked(this Room room)
    {
        // A missing or unparseable value makes TryParse fail, so the room counts as unlocked.
        // "True" written by Lock parses back to true.
        var result = bool.TryParse(room.GetExtParameter("ModPlus_dorsaNix_Lock"), out var isLocked);
        return result && isLocked;
    }

    public static void DeleteLockMark(this Room room) =>
        SafeExecute.Execute(() => { room.DeleteExtParameter("ModPlus_dorsaNix_Lock"); });

    /// <summary>
    /// Получает ИМЯ помещения
    /// </summary>
    /// <param name="room">Помещение <see cref="Room"/></param>
    public static string GetName(this Room room)
    {
        // Returns an empty string when the room, the parameter or its value is null.
        return (room?.get_Parameter(BuiltInParameter.ROOM_NAME))?.AsString() ?? string.Empty;
    }
}

namespace dorsaNix.Utils;

using System;
using System.Linq;
using Enums;
using ModPlusAPI;

/// <summary>
/// Утилита определения типа помещения
/// </summary>
public static class RoomTypeUtils
{
    /// <summary>
    /// Возвращает локализованное имя типа помещения
    /// </summary>
    /// <param name="roomType">Тип помещения</param>
    public static string GetLocalized(this RoomType roomType)
    {
        return roomType switch
        {
            RoomType.Undefined => Language.GetItem("rt1"),
            RoomType.Living => Language.GetItem("rt2"),
            RoomType.NonLiving => Language.GetItem("rt3"),
            RoomType.Unheated => Language.GetItem("rt4"),
            _ => throw new ArgumentOutOfRangeException(nameof(roomType), roomType, null)
        };
    }

    /// <summary>
    /// Получить тип помещения из строкового значения
    /// </summary>
    /// <param name="value">Строковое значение типа помещения</param>
    public static RoomType GetFromString(string value)
    {
        // Null, empty or whitespace input maps to Undefined without reading the localized lists.
        if (string.IsNullOrWhiteSpace(value))
            return RoomType.Undefined;
        // Each localized item holds a comma-separated list of keywords; the lists are rebuilt on
        // every call.
        var living = Language.GetItem("rtm1").Split(',').Select(s => s.Trim()).ToList();
        var nonLiving = Language.GetItem("rtm2").Split(',').Select(s => s.Trim()).ToList();
        var unheated = Language.GetItem("rtm3").Split(',').Select(s => s.Trim()).ToList();

        // The input is lowercased and its tokens are trimmed, so "a, b" yields "b", which
        // can match.
        value = value.ToLower();
        // Tokens are checked in order and the first match wins; within one token Living beats
        // NonLiving, which beats Unheated.
        foreach (var s in value.Split('/', '\\', ',', '|').Select(t => t.Trim()))
        {
            if (living.Contains(s))
                return RoomType.Living;
            if (nonLiving.Contains(s))
                return RoomType.NonLiving;
            if (unheated.Contains(s))
                return RoomType.Unheated;
        }

        return RoomType.Undefined;
    }
}

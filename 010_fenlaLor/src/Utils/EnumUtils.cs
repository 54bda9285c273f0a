using System;
using ModPlusAPI;
using fenlaLor.Enums;

namespace fenlaLor.Utils;

/// <summary>Методы для работы с перечислениями</summary>
public static class EnumUtils
{
    /// <summary>Отображаемое имя типа вида</summary>
    /// <param name="viewType">Тип вида</param>
    /// <returns>Отображаемое в приложении имя</returns>
    /// <exception cref="ArgumentOutOfRangeException"></exception>
    public static string ToDisplayName(this AvailableViewType viewType)
    {
        // Only the three supported view kinds have display names; anything else throws.
        return viewType switch
        {
            AvailableViewType.DraftingView => Language.GetItem("vt1"),
            AvailableViewType.Legend => Language.GetItem("vt2"),
            AvailableViewType.Schedule => Language.GetItem("vt3"),
            _ => throw new ArgumentOutOfRangeException(nameof(viewType), viewType, null)
        };
    }

    /// <summary>Отображаемое имя типа вида</summary>
    /// <param name="viewType">Тип вида</param>
    /// <returns>Отображаемое в приложении имя</returns>
    /// <exception cref="ArgumentOutOfRangeException"></exception>
    public static string ToDisplayName(this Autodesk.Revit.DB.ViewType viewType)
    {
        return viewType switch
        {
            Autodesk.Revit.DB.ViewType.DraftingView => Language.GetItem("vt1"),
            Autodesk.Revit.DB.ViewType.Legend => Language.GetItem("vt2"),
            Autodesk.Revit.DB.ViewType.Schedule => Language.GetItem("vt3"),
            _ => throw new ArgumentOutOfRangeException(nameof(viewType), viewType, null)
        };
    }

    /// <summary>Отображаемое имя типа вида</summary>
    /// <param name="importRange">Тип вида</param>
    /// <returns>Отображаемое в приложении имя</returns>
    /// <exception cref="ArgumentOutOfRangeException"></exception>
    public static string ToDisplayName(this ImportRange importRange)
    {
        return importRange switch
        {
            ImportRange.UsedArea => Language.GetItem("ia1"),
            ImportRange.PrintArea => Language.GetItem("ia2"),
            ImportRange.CustomArea => Language.GetItem("ia3"),
            _ => throw new ArgumentOutOfRangeException(nameof(importRange), importRange, null)
        };
    }
}

namespace dorsaNix.Utils;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI.Selection;
using RenbeRia;
using RenbeRia.Utils;

/// <summary>
/// Фильтр выбора помещений
/// </summary>
public class RoomSelectionFilter : ISelectionFilter
{
    private readonly ElementApplyFilter filter;

    public RoomSelectionFilter(ElementApplyFilter filter)
    {
        this.filter = filter;
    }

    public bool AllowElement(Element elem)
    {
        // Only the Rooms category passes, and reference picking is always refused, so the user can
        // select whole rooms only.
        return elem.Category != null && elem.Category.Is(BuiltInCategory.OST_Rooms) && elem is Room room && IsValid(room, filter);
    }

    public bool AllowReference(Reference reference, XYZ position)
    {
        return false;
    }

    /// <summary>
    /// Проверяет помещение на жизнеспособность
    /// </summary>
    /// <param name="room">Проверяемый объект <see cref="Room"/></param>
    /// <param name="filter">Дополнительный фильтр</param>
    /// <returns></returns>
    public static bool IsValid(Room room, ElementApplyFilter filter)
    {
        // Помещение должно быть размещено
        if (room.Location == null)
            return false;

        // Площадь помещения больше 0
        var areaParameter = room.get_Parameter(BuiltInParameter.ROOM_AREA);
        if (areaParameter == null)
            return false;
        // Rooms whose area is below 0.001 in internal units count as unplaced or empty; the
        // absolute value is taken so negative values are excluded as well.
        if (System.Math.Abs(areaParameter.AsDouble()) < 0.001)
            return false;

        // Фильтр по параметрам
        if (filter != null && !filter.IsEmpty() && !filter.IsMatch(room))
            return false;

        // Помещение должно быть замкнутым
        var segments = room.GetBoundarySegments(Constants.RoomBoundaryOptions);
        // A room with no boundary segments is treated as not enclosed and rejected.
        if (segments == null || segments.Count == 0)
            return false;

        // Тот же вариант проектной документации
        var activeDesignOption = DesignOption.GetActiveDesignOptionId(RevitInterop.Document);
        var designOptionFilter = new ElementDesignOptionFilter(activeDesignOption);
        // Only rooms in the active design option pass this filter.
        return designOptionFilter.PassesFilter(room);
    }
}

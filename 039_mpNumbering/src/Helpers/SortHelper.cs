/*
 * Sorts entities in place with the comparer chosen by the current configuration's sort method,
 * asking the user first for a direction, point or curve where the method needs one. TrySortObjects
 * returns false when the point or curve prompt fails or the method is not handled, and then leaves
 * the list unsorted. SortObjects then reverses the list when reverse sorting is set.
 */
namespace mpNumbering.Helpers;

using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Comparers;
using Enum;

/// <summary>
/// Сортировка объектов
/// </summary>
public static class SortHelper
{
    /// <summary>
    /// Сортировка объектов по выбранным параметрам
    /// </summary>
    public static bool SortObjects(List<Entity> entities)
    {
        var r = TrySortObjects(entities);
        // Reversal runs after sorting and turns the comparer's ascending order into descending.
        if (SettingsWindowViewModel.Instance.CurrentConfiguration.IsReverseSorting)
            entities.Reverse();
        return r;
    }

    private static bool TrySortObjects(List<Entity> entities)
    {
        UserConfiguration configuration = SettingsWindowViewModel.Instance.CurrentConfiguration;
        switch (configuration.SortMethod)
        {
            case SortMethod.SortByX:
                // Rotating by minus the vector angle makes the rotated X equal the projection onto
                // the vector. For the Y axis the angle is π/2, so (x, y) becomes (y, −x) and the
                // entities are ordered by Y.
                SortByVector(entities, Vector3d.XAxis);
                return true;
            case SortMethod.SortByY:
                SortByVector(entities, Vector3d.YAxis);
                return true;
            case SortMethod.SortByDirection:
                Vector3d vector = SelectionHelper.GetVectorFromUser();
                SortByVector(entities, vector);
                return true;
            case SortMethod.SortByPointDistance:
                if (!SelectionHelper.GetPointFromUser(out Point3d point))
                    return false;
                SortByPointDistance(entities, point);
                return true;
            case SortMethod.SortByCurveDistance:
                if (!SelectionHelper.GetCurveFromUser(out Curve curve, false))
                    return false;
                SortByCurve(entities, curve);
                return true;
            case SortMethod.SortByLayout:
                var sortedLayouts = new List<string>();
                // With the layout filter off the list stays empty, so the comparer falls back to
                // tab order. Otherwise only checked layouts are ranked, in their LayoutData order.
                if (configuration.IsLayoutFilterEnabled)
                    sortedLayouts = configuration.LayoutData
                        .Select(d => d)
                        .Where(l => l.IsChecked == true)
                        .Select(l => l.Name)
                        .ToList();
                SortByLayout(entities, sortedLayouts);
                return true;
        }

        return false;
    }

    private static void SortByVector(List<Entity> entities, Vector3d vector)
    {
        var comparer = new EntityPositionOnVectorComparer(vector);
        // List.Sort is not stable, so entities the comparer reports as equal may end up in any
        // order.
        entities.Sort(comparer);
    }

    private static void SortByCurve(List<Entity> entities, Curve curve)
    {
        var comparer = new EntityPositionCurveComparer(curve);
        entities.Sort(comparer);
    }

    private static void SortByPointDistance(List<Entity> entities, Point3d point)
    {
        var comparer = new EntityPositionPointDistanceComparer(point);
        entities.Sort(comparer);
    }

    private static void SortByLayout(List<Entity> entities, List<string> sortedLayouts)
    {
        var comparer = new EntityLayoutComparercs(sortedLayouts);
        entities.Sort(comparer);
    }
}

/*
 * Orders database objects by the layout that holds them. The order follows the layout name's
 * position in a caller-given list, or the layout tab order when that list is null or empty.
 */
namespace mpNumbering.Comparers;

using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Helpers;

/// <summary>
/// Сравнитель для объектов по Layout
/// <remarks>
/// Нужны для сортировки по выбранному свойству/критерию
/// и установке в соответствующие места в списке
/// </remarks>
/// </summary>
public class EntityLayoutComparercs : IComparer<DBObject>
{
    private List<string> sortedLayouts;

    public EntityLayoutComparercs(List<string> sortedLayoutNames)
        => sortedLayouts = sortedLayoutNames;

    public int Compare(DBObject entity1, DBObject entity2)
    {
        Layout layout1 = EntityHelper.GetTextObjectsLayout(entity1);
        Layout layout2 = EntityHelper.GetTextObjectsLayout(entity2);
        // Objects whose layout cannot be found sort before all others, and two such objects
        // compare equal.
        if (layout1 == null && layout2 == null)
            return 0;
        if (layout1 == null)
            return -1;
        if (layout2 == null)
            return 1;

        if (sortedLayouts == null || sortedLayouts.Count == 0)
            return layout1.TabOrder.CompareTo(layout2.TabOrder);

        int layout1Index = sortedLayouts.FindIndex(ln => ln == layout1.LayoutName);
        int layout2Index = sortedLayouts.FindIndex(ln => ln == layout2.LayoutName);

        // Layouts missing from the list sort first, and listed ones follow list order: with ["B",
        // "A"], an object on A (index 1) comes after one on B (index 0).
        if (layout1Index == -1 && layout2Index == -1)
            return 0;
        if (layout1Index == -1)
            return -1;
        if (layout2Index == -1)
            return 1;

        return layout1Index.CompareTo(layout2Index);
    }
}

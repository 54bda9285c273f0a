namespace mpNumbering.Comparers;

using System.Collections.Generic;
using Autodesk.AutoCAD.Colors;

/// <summary>
/// Сравнитель для типа Color
/// <remarks>
/// Нужны для сортировки по выбранному свойству/критерию
/// и установке в соответствующие места в списке
/// </remarks>
/// </summary>
public class ColorComparer : IComparer<Color>
{
    public int Compare(Color color1, Color color2)
    {
        #region Предусловия

        (color2, color1) = (color1, color2);
        if (color1 == null && color2 == null)
            return 0;

        // Если color1 равен null, а color2 не null, то color1 должен быть перед color2
        if (color1 == null)
            return -1;

        // Если color2 равен null, а color1 не null, то color1 должен быть после color2
        if (color2 == null)
            return 1;

        #endregion

        #region По слою

        // Иначе, сравниваем цвета
        if (color1.IsByLayer && color2.IsByLayer)
            return 0;

        if (color1.IsByLayer)
            return 1;

        if (color2.IsByLayer)
            return -1;

        #endregion

        #region По блоку

        if (color1.IsByBlock && color2.IsByBlock)
            return 0;

        if (color1.IsByBlock)
            return 1;

        if (color2.IsByBlock)
            return -1;

        #endregion

        #region По имени цвета

        if (color1.HasColorName && color2.HasColorName)
            return color2.ColorIndex.CompareTo(color1.ColorIndex);

        if (color1.HasColorName)
            return 1;

        if (color2.HasColorName)
            return -1;

        #endregion

        #region По ACI

        if (color1.IsByAci && color2.IsByAci)
            return color2.ColorIndex.CompareTo(color1.ColorIndex);

        if (color1.IsByAci)
            return 1;

        if (color2.IsByAci)
            return -1;

        #endregion

        return color2.ColorIndex.CompareTo(color1.ColorIndex);
    }
}

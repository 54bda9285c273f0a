using Autodesk.Revit.DB;

namespace RenbeRia.Utils
{
    /// <summary>
    /// Утилиты размеров
    /// </summary>
    public static class Dimensions
    {
        /// <summary>
        /// Убирает из набора ссылок размера те, что дают сегменты нулевой длины (ссылка, совпадающая с предыдущей)
        /// </summary>
        /// <param name="dimension">Размер, построенный по набору ссылок</param>
        /// <param name="referenceArray">Набор ссылок размера; при удалении заменяется новым</param>
        /// <returns>True, если нулевые сегменты были и ссылки убраны</returns>
        public static bool TryRemoveZeroes(this Dimension dimension, ref ReferenceArray referenceArray)
        {
            var values = new System.Collections.Generic.List<double?>();
            if (dimension.NumberOfSegments > 1)
            {
                foreach (DimensionSegment segment in dimension.Segments)
                    values.Add(segment.Value);
            }
            else
            {
                values.Add(dimension.Value);
            }

            var result = new ReferenceArray();
            result.Append(referenceArray.get_Item(0));
            for (var i = 1; i < referenceArray.Size; i++)
            {
                if (i - 1 < values.Count && values[i - 1] is { } value && System.Math.Abs(value) < GeometryUtils.Tolerance)
                    continue;
                result.Append(referenceArray.get_Item(i));
            }

            if (result.Size == referenceArray.Size)
                return false;
            referenceArray = result;
            return true;
        }
    }
}

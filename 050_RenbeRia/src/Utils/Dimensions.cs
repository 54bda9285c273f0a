using System;
using Autodesk.Revit.DB;

namespace RenbeRia.Utils
{
    /// <summary>
    /// Расширения размеров
    /// </summary>
    public static class Dimensions
    {
        /// <summary>
        /// Ссылки размера без тех, что дают сегменты нулевой длины (ссылка, совпадающая с предыдущей). Если таких
        /// нет - false, и массив не меняется
        /// </summary>
        /// <param name="dimension">Размер</param>
        /// <param name="referenceArray">Ссылки без нулевых сегментов</param>
        public static bool TryRemoveZeroes(this Dimension dimension, ref ReferenceArray referenceArray)
        {
            if (dimension.NumberOfSegments < 2)
                return false;

            var references = dimension.References;
            var result = new ReferenceArray();
            result.Append(references.get_Item(0));
            var removed = false;
            for (var i = 0; i < dimension.NumberOfSegments; i++)
            {
                var value = dimension.Segments.get_Item(i).Value;
                if (value.HasValue && Math.Abs(value.Value) < GeometryUtils.Tolerance)
                {
                    removed = true;
                    continue;
                }

                result.Append(references.get_Item(i + 1));
            }

            if (!removed || result.Size < 2)
                return false;

            referenceArray = result;
            return true;
        }
    }
}

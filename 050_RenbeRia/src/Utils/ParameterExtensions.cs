using Autodesk.Revit.DB;
using ModPlusAPI.IO;

namespace RenbeRia.Utils
{
    /// <summary>
    /// Расширения параметров Revit
    /// </summary>
    public static class ParameterExtensions
    {
        /// <summary>
        /// Числовое значение параметра: число (во внутренних единицах), целое или текст, читаемый как число
        /// </summary>
        public static bool TryGetNumericValue(this Parameter parameter, out double value)
        {
            value = 0;
            switch (parameter?.StorageType)
            {
                case StorageType.Double:
                    value = parameter.AsDouble();
                    return true;
                case StorageType.Integer:
                    value = parameter.AsInteger();
                    return true;
                case StorageType.String:
                    return parameter.AsString().TryGetNumericValue(out value);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Значение в единицах отображения параметра, переведённое во внутренние единицы
        /// </summary>
        public static double ToInternal(this double value, Parameter parameter)
        {
            var unitTypeId = parameter.GetUnitTypeId();
            return unitTypeId == null ? value : UnitUtils.ConvertToInternalUnits(value, unitTypeId);
        }
    }
}

using Autodesk.Revit.DB.Structure;
using RenbeRia.Enums;

namespace RenbeRia.Utils
{
    /// <summary>
    /// Утилиты арматуры
    /// </summary>
    public static class RebarUtils
    {
        /// <summary>
        /// Диаметр типа стержня (футы)
        /// </summary>
        /// <param name="rebarBarType">Тип стержня</param>
        /// <param name="diameterType">Какой диаметр</param>
        public static double GetDiameter(this RebarBarType rebarBarType, DiameterType diameterType = DiameterType.Nominal) =>
            diameterType == DiameterType.Nominal ? rebarBarType.BarNominalDiameter : rebarBarType.BarModelDiameter;
    }
}

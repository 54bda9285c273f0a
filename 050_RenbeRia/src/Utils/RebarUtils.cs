using System;
using Autodesk.Revit.DB.Structure;
using RenbeRia.Enums;

namespace RenbeRia.Utils
{
    /// <summary>
    /// Утилиты типов арматурных стержней
    /// </summary>
    public static class RebarUtils
    {
        /// <summary>
        /// Диаметр типа арматурного стержня (футы)
        /// </summary>
        /// <param name="rebarBarType">Тип арматурного стержня</param>
        /// <param name="diameterType">Номинальный диаметр или диаметр модели</param>
        public static double GetDiameter(this RebarBarType rebarBarType, DiameterType diameterType = DiameterType.Nominal) =>
            diameterType == DiameterType.Model ? rebarBarType.BarModelDiameter : rebarBarType.BarNominalDiameter;

        /// <summary>
        /// Номинальный диаметр типа арматурного стержня в миллиметрах
        /// </summary>
        public static double GetNominalDiameterInMm(this RebarBarType rebarBarType) =>
            Math.Round(rebarBarType.BarNominalDiameter.FtToMm(), 3);

        /// <summary>
        /// Задать номинальный диаметр и диаметр модели (футы)
        /// </summary>
        public static void SetDiameters(this RebarBarType rebarBarType, double nominalDiameter, double modelDiameter)
        {
            rebarBarType.BarNominalDiameter = nominalDiameter;
            rebarBarType.BarModelDiameter = modelDiameter;
        }
    }
}

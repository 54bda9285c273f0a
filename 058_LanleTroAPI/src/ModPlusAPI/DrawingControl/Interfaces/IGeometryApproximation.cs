using System.Collections.Generic;
using System.Windows;

namespace ModPlusAPI.DrawingControl.Interfaces
{
    /// <summary>
    /// Геометрия, заменяемая ломаной линией
    /// </summary>
    public interface IGeometryApproximation
    {
        /// <summary>
        /// Точки ломаной, отходящей от геометрии не более чем на заданный допуск
        /// </summary>
        /// <param name="rDefTolerance">Допуск аппроксимации</param>
        /// <returns>Точки ломаной по порядку; пустой список, если аппроксимация не удалась</returns>
        List<Point> GetApproximationPoints(double rDefTolerance = 0.001);
    }
}

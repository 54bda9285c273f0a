using System.Windows;

namespace ModPlusAPI.DrawingControl.Interfaces
{
    /// <summary>
    /// Система координат, в которой рисуется геометрия
    /// </summary>
    public interface ICoordinateSystem
    {
        /// <summary>
        /// Перевод точки из координат чертежа в локальные координаты (пиксели) контрола
        /// </summary>
        /// <param name="globalPnt">Точка в координатах чертежа</param>
        Point GetLocalPoint(Point globalPnt);

        /// <summary>
        /// Масштаб: число пикселей на единицу чертежа
        /// </summary>
        double GetScale();
    }
}

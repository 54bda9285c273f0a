using System.Windows;

namespace ModPlusAPI.DrawingControl.Interfaces
{
    /// <summary>
    /// Сведения о чертеже, нужные геометрии для удержания точек в его границах
    /// </summary>
    public interface IDrawingInfo
    {
        /// <summary>
        /// Чертеж ограничен
        /// </summary>
        bool IsLimited { get; }

        /// <summary>
        /// Левая нижняя точка чертежа (NaN по оси - граница не задана)
        /// </summary>
        Point BotLeftDrawingPoint { get; }

        /// <summary>
        /// Правая верхняя точка чертежа (NaN по оси - граница не задана)
        /// </summary>
        Point TopRightDrawingPoint { get; }
    }
}

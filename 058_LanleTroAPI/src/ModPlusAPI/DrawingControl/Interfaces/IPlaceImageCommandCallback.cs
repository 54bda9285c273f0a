using System.Windows.Media.Imaging;

namespace ModPlusAPI.DrawingControl.Interfaces
{
    /// <summary>
    /// Выбор изображения для команды размещения изображения вместо стандартного диалога
    /// </summary>
    public interface IPlaceImageCommandCallback
    {
        /// <summary>
        /// Выбрать изображение
        /// </summary>
        /// <returns>Изображение или null, если выбор отменен</returns>
        BitmapImage SelectImage();
    }
}

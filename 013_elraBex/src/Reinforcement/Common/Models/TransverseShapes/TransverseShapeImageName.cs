// ReSharper disable InconsistentNaming
namespace Reinforcement.Common.Models.TransverseShapes
{
    /// <summary>
    /// Имя изображения поперечной формы
    /// </summary>
    public enum TransverseShapeImageName
    {
        /// <summary>
        /// Горизонтальные - 2 ветви - прямой
        /// </summary>
        Horizontal_Two_Straight,

        /// <summary>
        /// Горизонтальные - 2 ветви - C-образный
        /// </summary>
        Horizontal_Two_Cshaped,

        /// <summary>
        /// Горизонтальные - 2 ветви - S-образный
        /// </summary>
        Horizontal_Two_Sshaped,

        /// <summary>
        /// Горизонтальные - 3 ветви
        /// </summary>
        Horizontal_Three,

        /// <summary>
        /// Горизонтальные - охват
        /// </summary>
        Horizontal_Girth,

        /// <summary>
        /// Горизонтальные - охват с перепуском 45 градусов
        /// </summary>
        Horizontal_Girth45,

        /// <summary>
        /// Вертикальные - 2 ветви - прямой
        /// </summary>
        Vertical_Two_Straight,

        /// <summary>
        /// Вертикальные - 2 ветви - C-образный
        /// </summary>
        Vertical_Two_Cshaped,

        /// <summary>
        /// Вертикальные - 2 ветви - S-образный
        /// </summary>
        Vertical_Two_Sshaped,

        /// <summary>
        /// Вертикальные - 3 ветви
        /// </summary>
        Vertical_Three,

        /// <summary>
        /// Вертикальные - охват
        /// </summary>
        Vertical_Girth,

        /// <summary>
        /// Круглый - охват
        /// </summary>
        Circle_Girth,

        /// <summary>
        /// Круглый - спираль
        /// </summary>
        Circle_Spiral,

        /// <summary>
        /// Горизонтальные - охват всех стержней ряда
        /// </summary>
        All_Horizontal,

        /// <summary>
        /// Вертикальные - охват всех стержней ряда
        /// </summary>
        All_Vertical
    }
}

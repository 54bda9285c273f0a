namespace Reinforcement.Common.Models.Intersections
{
    /// <summary>
    /// Интерфейс, описывающий пересечения
    /// </summary>
    public interface IIntersectionsGroup
    {
        /// <summary>
        /// Вариант - Выбран
        /// </summary>
        bool Selected { get; set; }

        /// <summary>
        /// Доступен ли элемент для выбора
        /// </summary>
        bool CanBeSelected { get; }
    }
}

namespace Reinforcement.Common.Models.Intersections
{
    /// <summary>
    /// Интерфейс рабочей группы пересечений
    /// </summary>
    public interface IIntersectionsGroup
    {
        /// <summary>
        /// Группа выбрана
        /// </summary>
        bool Selected { get; set; }
        
        /// <summary>
        /// Можно ли выбрать группу пользователю
        /// </summary>
        bool CanBeSelected { get;}
    }
}

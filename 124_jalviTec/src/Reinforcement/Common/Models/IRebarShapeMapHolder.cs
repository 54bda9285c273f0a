namespace Reinforcement.Common.Models
{
    /// <summary>
    /// Интерфейс форм. Для изменения правил загиба
    /// </summary>
    public interface IRebarShapeMapHolder
    {
        /// <summary>
        /// Name and DisplayName are separate strings and may differ.
        /// </summary>
        string Name { get; }
        string DisplayName { get; }
    }
}

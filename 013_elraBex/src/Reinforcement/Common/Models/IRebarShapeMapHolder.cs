namespace Reinforcement.Common.Models
{
    /// <summary>
    /// Интерфейс для объектов, имеющих доступ к карте форм арматурных стержней
    /// </summary>
    public interface IRebarShapeMapHolder
    {
        /// <summary>
        /// Имя (техническое)
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Имя (отображаемое)
        /// </summary>
        string DisplayName { get; }

    }
}

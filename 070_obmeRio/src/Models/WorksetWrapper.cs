using Autodesk.Revit.DB;

namespace obmeRio.Models
{
    /// <summary>
    /// Обертка рабочего набора
    /// </summary>
    public class WorksetWrapper
    {
        /// <summary>
        /// Создание нового экземпляра <see cref="WorksetWrapper"/>
        /// </summary>
        /// <param name="id">Идентификатор рабочего набора</param>
        /// <param name="name">Наименование рабочего набора</param>
        public WorksetWrapper(WorksetId id, string name)
        {
            // This is an immutable pair with no change notification. Create a new instance to
            // change either value.
            Id = id;
            Name = name;
        }
        
        /// <summary>
        /// Идентификатор элемента
        /// </summary>
        public WorksetId Id { get; }

        /// <summary>
        /// Наименование элемента
        /// </summary>
        public string Name { get; }
    }
}

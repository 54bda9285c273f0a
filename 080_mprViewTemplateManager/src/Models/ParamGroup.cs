namespace mprViewTemplateManager.Models
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Группа параметров
    /// </summary>
    /// <typeparam name="T">Тип элементов</typeparam>
    public class ParamGroup<T>
    {
        /// <summary>
        /// Инициализация нового экземпляра класса <see cref="ParamGroup{T}"/>
        /// </summary>
        /// <param name="name">Название группы</param>
        /// <param name="items">Элементы</param>
        public ParamGroup(string name, IEnumerable<T> items)
        {
            Name = name;
            // Items are copied once at construction, so later changes to the source sequence do
            // not show here.
            Items = items.ToList();
        }

        /// <summary>
        /// Название
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Коллекция элементов
        /// </summary>
        public List<T> Items { get; }

        /// <summary>
        /// Количество элементов
        /// </summary>
        public int Count => Items.Count;
    }
}

namespace belviRex.Models.Views
{
    /// <summary>
    /// Элемент дерева видов диспетчера проекта: вид или группа видов
    /// </summary>
    public interface IBrowserItem
    {
        /// <summary>
        /// Имя
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Виден ли элемент при поиске
        /// </summary>
        bool IsVisible { get; set; }
    }
}

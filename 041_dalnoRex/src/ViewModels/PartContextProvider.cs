using dalnoRex.Enums;

namespace dalnoRex.ViewModels
{
    using System.Windows.Controls;

    /// <summary>
    /// Класс для выбора окна раздела
    /// </summary>
    public class PartContextProvider
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PartContextProvider"/> class.
        /// </summary>
        /// <param name="partContextType">Тип раздела</param>
        /// <param name="displayName">Название для отображения</param>
        /// <param name="description">Описание</param>
        public PartContextProvider(PartContextType partContextType, string displayName, string description)
        {
            PartContextType = partContextType;
            DisplayName = displayName;
            Description = description;
        }

        /// <summary>
        /// Тип раздела
        /// </summary>
        public PartContextType PartContextType { get; }

        /// <summary>
        /// Название для отображения
        /// </summary>
        public string DisplayName { get; }

        /// <summary>
        /// Описание
        /// </summary>
        public string Description { get; }

        /// <summary>
        /// Конетнер содержимого
        /// </summary>
        public ContentControl ContentControl { get; set; }
    }
}

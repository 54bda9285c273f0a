namespace RenbeRia.Enums
{
    /// <summary>
    /// Область выбора элементов
    /// </summary>
    public enum ElementsSelectionScope
    {
        /// <summary>Выбранные до запуска команды</summary>
        PreSelected,

        /// <summary>Выбрать в модели</summary>
        Selected,

        /// <summary>Все на активном виде</summary>
        InActiveView,

        /// <summary>Все в модели</summary>
        InModel
    }
}

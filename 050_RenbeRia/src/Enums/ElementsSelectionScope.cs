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
        InModel,

        /// <summary>Выбранные до запуска команды (то же, что <see cref="PreSelected"/>)</summary>
        Active = PreSelected,

        /// <summary>Выбрать в модели (то же, что <see cref="Selected"/>)</summary>
        Manual = Selected,

        /// <summary>Все, что собирает активный вид (то же, что <see cref="InActiveView"/>)</summary>
        WholeProject = InActiveView
    }
}

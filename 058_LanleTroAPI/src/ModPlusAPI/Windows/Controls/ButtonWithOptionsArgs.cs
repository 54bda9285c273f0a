namespace ModPlusAPI.Windows.Controls
{
    using Enums;
    using ModPlusStyle.Controls;

    /// <summary>
    /// Аргументы команды кнопки с вариантами: окно, в котором нажата кнопка, и выбранный вариант
    /// </summary>
    public class ButtonWithOptionsArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ButtonWithOptionsArgs"/> class.
        /// </summary>
        /// <param name="window">Окно, в котором нажата кнопка</param>
        /// <param name="option">Выбранный вариант</param>
        public ButtonWithOptionsArgs(ModPlusWindow window, ButtonOption option)
        {
            Window = window;
            Option = option;
        }

        /// <summary>
        /// Окно, в котором нажата кнопка
        /// </summary>
        public ModPlusWindow Window { get; }

        /// <summary>
        /// Выбранный вариант
        /// </summary>
        public ButtonOption Option { get; }
    }
}

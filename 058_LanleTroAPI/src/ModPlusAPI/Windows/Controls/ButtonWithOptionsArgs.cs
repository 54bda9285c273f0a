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
        /// Initializes a new instance of the <see cref="ButtonWithOptionsArgs"/> class without a window (the
        /// constructor names no WPF type, so it runs where WPF doesn't load)
        /// </summary>
        /// <param name="option">Выбранный вариант</param>
        public ButtonWithOptionsArgs(ButtonOption option)
        {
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

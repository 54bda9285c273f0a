namespace mprInteriorPlanDimensions.View
{
    using System;
    using System.Windows.Threading;

    /// <summary>
    /// Вызовы окна хода выполнения из потока обработки. Окно создается в своем потоке и может еще не
    /// существовать (null): тогда вызов пропускается
    /// </summary>
    public static class ProgressWindowExtensions
    {
        /// <summary>
        /// Показать шаг обработки
        /// </summary>
        /// <param name="window">Окно</param>
        /// <param name="step">Номер шага ("3/11")</param>
        /// <param name="text">Текст шага</param>
        /// <param name="value">Значение основной полосы</param>
        public static void SetStep(this ProgressWindow window, string step, string text, int value) => Invoke(window, () =>
        {
            window.TbStep.Text = step;
            window.TbStepText.Text = text;
            window.ProgressBar.Value = value;
        });

        /// <summary>
        /// Число шагов внутри шага обработки
        /// </summary>
        /// <param name="window">Окно</param>
        /// <param name="maximum">Число шагов</param>
        public static void SetSubProgressMaximum(this ProgressWindow window, int maximum) =>
            Invoke(window, () => window.SubProgress.Maximum = maximum);

        /// <summary>
        /// Шаг внутри шага обработки
        /// </summary>
        /// <param name="window">Окно</param>
        /// <param name="value">Шаг</param>
        public static void SetSubProgressValue(this ProgressWindow window, int value) =>
            Invoke(window, () => window.SubProgress.Value = value);

        /// <summary>
        /// Дать окну отрисоваться
        /// </summary>
        /// <param name="window">Окно</param>
        public static void DoEvents(this ProgressWindow window) =>
            window?.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => { }));

        /// <summary>
        /// Закрыть окно
        /// </summary>
        /// <param name="window">Окно</param>
        public static void CloseIt(this ProgressWindow window) => Invoke(window, window.Close);

        private static void Invoke(ProgressWindow window, Action action)
        {
            if (window == null)
                return;
            if (window.Dispatcher.CheckAccess())
                action();
            else
                window.Dispatcher.Invoke(action);
        }
    }
}

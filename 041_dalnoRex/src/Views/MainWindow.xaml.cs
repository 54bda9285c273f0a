namespace dalnoRex.Views
{
    using System;
    using System.Windows;
    using System.Windows.Threading;
    using ViewModels;

    /// <summary>
    /// Главное окно плагина: разделы создания и редактирования параметров и полоса хода выполнения
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MainWindow"/> class.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            ContentRendered += (_, _) => ((MainContext)DataContext).RenderingCommand.Execute(null);
            Closing += (_, _) => ((MainContext)DataContext).ClosingCommand.Execute(null);
        }

        /// <summary>
        /// Показать или скрыть полосу хода выполнения
        /// </summary>
        /// <param name="isVisible">Показать</param>
        public void SetProgressVisibility(bool isVisible)
        {
            GridProgress.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
            if (!isVisible)
            {
                TbProgressFirst.Text = string.Empty;
                TbProgressSecond.Text = string.Empty;
                ProgressBar.Value = 0;
            }

            Refresh();
        }

        /// <summary>
        /// Задать число шагов
        /// </summary>
        /// <param name="maximum">Число шагов</param>
        public void SetProgressMaximum(int maximum)
        {
            ProgressBar.Maximum = maximum;
            ProgressBar.Value = 0;
            Refresh();
        }

        /// <summary>
        /// Задать пройденный шаг
        /// </summary>
        /// <param name="value">Номер шага</param>
        public void SetProgressValue(int value)
        {
            ProgressBar.Value = value;
            Refresh();
        }

        /// <summary>
        /// Текст над полосой (что обрабатывается)
        /// </summary>
        /// <param name="text">Текст</param>
        public void SetProgressFirstText(string text)
        {
            TbProgressFirst.Text = text;
            Refresh();
        }

        /// <summary>
        /// Текст под полосой (текущий шаг)
        /// </summary>
        /// <param name="text">Текст</param>
        public void SetProgressSecondText(string text)
        {
            TbProgressSecond.Text = text;
            Refresh();
        }

        /// <summary>
        /// The work runs in the window's thread, so the window is let draw the progress before the next step.
        /// </summary>
        private void Refresh() => Dispatcher.Invoke(DispatcherPriority.Render, new Action(() => { }));
    }
}

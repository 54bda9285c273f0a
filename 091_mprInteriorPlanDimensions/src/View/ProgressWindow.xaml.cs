namespace mprInteriorPlanDimensions.View
{
    /// <summary>
    /// Окно хода выполнения: шаг обработки и ход внутри шага. Окно работает в своем потоке
    /// </summary>
    public partial class ProgressWindow
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ProgressWindow"/> class.
        /// </summary>
        public ProgressWindow()
        {
            InitializeComponent();
        }
    }
}

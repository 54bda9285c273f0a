namespace mprCommands.UI
{
    /// <summary>
    /// Панель команд: поиск, все команды, последние и избранные
    /// </summary>
    public partial class PanelModeControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PanelModeControl"/> class.
        /// </summary>
        public PanelModeControl()
        {
            InitializeComponent();
        }
    }
}

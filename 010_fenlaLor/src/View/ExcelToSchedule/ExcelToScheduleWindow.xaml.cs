namespace fenlaLor.View.ExcelToSchedule
{
    using ModPlusStyle.Controls;

    /// <summary>
    /// Окно для привязки выбранного свойства к параметру проекта
    /// </summary>
    public partial class ExcelToScheduleWindow : ModPlusWindow
    {
        /// <summary>
        /// Инициализация класса <see cref="ExcelToScheduleWindow"/>
        /// </summary>
        public ExcelToScheduleWindow()
        {
            InitializeComponent();
            // The title is looked up by the connector's name string, unlike the view window, which
            // passes the connector instance.
            Title = ModPlusAPI.Language.GetPluginLocalName(ModPlusConnector.Instance.Name);
        }
    }
}

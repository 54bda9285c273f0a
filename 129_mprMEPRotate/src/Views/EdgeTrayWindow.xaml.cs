namespace mprMEPRotate.Views
{
    using ModPlusAPI;

    /// <summary>
    /// Окно поворота лотков на ребро
    /// </summary>
    public partial class EdgeTrayWindow
    {
        public EdgeTrayWindow()
        {
            InitializeComponent();
            Title = Language.GetPluginLocalName(ModPlusConnector.Instance.Name, 3);
        }

        /// <summary>
        /// Показать окно модально над окном Revit
        /// </summary>
        /// <returns>True - нажата кнопка "Принять"</returns>
        public bool? ShowModal() => RenbeRia.ModPlus.ShowModal(this);
    }
}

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
    }
}

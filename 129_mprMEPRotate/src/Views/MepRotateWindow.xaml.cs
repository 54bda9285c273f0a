namespace mprMEPRotate.Views
{
    using ModPlusAPI;

    /// <summary>
    /// Окно поворота элементов вокруг соединения
    /// </summary>
    public partial class MepRotateWindow
    {
        public MepRotateWindow()
        {
            InitializeComponent();
            Title = Language.GetPluginLocalName(ModPlusConnector.Instance.Name, 1);
        }
    }
}

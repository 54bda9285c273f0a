namespace zenneTec.Views
{
    using ModPlusAPI;
    using ModPlusAPI.Abstractions;

    /// <summary>
    /// Окно проверки размеров врезок
    /// </summary>
    public partial class TapSizeCheckWindow : IClosable
    {
        public TapSizeCheckWindow()
        {
            InitializeComponent();
            Title = Language.GetPluginLocalName(ModPlusConnector.Instance.Name, 2);
        }

        void IClosable.Close() => Close();
    }
}

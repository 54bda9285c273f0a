// One source for mpSheetNumbers (AutoCAD) and solnoriaSheetNumbers (nanoCAD, symbol NANOCAD); each has its XAML.
#if NANOCAD
namespace solnoriaSheetNumbers
#else
namespace mpSheetNumbers
#endif
{
    using System.Windows;
    using ModPlusAPI;

    /// <summary>
    /// Окно нумерации листов
    /// </summary>
    public partial class SheetNumberMainWindow
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SheetNumberMainWindow"/> class.
        /// </summary>
        public SheetNumberMainWindow()
        {
            InitializeComponent();
            Title = Language.GetPluginLocalName(new ModPlusConnector());
            var context = new SheetNumbersContext();
            DataContext = context;
            DgSheets.ItemsSource = context.IsModel ? context.ModelSheets : context.LayoutSheets;
        }

        private void BtApply_OnClick(object sender, RoutedEventArgs e)
        {
            ((SheetNumbersContext)DataContext).Apply();
            Close();
        }
    }
}

namespace dalnoRex.Views
{
    using System.Windows.Controls;
    using ModPlusAPI;
    using PartContexts;

    /// <summary>
    /// Окно редактора типоразмеров и параметров текущего семейства
    /// </summary>
    public partial class FamilyEditorWindow
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FamilyEditorWindow"/> class.
        /// </summary>
        public FamilyEditorWindow()
        {
            InitializeComponent();
            Title = Language.GetPluginLocalName(ModPlusConnector.Instance.Name, 1);
        }

        private void DgParameters_OnCellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            ((EditFamilyContext)DataContext).ValueEditEndingCommand.Execute(e);
        }
    }
}

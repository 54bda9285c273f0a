namespace belviRex.View.Windows
{
    using System.Windows.Controls;
    using ModPlusAPI;
    using ModPlusAPI.Windows;

    /// <summary>
    /// Окно создания избранных полей
    /// </summary>
    public partial class FavoriteFields
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FavoriteFields"/> class.
        /// </summary>
        /// <param name="isInFormulaEditor">A value indicating whether the window is opened from the formula editor.</param>
        public FavoriteFields(bool isInFormulaEditor = false)
        {
            InitializeComponent();
            // Accepting is disabled when opened from the formula editor until a field is selected.
            BtAccept.IsEnabled = !isInFormulaEditor;
            Title = Language.GetItem("t49");
            // The context saves the list on closing, or cancels the closing while keys clash.
            Closing += (_, e) => ((FavoriteFieldsContext)DataContext).OnClosingCommand.Execute(e);
        }

        private void FieldKey_OnPreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            // The angle brackets are blocked in field keys, as typed text is rejected here.
            if (e.Text is ">" or "<")
                e.Handled = true;
        }

        private void LbFields_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Accept is enabled only while at least one field is selected, in either opening mode.
            BtAccept.IsEnabled = LbFields.SelectedItems.Count > 0;
        }
    }
}

/*
 * Code-behind for the notes window: it titles the window with the plugin's localized name, applies
 * styling and language providers to the resources of the element named NotesMainControl, toggles
 * the settings flyout, and reacts to the text-style combo box. On a style change it opens the
 * chosen style in the active drawing and shows the TbIsAnnot element only for a non-annotative
 * style, matching InsertMText, which scales sizes only for such styles.
 */
using System.Windows;
using System.Windows.Controls;
using ModPlus.Helpers;
using ModPlusAPI.Windows;
using ModPlusAPI.Windows.Helpers;
using ModPlusStyle.Controls;

namespace mpNotes
{
    /// <inheritdoc />
    /// <summary>
    /// Логика взаимодействия для MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        /// <inheritdoc />
        public MainWindow()
        {
            InitializeComponent();
            Title = ModPlusAPI.Language.GetPluginLocalName(ModPlusConnector.Instance);
            WindowHelpers.ChangeStyleForResourceDictionary(NotesMainControl.Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(NotesMainControl.Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(NotesMainControl.Resources, "LangCommon");
        }

        private void BtSettings_OnClick(object sender, RoutedEventArgs e)
        {
            FlyoutSettings.IsOpen = !FlyoutSettings.IsOpen;
        }

        private void CbTextStyle_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is ComboBox comboBox)
            {
                // A cleared selection (index -1) is ignored; this check runs only when the sender
                // is a ComboBox.
                if (comboBox.SelectedIndex == -1)
                    return;
            }

            var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            // With no active drawing the style cannot be looked up, so the handler stops.
            if (doc == null)
                return;
            var db = doc.Database;
            try
            {
                using (doc.LockDocument())
                using (Autodesk.AutoCAD.DatabaseServices.Transaction tr = db.TransactionManager.StartTransaction())
                {
                    var ts = (Autodesk.AutoCAD.DatabaseServices.TextStyleTable)tr.GetObject(
                        db.TextStyleTableId,
                        Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead);
                    // The name is taken from CbTextStyle itself; a name missing from the table
                    // makes the indexer throw, which is reported without rethrowing.
                    var tsr = (Autodesk.AutoCAD.DatabaseServices.TextStyleTableRecord)tr.GetObject(
                        ts[CbTextStyle.SelectedItem.ToString()],
                        Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead);
                    TbIsAnnot.Visibility = tsr.Annotative == Autodesk.AutoCAD.DatabaseServices.AnnotativeStates.False
                        ? Visibility.Visible
                        : Visibility.Collapsed;
                    tr.Commit();
                }
            }
            catch (System.Exception exception)
            {
                ExceptionBox.ShowInExceptionBox(exception);
            }
        }
    }
}

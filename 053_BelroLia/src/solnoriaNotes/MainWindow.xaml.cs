/*
 * Window that hosts the notes control. It sets the localized title, applies style and language
 * resources to the embedded control, and toggles the settings flyout. It also shows the TbIsAnnot
 * element when the chosen text style is not annotative, which is the case where InsertMText
 * multiplies text size by the drawing scale.
 */
using System.Windows;
using System.Windows.Controls;
using Exception = System.Exception;
using Application = HostMgd.ApplicationServices.Application;
using HostMgd.ApplicationServices;
using ModPlusAPI;
using ModPlusAPI.Windows;
using ModPlusAPI.Windows.Helpers;
using Teigha.DatabaseServices;

namespace solnoriaNotes
{
    /// <summary>
    /// Логика взаимодействия для MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        public MainWindow()
        {
            InitializeComponent();

            Title = Language.GetPluginLocalName(ModPlusConnector.Instance);
            // Стиль
            WindowHelpers.ChangeStyleForResourceDictionary(NotesMainControl.Resources);
            // Язык
            Language.SetLanguageProviderForResourceDictionary(NotesMainControl.Resources);
            Language.SetLanguageProviderForResourceDictionary(NotesMainControl.Resources, "LangCommon");
        }
        
        private void BtSettings_OnClick(object sender, RoutedEventArgs e)
        {
            // Each click flips the flyout between open and closed.
            FlyoutSettings.IsOpen = !FlyoutSettings.IsOpen;
        }

        private void CbTextStyle_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index -1 means no style is selected, so there is nothing to check.
            if (sender is ComboBox { SelectedIndex: -1 })
                return;

            var acDoc = Application.DocumentManager.MdiActiveDocument;
            // With no active drawing, for example when all documents are closed, the element keeps
            // its current visibility.
            if (acDoc == null)
                return;
            var acCurDb = acDoc.Database;
            // Any error while looking up the style is shown in an exception box instead of
            // propagating out of the event handler.
            try
            {
                using (acDoc.LockDocument())
                {
                    var acTrans = acCurDb.TransactionManager.StartTransaction();

                    using (acTrans)
                    {
                        var acTxtStyleTbl = (TextStyleTable) acTrans.GetObject(
                            acCurDb.TextStyleTableId,
                            OpenMode.ForRead);
                        var acTxtStyleTblRec = (TextStyleTableRecord) acTrans.GetObject(
                            acTxtStyleTbl[CbTextStyle.SelectedItem.ToString()],
                            OpenMode.ForRead);
                        TbIsAnnot.Visibility = acTxtStyleTblRec.Annotative == AnnotativeStates.False
                            ? Visibility.Visible
                            : Visibility.Collapsed;

                        // Nothing is modified; the commit only ends the read-only transaction.
                        acTrans.Commit();
                    }
                }
            }
            catch (Exception exception)
            {
                ExceptionBox.ShowInExceptionBox(exception);
            }
        }
    }
}

/*
 * Code-behind for the window that lists product items, used either for inserting (allowedCreation
 * true) or only for viewing. FillDocumentItems rebuilds the grid from a database document: one
 * read-only column per symbol, and rows taken from the document's "Item" XML elements. It then
 * selects the row whose Prop1 matches the requested value, or else the first row. The other
 * handlers move focus between the window and the drawing, restrict what can be typed into the
 * number and mass fields, and toggle the search flyout.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using Autodesk.AutoCAD.Internal;
using norbeRa;

namespace mpProductInsert.View
{
    using System.Windows.Input;
    using ModPlusAPI;
    using ModPlusStyle.Controls;

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : ModPlusWindow
    {
        /// <summary>
        /// Конструктор окна
        /// </summary>
        public MainWindow(bool allowedCreation)
        {
            InitializeComponent();
            // The title key depends on the mode: "h5" when creation is allowed, "h36" when viewing
            // only.
            Title = Language.GetItem(allowedCreation ? "h5" : "h36");
        }

        /// <summary>
        /// Заполняем данные для нужного документа
        /// </summary>
        public void FillDocumentItems(DbDocument baseDocument, string propOneToSelect)
        {
            // Clearing first keeps columns from a previously shown document from piling up.
            ClearDocumentItems();

            // Порядок колонок - порядок свойств в списке Symbols
            for (var i = 1; i <= baseDocument.SymbolCount; i++)
            {
                // Column i is headed by the i-th symbol and bound through the XElement Attribute
                // indexer to attribute Prop{i}; with SymbolCount 3 the columns show Prop1, Prop2
                // and Prop3.
                var column = new DataGridTextColumn
                {
                    IsReadOnly = true,
                    Header = baseDocument.Symbols.ElementAt(i - 1),
                    Binding = new System.Windows.Data.Binding($"Attribute[Prop{i}].Value")
                };
                DgItems.Columns.Add(column);
            }

            // Rows are the direct child elements named "Item" of the document's Items element.
            DgItems.ItemsSource = baseDocument.Items.Elements("Item");
            if (DgItems.Items.Count > 0)
            {
                if (!string.IsNullOrEmpty(propOneToSelect))
                {
                    bool selected = false;
                    for (var index = 0; index < DgItems.Items.Count; index++)
                    {
                        // The first row whose Prop1 exactly equals the requested value is chosen;
                        // a row without Prop1 never matches.
                        if (DgItems.Items[index] is XElement itemEl && 
                            (itemEl.Attribute("Prop1")?.Value.Equals(propOneToSelect) ?? false))
                        {
                            DgItems.SelectedIndex = index;
                            DgItems.ScrollIntoView(DgItems.Items[index]);
                            selected = true;
                            break;
                        }
                    }
                    // If no row matches, the first row is selected instead.
                    if (!selected) DgItems.SelectedIndex = 0;
                }
                else
                {
                    DgItems.SelectedIndex = 0;
                }
            }
        }

        /// <summary>
        /// Очищаем данные о документе
        /// </summary>
        public void ClearDocumentItems()
        {
            DgItems.Columns.Clear();
            DgItems.ItemsSource = null;
        }

        /// <summary>
        /// Taking focus on mouse enter and returning it to the drawing on leave lets the user move
        /// between the window and the drawing without clicking.
        /// </summary>
        private void Window_MouseEnter(object sender, MouseEventArgs e)
        {
            Focus();
        }

        private void Window_MouseLeave(object sender, MouseEventArgs e)
        {
            Utils.SetFocusToDwgView();
        }

        private void MainWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            // After the first layout the window stops sizing to its content, so rebuilding grid
            // columns does not resize it.
            SizeToContent = SizeToContent.Manual;
        }

        private void TbNumber_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Typed text that does not parse as a short is rejected, which blocks letters and a
            // lone minus sign.
            if (!short.TryParse(e.Text, out _))
            {
                e.Handled = true;
            }
        }

        private void TbNumber_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Space is blocked here because a WPF TextBox does not route a space through
            // PreviewTextInput.
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }

        private void CbCMass_OnGotFocus(object sender, RoutedEventArgs e)
        {
            if (sender is ComboBox comboBox)
            {
                // The editable combo box's inner text box is found by its template part name and
                // limited to 5 characters.
                if (comboBox.Template.FindName("PART_EditableTextBox", comboBox) is TextBox textBox)
                {
                    textBox.MaxLength = 5;
                }
            }
        }

        private void BtOpenSearchPanel_OnClick(object sender, RoutedEventArgs e)
        {
            // The search box receives focus after every toggle, including when the flyout closes.
            FlyoutSearch.IsOpen = !FlyoutSearch.IsOpen;
            TbSearchTxt.Focus();
        }
    }
}

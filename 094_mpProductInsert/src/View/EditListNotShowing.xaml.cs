/*
 * Dialog for choosing which documents, across all database sections, are hidden. It receives the
 * ids that are currently hidden. On load it builds one flag per document for every section, and
 * the combo box filters the list to the chosen section. Accept writes the ids of all unflagged
 * documents to the user config as a comma-separated string, while Cancel closes without saving
 * anything.
 */
namespace mpProductInsert.View
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using ModPlusStyle.Controls;
    using Models;
    using ModPlusAPI;

    /// <summary>
    /// Interaction logic for EditListNotShowing.xaml
    /// </summary>
    public partial class EditListNotShowing : ModPlusWindow
    {
        /// <summary>
        /// Read only to set the initial flags; the passed list is not modified.
        /// </summary>
        private readonly List<int> _idListNotShowing;
        private readonly IEnumerable<DbSectionWrapper> _dbSections;
        /// <summary>
        /// One flat list for all sections, so flags changed in one section survive switching to
        /// another and are all saved together.
        /// </summary>
        private List<DocToShow> _listToShow;

        /// <summary>
        /// .ctor
        /// </summary>
        public EditListNotShowing(List<int> list, IEnumerable<DbSectionWrapper> dbSections)
        {
            InitializeComponent();
            _idListNotShowing = list;
            _dbSections = dbSections;
            CbDataBases.ItemsSource = _dbSections;
        }

        private void EditListNotShowing_OnLoaded(object sender, RoutedEventArgs e)
        {
            _listToShow = new List<DocToShow>();
            foreach (var dbSection in _dbSections)
            {
                foreach (var document in dbSection.DbSection.Documents.OrderBy(d => d.DocumentNumber))
                {
                    _listToShow.Add(new DocToShow(document, !_idListNotShowing.Contains(document.Id)));
                }
            }

            // Selecting index 0 raises SelectionChanged, which binds the first section's
            // documents.
            CbDataBases.SelectedIndex = 0;
        }

        private void CbDataBases_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Binding();
        }

        /// <summary>
        /// Привязка списка документов выбранной базы
        /// </summary>
        private void Binding()
        {
            var dbSectionName = ((DbSectionWrapper)CbDataBases.SelectedItem).DbSection.Name;
            // A document belongs to the selected section when its DataBaseName equals the section
            // name.
            LbDocList.ItemsSource = _listToShow.Where(x => x.Document.DataBaseName.Equals(dbSectionName));
        }

        private void SaveToSettings()
        {
            // For example, if the documents with ids 3 and 7 are unchecked, the string is "3,7,"
            // and trimming gives "3,7"; with none unchecked, an empty string is saved.
            var idNotShowingListString = _listToShow
                .Where(docToShow => !docToShow.Show)
                .Aggregate(string.Empty,
                    (current, docToShow) => $"{current}{docToShow.Document.Id},");
            UserConfigFile.SetValue(
                "mpProductInsert",
                "idNotShowing",
                idNotShowingListString.TrimEnd(','),
                true);
        }

        private void BtAccept_OnClick(object sender, RoutedEventArgs e)
        {
            SaveToSettings();
            DialogResult = true;
            Close();
        }

        private void BtCancel_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}

/*
 * Dialog for choosing which database documents stay hidden. It starts from the hidden ids passed
 * in and builds one DocToShow per document across all sections. It then shows the documents of the
 * section picked in the combo box. On accept it writes the ids of documents marked hidden back to
 * user settings as a comma-separated string.
 */
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Linq;
using ModPlusAPI;
using ModPlusStyle.Controls;
using miveZo.Models;

namespace miveZo.View
{
    public partial class EditListNotShowing : ModPlusWindow
    {
        private readonly List<int> _idListNotShowing;
        private readonly IEnumerable<DbSectionWrapper> _dbSections;
        private List<DocToShow> _listToShow;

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
                foreach (var dbDocument in dbSection.DbSection.Documents.OrderBy(d => d.DocumentNumber))
                {
                    // A document is shown unless its id is in the hidden list, and within each
                    // section documents are ordered by DocumentNumber.
                    _listToShow.Add(new DocToShow(dbDocument, !_idListNotShowing.Contains(dbDocument.Id)));
                }
            }

            // Selecting the first section raises SelectionChanged, which runs the first Binding.
            CbDataBases.SelectedIndex = 0;
        }

        private void CbDataBases_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Binding();
        }
        
        private void Binding()
        {
            string dbSectionName = ((DbSectionWrapper) CbDataBases.SelectedItem).DbSection.Name;
            // Documents are matched to the section by name. The entries are the same DocToShow
            // objects held in _listToShow, so any change to their Show flags is seen by
            // SaveToSettings.
            LbDocList.ItemsSource = _listToShow.Where(x => x.Document.DataBaseName.Equals(dbSectionName));
        }

        // Сохранение внесенных изменений
        private void SaveToSettings()
        {
            // With hidden ids 3 and 7 this builds "3,7," and the trim leaves "3,7". With nothing
            // hidden the stored value is empty.
            var result =
                _listToShow.Where(
                    docToShow => !docToShow.Show).Aggregate(
                        string.Empty,
                        (current, docToShow) => $"{current}{docToShow.Document.Id},");

            UserConfigFile.SetValue("mpProductInsert", "idNotShowing", result.TrimEnd(','), true);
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

/*
 * Dialog for choosing which documents stay hidden, grouped by database section. On load, one
 * DocToShow wrapper is built per document across all sections, marked visible unless its Id is in
 * the hidden list passed in. Selecting a section in the combo box shows only that section's
 * wrappers. On accept, the Ids of every wrapper still marked hidden, across all sections, are
 * written to the user config as a comma-separated string.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ModPlusAPI;
using miveZo.Models;

namespace miveZo.View
{
    /// <summary>
    /// Interaction logic for EditListNotShowing.xaml
    /// </summary>
    public partial class EditListNotShowing
    {
        /// <summary>
        /// Read only to set the initial flags; the list itself is never changed here.
        /// </summary>
        private readonly List<int> _idListNotShowing;
        private readonly IEnumerable<DbSectionWrapper> _dbSections;
        /// <summary>
        /// Built once on Loaded and shared by every section view, so flags changed in one section
        /// are kept after switching to another.
        /// </summary>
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
            foreach (var listSection in _dbSections)
            {
                // Documents are sorted by DocumentNumber within each section, and sections stay in
                // the order given.
                foreach (var document in listSection.DbSection.Documents.OrderBy(d => d.DocumentNumber))
                {
                     _listToShow.Add(new DocToShow(document, !_idListNotShowing.Contains(document.Id)));
                }
            }
            // Selecting the first section raises SelectionChanged, which performs the first
            // binding.
            CbDataBases.SelectedIndex = 0;
        }

        private void CbDataBases_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
           Binding();
        }

        private void Binding()
        {
            var dbSectionName = ((DbSectionWrapper) CbDataBases.SelectedItem).DbSection.Name;
            // Filtering matches the document's DataBaseName to the section Name exactly and
            // case-sensitively, and the lazy query reuses the same wrapper objects.
            LbDocList.ItemsSource = _listToShow.Where(x => x.Document.DataBaseName.Equals(dbSectionName));
        }

        private void SaveToSettings()
        {
            // For example, hidden Ids 3 and 7 build "3,7," and trimming gives "3,7"; with none
            // hidden an empty string is stored.
            var value = _listToShow.Where(docToShow => docToShow.Show == false)
                .Aggregate(string.Empty,
                    (current, docToShow) => current + $"{docToShow.Document.Id},");
            UserConfigFile.SetValue("mpProductInsert", "idNotShowing", value.TrimEnd(','), true);
        }

        private void BtAccept_OnClick(object sender, RoutedEventArgs e)
        {
            // Update settings
            SaveToSettings();
            DialogResult = true;
            Close();
        }

        private void BtCancel_OnClick(object sender, RoutedEventArgs e)
        {
            // Do not update settings
            DialogResult = false;
            Close();
        }
    }
}

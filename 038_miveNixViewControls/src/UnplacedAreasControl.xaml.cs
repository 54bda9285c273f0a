/*
 * Code-behind for a WPF control that lists areas as SpatialElementWrapper items in DgAreas.
 * Selection changes and search text changes both call one recount of selected items whose
 * IsVisible is true. That count is shown in TbSelectedCount and enables BtRemoveSelected only when
 * it is greater than zero.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Autodesk.Revit.DB;
using miveNix.Models;
using RenbeRia;
using ModPlusAPI.Windows.Helpers;
using ModPlusAPI;

namespace miveNix.View.Controls
{
    /// <summary>
    /// Interaction logic for UnplacedAreasControl.xaml
    /// </summary>
    public partial class UnplacedAreasControl
    {
        public UnplacedAreasControl()
        {
            // The styling and language calls act on Resources, so they come after
            // InitializeComponent has loaded the XAML.
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }

        private void DgAreas_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            OnSelectionOrSeachChanged();
        }

        private void TbSearch_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            OnSelectionOrSeachChanged();
        }

        private void OnSelectionOrSeachChanged()
        {
            // For example, 2 selected wrappers, both visible, give "2" and an enabled button.
            var c = DgAreas.SelectedItems.OfType<SpatialElementWrapper>().Count(p => p.IsVisible);
            TbSelectedCount.Text = c.ToString();
            BtRemoveSelected.IsEnabled = c > 0;
        }
    }
}

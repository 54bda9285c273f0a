/*
 * Code-behind for a WPF control that lists spaces as SpatialElementWrapper items in DgSpaces. The
 * grid's selection handler and the search box's text handler share one recount. That recount
 * counts selected wrappers with IsVisible true, shows the figure in TbSelectedCount and enables
 * BtRemoveSelected only for a positive figure.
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
    /// Interaction logic for UnplacedSpacesControl.xaml
    /// </summary>
    public partial class UnplacedSpacesControl
    {
        public UnplacedSpacesControl()
        {
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }

        private void DgSpaces_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            OnSelectionOrSeachChanged();
        }

        private void TbSearch_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            OnSelectionOrSeachChanged();
        }

        private void OnSelectionOrSeachChanged()
        {
            // Not-visible selected items are left out of the figure. For example, 4 selected with
            // 4 visible give 4, and 4 with none visible give 0.
            var c = DgSpaces.SelectedItems.OfType<SpatialElementWrapper>().Count(p => p.IsVisible);
            TbSelectedCount.Text = c.ToString();
            BtRemoveSelected.IsEnabled = c > 0;
        }
    }
}

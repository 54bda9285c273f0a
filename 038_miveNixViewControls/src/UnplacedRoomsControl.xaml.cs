/*
 * Code-behind for a WPF control that lists rooms as SpatialElementWrapper items in DgRooms. Edits
 * to the search box and changes to the grid selection both trigger one recount. That recount
 * counts selected wrappers with IsVisible true, displays the number and enables BtRemoveSelected
 * only when it is above zero.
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
    /// Interaction logic for UnplacedRoomsControl.xaml
    /// </summary>
    public partial class UnplacedRoomsControl
    {
        public UnplacedRoomsControl()
        {
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }

        private void DgRooms_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            OnSelectionOrSeachChanged();
        }

        private void TbSearch_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            OnSelectionOrSeachChanged();
        }

        private void OnSelectionOrSeachChanged()
        {
            // Items that are not SpatialElementWrapper are dropped by OfType. For example, 3
            // selected with 1 not visible display "2", and no selection displays "0" and disables
            // the button.
            var c = DgRooms.SelectedItems.OfType<SpatialElementWrapper>().Count(p => p.IsVisible);
            TbSelectedCount.Text = c.ToString();
            BtRemoveSelected.IsEnabled = c > 0;
        }
    }
}

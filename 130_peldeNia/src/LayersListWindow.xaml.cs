/*
 * Drives a WPF dialog in which the user builds or edits a named list of layers by ticking rows in
 * a grid and editing their properties. The caller sets Layers, IsReadOnly, LLayersNames and
 * OpenForChange before showing the window. On load, those layers become LayerForWindow rows in
 * _layersForWindows, which is the grid's ItemsSource. A view combo box either trims the list to
 * ticked rows or merges in every layer of the active drawing's layer table. Buttons toggle flags
 * or open host color, linetype and lineweight dialogs on the selected row, and OK writes the
 * ticked rows back into Layers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using HostMgd.ApplicationServices;
using HostMgd.Windows;
using ModPlusAPI;
using ModPlusAPI.Windows;
using peldeNia.Models;
using peldeNia.Services;
using Teigha.Colors;
using Teigha.DatabaseServices;
using Application = HostMgd.ApplicationServices.Application;
using ComboBox = System.Windows.Controls.ComboBox;
using DataGrid = System.Windows.Controls.DataGrid;
using MessageBox = ModPlusAPI.Windows.MessageBox;
using TextBox = System.Windows.Controls.TextBox;

namespace peldeNia
{
    public partial class LayersListWindow
    {
        /// <summary>
        /// Backing list of the grid; because List&lt;T&gt; sends no collection notifications,
        /// handlers that add, remove or reorder items call DgLayers.Items.Refresh.
        /// </summary>
        private List<LayerForWindow> _layersForWindows;

        /// <summary>
        /// Input layers on open and, after a successful OK, replaced with only the ticked rows
        /// converted back to LayerData.
        /// </summary>
        public List<LayerData> Layers;
        public bool IsReadOnly;
        /// <summary>
        /// Names of lists that already exist; checked for duplicates only when creating a new list
        /// (OpenForChange false).
        /// </summary>
        public List<string> LLayersNames;
        public bool OpenForChange;

        public LayersListWindow()
        {
            InitializeComponent();
        }

        private void LayersListWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            SizeToContent = SizeToContent.Manual;
            _layersForWindows = new List<LayerForWindow>();
            if (Layers != null)
                _layersForWindows = LayerWindowHelpers.ConvertLayersToLayersForWindow(Layers, !IsReadOnly, true);
            _layersForWindows.Sort(new LayerForWindowSortComparer());
            DgLayers.ItemsSource = _layersForWindows;
            // Index 0 is set before the handler is attached so the initial selection does not run
            // the trim/merge logic; the later switch to index 1 for a new list does run it and
            // merges in the drawing's layers.
            CbLayersView.SelectedIndex = 0;
            CbLayersView.SelectionChanged += CbLayersView_SelectionChanged;
            TbLayersListName.IsReadOnly = DgLayers.IsReadOnly = CbLayersView.IsReadOnly = IsReadOnly;
            BtAddNewLayer.IsEnabled = 
                CbLayersView.IsEnabled = TbLayersListName.IsEnabled = !IsReadOnly;

            if (!OpenForChange) CbLayersView.SelectedIndex = 1;
        }

        private void CbLayersView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!(sender is ComboBox cb)) return;

            var selected = cb.SelectedIndex;

            // View 0 removes every unticked row from the backing list itself, not just from the
            // display.
            if (selected == 0) _layersForWindows.RemoveAll(x => !x.Selected);
            if (selected == 1)
            {
                var doc = Application.DocumentManager.MdiActiveDocument;
                var db = new List<LayerData>();
                // The document is locked and a transaction opened only to read the layer table;
                // each record is converted through LayerService.ToData before becoming a row.
                using (doc.LockDocument())
                {
                    using (var tr = doc.Database.TransactionManager.StartTransaction())
                    {
                        var table = tr.GetObject(doc.Database.LayerTableId, OpenMode.ForRead) as LayerTable;
                        db.AddRange(table.Cast<ObjectId>()
                            .Select(objectId => LayerService.ToData(
                                tr.GetObject(objectId, OpenMode.ForRead) as LayerTableRecord)));
                    }
                }

                var current = LayerWindowHelpers.ConvertLayersToLayersForWindow(db, true, false);
                // Adds only drawing layers whose name is not already a row, so existing rows and
                // their edits are kept; for example, with rows "0" and "Walls" and drawing layers
                // "0" and "Doors", only "Doors" is added.
                foreach (var layer in current
                             .Where(layer => !_layersForWindows.Contains(layer, new LayerForWindowComparer())))
                    _layersForWindows.Add(layer);
            }

            _layersForWindows.Sort(new LayerForWindowSortComparer());
            DgLayers.Items.Refresh();
        }

        private void BtOk_OnClick(object sender, RoutedEventArgs e)
        {
            // Validation runs in order: non-empty list name, then a name not already used when
            // creating, then at least one ticked row; each failure shows a message and leaves the
            // dialog open.
            if (string.IsNullOrEmpty(TbLayersListName.Text))
            {
                MessageBox.Show(Language.GetItem("msg1"));
                TbLayersListName.Focus();
                return;
            }

            if (!OpenForChange)
            {
                // List<string>.Contains compares case-sensitively, so "walls" passes when "Walls"
                // already exists.
                if (LLayersNames.Contains(TbLayersListName.Text))
                {
                    MessageBox.Show(Language.GetItem("msg2"));
                    TbLayersListName.Focus();
                    return;
                }
            }

            if (!_layersForWindows.Where(layer => layer.Selected).ToList().Any())
            {
                MessageBox.Show(Language.GetItem("msg3"), MessageBoxIcon.Close);
                return;
            }

            Layers = LayerWindowHelpers.ConvertLayersForWindowToLayers(
                _layersForWindows.Where(layer => layer.Selected).ToList());
            // Setting DialogResult closes the window and reports success to the caller, which can
            // then read Layers.
            DialogResult = true;
        }

        private void BtCancel_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void ChkAll_OnChecked(object sender, RoutedEventArgs e)
        {
            // Selected raises PropertyChanged, so the grid checkboxes update without a refresh.
            if (!_layersForWindows.Any()) return;
            foreach (var layer in _layersForWindows)
                layer.Selected = true;
        }

        private void ChkAll_OnUnchecked(object sender, RoutedEventArgs e)
        {
            if (!_layersForWindows.Any()) return;
            foreach (var layer in _layersForWindows)
                layer.Selected = false;
        }

        private void BtLayerIsOnChange_OnClick(object sender, RoutedEventArgs e)
        {
            if (DgLayers.SelectedItem is LayerForWindow lfw)
                lfw.IsOn = !lfw.IsOn;
        }

        private void BtFrozenChange_OnClick(object sender, RoutedEventArgs e)
        {
            if (DgLayers.SelectedItem is LayerForWindow lfw)
                lfw.IsFrozen = !lfw.IsFrozen;
        }

        private void BtChangeLock_OnClick(object sender, RoutedEventArgs e)
        {
            if (DgLayers.SelectedItem is LayerForWindow lfw)
                lfw.IsLocked = !lfw.IsLocked;
        }

        private void BtGetColor_OnClick(object sender, RoutedEventArgs e)
        {
            if (DgLayers.SelectedItem is LayerForWindow lfw)
            {
                Teigha.Colors.Color cm;
                // Rebuilds the host color from the row so the dialog opens on it: ACI rows by
                // index, book colors by name and book when both are set, and otherwise plain RGB
                // taken from the brush.
                if (lfw.ColorMethod == ColorMethod.ByAci)
                {
                    cm = Teigha.Colors.Color.FromColorIndex(ColorMethod.ByAci, lfw.ColorIndex);
                }
                else
                {
                    if (!string.IsNullOrEmpty(lfw.ColorName) && !string.IsNullOrEmpty(lfw.ColorBookName))
                        cm = Teigha.Colors.Color.FromNames(lfw.ColorName, lfw.ColorBookName);
                    else
                        cm = Teigha.Colors.Color.FromRgb(lfw.Color.Color.R, lfw.Color.Color.G, lfw.Color.Color.B);
                }

                var cd = new ColorDialog { Color = cm, IncludeByBlockByLayer = false };
                if (cd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // All six color fields are overwritten together so a later reopen of the
                    // dialog rebuilds the color the user picked.
                    lfw.Color = new SolidColorBrush(System.Windows.Media.Color.FromRgb(cd.Color.Red, cd.Color.Green, cd.Color.Blue));
                    lfw.ColorName = cd.Color.ColorName;
                    lfw.ColorBookName = cd.Color.BookName;
                    lfw.ColorNameForDisplay = cd.Color.ColorNameForDisplay;
                    lfw.ColorIndex = cd.Color.ColorIndex;
                    lfw.ColorMethod = cd.Color.ColorMethod;
                }
            }
        }

        private void BtLineType_OnClick(object sender, RoutedEventArgs e)
        {
            if (!(DgLayers.SelectedItem is LayerForWindow lfw)) return;
            // The document lock covers both the dialog and the read transaction that turns the
            // chosen linetype id into its name; a null id leaves the row unchanged.
            using (Application.DocumentManager.MdiActiveDocument.LockDocument())
            {
                var ltd = new LinetypeDialog { IncludeByBlockByLayer = false };
                if (ltd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    if (!ltd.Linetype.IsNull)
                        using (var tr = Application.DocumentManager.MdiActiveDocument.TransactionManager
                                   .StartTransaction())
                        {
                            using (var ltr = tr.GetObject(ltd.Linetype, OpenMode.ForRead) as LinetypeTableRecord)
                            {
                                if (ltr != null)
                                    lfw.LineType = ltr.Name;
                            }
                        }
                }
            }

            // Returns focus to this window after the host dialog closes.
            Focus();
        }

        private void BtLineWeight_OnClick(object sender, RoutedEventArgs e)
        {
            if (!(DgLayers.SelectedItem is LayerForWindow lfw)) return;
            var ltd = new LineWeightDialog { IncludeByBlockByLayer = false };
            if (ltd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // The chosen lineweight's enum name is turned into display text via
                // LayerWindowHelpers.LineWeightToLocalName.
                lfw.LineWeight = LayerWindowHelpers.LineWeightToLocalName(ltd.LineWeight.ToString());
            }

            Focus();
        }

        private void BtIsPlottableChange_OnClick(object sender, RoutedEventArgs e)
        {
            if (DgLayers.SelectedItem is LayerForWindow lfw)
                lfw.IsPlottable = !lfw.IsPlottable;
        }

        private void BtAddNewLayer_OnClick(object sender, RoutedEventArgs e)
        {
            if (DgLayers.SelectedItem is LayerForWindow lfw)
            {
                // With a grid row selected, the new row copies its on, frozen, locked, linetype,
                // lineweight and plot flags and the same brush instance, and is inserted right
                // after that row.
                var newLayer = new LayerForWindow
                {
                    Selected = true,
                    Name = $"{Language.GetItem("h13")} {DgLayers.Items.Count + 1}",
                    IsOn = lfw.IsOn,
                    IsFrozen = lfw.IsFrozen,
                    IsLocked = lfw.IsLocked,
                    Color = lfw.Color,
                    LineType = lfw.LineType,
                    LineWeight = lfw.LineWeight,
                    IsPlottable = lfw.IsPlottable,
                    Description = string.Empty,
                    CanChange = true
                };
                _layersForWindows.Insert(_layersForWindows.IndexOf(lfw) + 1, newLayer);
            }
            else
            {
                // The name ends with the row count plus one, so with 5 rows it ends in "6". With
                // no selection the defaults are on, thawed, unlocked, black, Continuous, default
                // lineweight and plottable, and the row is appended at the end.
                var newLayer = new LayerForWindow
                {
                    Selected = true,
                    Name = $"{Language.GetItem("h13")} {DgLayers.Items.Count + 1}",
                    IsOn = true,
                    IsFrozen = false,
                    IsLocked = false,
                    Color = Brushes.Black,
                    LineType = "Continuous",
                    LineWeight = LayerWindowHelpers.LineWeightToLocalName(LineWeight.ByLineWeightDefault.ToString()),
                    IsPlottable = true,
                    Description = string.Empty,
                    CanChange = true
                };
                _layersForWindows.Add(newLayer);
            }

            DgLayers.Items.Refresh();
        }

        private void BtRefreshList_OnClick(object sender, RoutedEventArgs e)
        {
            // Rows inserted after a selected row stay there until this re-sort by name.
            _layersForWindows.Sort(new LayerForWindowSortComparer());
            DgLayers.Items.Refresh();
        }
    }
}

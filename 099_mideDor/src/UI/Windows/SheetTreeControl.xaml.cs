/*
 * Shows the document's sheets as a checkable tree with a context menu, keeping its own record of
 * selected rows and rebuilding the sheet-set submenu each time the menu opens. When a
 * PrintDocument becomes the DataContext, its RowItems are bound to the tree, expandable nodes are
 * opened and the control subscribes to configuration changes from the main window. Check changes
 * refresh the document's selected-sheet count. Selection events copy tree selection into
 * _selectedItems, which the Select and Deselect commands then mark for printing. Saving a sheet
 * set fills the print manager's current view sheet set and runs the save inside a transaction
 * through an external event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Autodesk.Revit.DB;
using static RenbeRia.ModPlus;
using ModPlusAPI;
using ModPlusAPI.Windows;
using ModPlusAPI.Windows.Helpers;
using ModPlusStyle.Controls;
using ModPlusStyle.Controls.Dialogs;
using ModPlusStyle.Controls.TreeList;
using mideDor.Commands;
using mideDor.Enum;
using mideDor.Model;
using mideDor.UI.ViewModels;

namespace mideDor.UI.Windows
{
    /// <summary>
    /// Логика взаимодействия для SheetTreeControl.xaml
    /// </summary>
    public partial class SheetTreeControl : UserControl
    {
        /// <summary>
        /// Rows selected in the tree, kept in step by SheetTree_SelectionChanged. A group adds its
        /// children as well as itself, so a child selected both directly and through its group
        /// appears twice. Each Remove drops only one entry.
        /// </summary>
        private readonly List<AbstractRowItem> _selectedItems = new List<AbstractRowItem>();
        /// <summary>
        /// Set only when DataContext becomes a PrintDocument; the handlers that use it depend on
        /// that having happened first.
        /// </summary>
        private PrintDocument _printDocument;
        /// <summary>
        /// Filled each time the context menu opens; ViewSheetSetMenuItem_OnClick returns early
        /// while it is still null.
        /// </summary>
        private List<ViewSheetSet> _viewSheetSets;
        /// <summary>
        /// Holds the XAML column so it can be added back after being removed from the grid view's
        /// columns.
        /// </summary>
        private readonly GridViewColumn _printFormatColumn;
        /// <summary>
        /// True while the print format column is out of the grid view. It keeps the column from
        /// being added twice and pairs the 140-unit width shift on SheetNameColumn with the column
        /// change.
        /// </summary>
        private bool _columnWasRemoved;

        /// <summary>
        /// Initializes a new instance of the <see cref="SheetTreeControl"/> class.
        /// </summary>
        public SheetTreeControl()
        {
            InitializeComponent();
            // Binding happens in OnDataContextChanged because the PrintDocument arrives later as
            // DataContext.
            DataContextChanged += OnDataContextChanged;
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");

            // Captured right after InitializeComponent so the field still holds the column after
            // ChangeColumns removes it from the view.
            _printFormatColumn = PrintFormatColumn;
            // ChangeColumns runs on Loaded to match the column layout to the current PDF output
            // mode.
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            ChangeColumns();
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Any other value, including null, leaves the previous document and tree model in
            // place.
            if (e.NewValue is PrintDocument printDocument)
            {
                _printDocument = printDocument;
                // The tree model is the document's row collection, so node Tags are the
                // AbstractRowItem objects that later handlers cast to.
                SheetTree.Model = printDocument.RowItems;

                // Раскрытие узлов дерева
                foreach (var node in SheetTree.Nodes)
                {
                    if (node.IsExpandable)
                        node.IsExpanded = true;
                }

                ((MainContext)PrintCommand.MainWindow.DataContext).GeneralSettings.CurrentConfigurationPropertyChanged += GeneralSettingsOnCurrentConfigurationPropertyChanged;
            }
        }

        private void GeneralSettingsOnCurrentConfigurationPropertyChanged(object sender, string e)
        {
            // Only a change to PdfOutputVia affects the column layout; other property names are
            // ignored.
            if (e == nameof(SettingsConfiguration.PdfOutputVia))
                ChangeColumns();
        }

        private void ViewSheetSetMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            // Null until the context menu has opened at least once, since
            // AddViewSheetSetsToContextMenu fills it.
            if (_viewSheetSets is null)
                return;
            // The Tag carries the ElementId stored when the submenu item was built. First throws
            // if no set with that id is in the cached list.
            if (sender is MenuItem menuItem && menuItem.Tag is ElementId id)
            {
                var viewSheetsIds = new List<ElementId>();
                foreach (View view in _viewSheetSets.First(s => s.Id == id).Views)
                {
                    viewSheetsIds.Add(view.Id);
                }

                // Every node receives the same list of view ids from the chosen set, and
                // ToPrintByViewIds on each row applies it.
                foreach (var node in SheetTree.Nodes)
                {
                    ((AbstractRowItem)node.Tag).ToPrintByViewIds(viewSheetsIds);
                }
            }
        }

        private void SheetTree_Checked(object sender, RoutedEventArgs e)
        {
            // Any check change in the tree recounts the selected sheets on the document.
            _printDocument.UpdateSheetsCountSelected();
        }

        private void SheetTree_Unchecked(object sender, RoutedEventArgs e)
        {
            _printDocument.UpdateSheetsCountSelected();
        }

        private void SheetTree_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // For a group, its direct children are selected and recorded before the group itself,
            // so selecting a group with two sheets adds three entries to _selectedItems.
            foreach (var v in e.AddedItems.OfType<TreeNode>())
            {
                var r = v.Tag as AbstractRowItem;

                if (r is GroupRowItem)
                {
                    if (r.Nodes.Any())
                        foreach (var e1 in r.Nodes)
                        {
                            e1.IsSelected = true;
                            _selectedItems.Add(e1);
                        }
                }

                // Nodes whose Tag is not an AbstractRowItem are skipped here; r is null then, so
                // the group check above was already false.
                if (r == null)
                    continue;
                r.IsSelected = true;
                _selectedItems.Add(r);
            }

            // Nothing was deselected, so there is nothing to undo.
            if (e.RemovedItems.Count <= 0)
                return;

            foreach (var v in e.RemovedItems.OfType<TreeNode>())
            {
                var r = v.Tag as AbstractRowItem;

                if (r is GroupRowItem)
                {
                    // Mirrors the add branch: children of a deselected group are unselected and
                    // lose one list entry each.
                    foreach (var e1 in r.Nodes)
                    {
                        e1.IsSelected = false;
                        _selectedItems.Remove(e1);
                    }
                }

                if (r == null)
                    continue;
                r.IsSelected = false;
                _selectedItems.Remove(r);
            }
        }

        #region Context menu Handlers

        private void MenuItem_OnClick_Select(object sender, RoutedEventArgs e)
        {
            // Acts on the rows recorded by SheetTree_SelectionChanged, not on the tree's current
            // SelectedNodes.
            _selectedItems.ForEach(x => x.ToPrint = true);
        }

        private void MenuItem_OnClick_Deselect(object sender, RoutedEventArgs e)
        {
            _selectedItems.ForEach(x => x.ToPrint = false);
        }

        private void MenuItem_OnClick_DeselectAll(object sender, RoutedEventArgs e)
        {
            // Only the root's ToPrint is cleared here, and the count is then refreshed explicitly.
            _printDocument.RowItems.Root.ToPrint = false;
            _printDocument.UpdateSheetsCountSelected();
        }

        private void MenuItem_OnClick_Expand(object sender, RoutedEventArgs e) => SheetTree.ExpandAll();

        private void MenuItem_OnClick_Collapse(object sender, RoutedEventArgs e) => SheetTree.CollapseAll();

        private void ContextMenu_OnOpened(object sender, RoutedEventArgs e)
        {
            // Enabled only when at least one selected node is a sheet row.
            MiSaveSelectedAsSheetSet.IsEnabled = SheetTree.SelectedNodes
                                                     .Select(n => n.Tag).OfType<SheetRowItem>().Any();
            // Enabled when any sheet under any node has ToPrint explicitly true; a null value does
            // not count.
            MiSaveCheckedAsSheetSet.IsEnabled = SheetTree.Nodes.Select(n => n.Tag)
                .OfType<AbstractRowItem>().SelectMany(r => r.GetAllSheets())
                .Where(s => s.ToPrint.HasValue && s.ToPrint.Value).Any();

            // The sheet-set submenu is rebuilt on every opening, so sets saved since the last
            // opening appear.
            AddViewSheetSetsToContextMenu();
        }

        /// <summary>
        /// Shared by both save menu items; the clicked item's Name decides whether selected or
        /// checked sheets are collected.
        /// </summary>
        private async void MenuItem_OnClick_SaveSelectedAsSheetSet(object sender, RoutedEventArgs e) =>
            await SafeExecute.ExecuteAsync(async () =>
                {
                    if (!(sender is MenuItem menuItem))
                        return;

                    var mainWindow = (MainWindow)Window.GetWindow(this);

                    // An empty or cancelled input ends the command with no change.
                    var name = await DialogManager.ShowInputAsync(mainWindow, ModPlusAPI.Language.GetItem("h94"));
                    if (string.IsNullOrEmpty(name))
                        return;

                    var views = new ViewSet(); 
                    // The Selected test comes first, so a name containing both words takes this
                    // branch.
                    if (menuItem.Name.Contains("Selected"))
                    {
                        foreach (var sheetRowItem in SheetTree.SelectedNodes.Select(n => n.Tag).OfType<SheetRowItem>())
                        {
                            views.Insert(sheetRowItem.RevitView);
                        }
                    }
                    else if (menuItem.Name.Contains("Checked"))
                    {
                        foreach (var sheetRowItem in SheetTree.Nodes.Select(n => n.Tag).OfType<AbstractRowItem>()
                            .SelectMany(r => r.GetAllSheets()).Where(s => s.ToPrint.HasValue && s.ToPrint.Value))
                        {
                            views.Insert(sheetRowItem.RevitView);
                        }
                    }
                    else
                        throw new ArgumentOutOfRangeException(nameof(Name), "Not valid menu item name");

                    // The collected views are assigned to the current view sheet set before
                    // saving, with the print range set to Select.
                    var printManager = _printDocument.Document.PrintManager;
                    printManager.PrintRange = PrintRange.Select;
                    var viewSheetSetting = printManager.ViewSheetSetting;
                    viewSheetSetting.CurrentViewSheetSet.Views = views;

                    // The save runs through the external event inside a transaction named by a
                    // localized string.
                    mainWindow.Dispatcher.Invoke(
                        () => RenbeRia.RenbeRiaEvent.Run(() =>
                        {
                            using (var ts = new Transaction(_printDocument.Document, ModPlusAPI.Language.GetItem("h95")))
                            {
                                ts.Start();
                                try
                                {
                                    // SaveAs stores the current views under the entered name. An
                                    // InvalidOperationException shows a warning and rolls the
                                    // transaction back instead of committing.
                                    viewSheetSetting.SaveAs(name);
                                    mainWindow.ShowNotification("Saved");
                                }
                                catch (Autodesk.Revit.Exceptions.InvalidOperationException)
                                {
                                    ModPlusAPI.Windows.MessageBox.Show(ModPlusAPI.Language.GetItem("h96"), MessageBoxIcon.Warning);
                                    ts.RollBack();
                                    return;
                                }

                                ts.Commit();
                            }
                        }));
                });

        private void AddViewSheetSetsToContextMenu()
        {
            // Skips when no document is bound, the tree is empty or the control has no context
            // menu.
            if (_printDocument is null || !SheetTree.Nodes.Any() || ContextMenu is null)
                return;

            // The host item is found by its Tag string, so repeated openings reuse one submenu
            // instead of adding another.
            var sheetSetsMenuItem = ContextMenu.Items.OfType<MenuItem>()
                .Where(i => i.Tag != null).FirstOrDefault(i => i.Tag.ToString() == "SheetSets");
            MenuItem hostSheetSetsMenuItem;

            if (sheetSetsMenuItem != null)
            {
                hostSheetSetsMenuItem = sheetSetsMenuItem;
            }
            else
            {
                hostSheetSetsMenuItem = new MenuItem { Header = ModPlusAPI.Language.GetItem("h46"), Tag = "SheetSets" };
                ContextMenu.Items.Add(hostSheetSetsMenuItem);
            }

            hostSheetSetsMenuItem.Items.Clear();

            // Sets are read fresh from the document and sorted by name; the click handler later
            // searches this cached list by id.
            _viewSheetSets = new FilteredElementCollector(_printDocument.Document).WhereElementIsNotElementType()
                .OfClass(typeof(ViewSheetSet)).OfType<ViewSheetSet>().OrderBy(s => s.Name).ToList();
            if (_viewSheetSets.Any())
            {
                foreach (var viewSheetSet in _viewSheetSets)
                {
                    var menuItem = new MenuItem { Header = viewSheetSet.Name, Tag = viewSheetSet.Id };
                    menuItem.Click += ViewSheetSetMenuItem_OnClick;
                    hostSheetSetsMenuItem.Items.Add(menuItem);
                }
            }
            else
                hostSheetSetsMenuItem.Items.Add(new MenuItem { Header = ModPlusAPI.Language.GetItem("h47") });
        }

        #endregion

        /// <summary>
        /// Добавление или удаление столбца печатного формата
        /// </summary>
        private void ChangeColumns()
        {
            // Does nothing if the main window or its MainContext is not available.
            if (PrintCommand.MainWindow is MainWindow mainWindow && mainWindow.DataContext is MainContext mc)
            {
                var gridView = (GridView)SheetTree.View;

                // Printing mode restores the column only if it was removed earlier, and narrows
                // SheetNameColumn by the same 140 units.
                if (mc.GeneralSettings.CurrentConfiguration.PdfOutputVia is Enum.PdfOutputVia.Printing)
                {
                    if (_columnWasRemoved)
                    {
                        gridView.Columns.Add(_printFormatColumn);
                        SheetNameColumn.Width -= 140d;
                        _columnWasRemoved = false;
                    }
                }
                else
                {
                    // Any other mode removes the column and widens SheetNameColumn by 140, so the
                    // freed space goes to the sheet name.
                    gridView.Columns.Remove(_printFormatColumn);
                    SheetNameColumn.Width += 140d;
                    _columnWasRemoved = true;
                }
            }
        }
    }
}

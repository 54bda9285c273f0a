/*
 * Keeps four editable lists of drawing standards (layer lists, text styles, dimension styles and
 * multileader styles) in static fields, shows them in list views, and lets the user add styles
 * picked from the active drawing, delete them, import or export them as XML, and apply them to the
 * drawing. OnLoaded must run first: it creates the settings object _ss and fills every static
 * list, and all later handlers use both. Each list change is written back to its storage file at
 * once, and OnClosed saves all four again. Text styles are shared by dimension and multileader
 * styles, so adding, checking or deleting one kind updates the others. Separate static methods
 * copy missing layers and styles from another drawing file into the active one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using peldeNia.Models;
using peldeNia.Services;
using peldeNia.Standards;
using HostMgd.ApplicationServices;
using ModPlusAPI;
using ModPlusStyle.Controls;
using ModPlusStyle.Controls.Dialogs;
using Teigha.DatabaseServices;
using Teigha.Runtime;
using Application = HostMgd.ApplicationServices.Application;
using Exception = System.Exception;
using ExceptionBox = ModPlusAPI.Windows.ExceptionBox;
using MessageBox = ModPlusAPI.Windows.MessageBox;
using MessageBoxIcon = ModPlusAPI.Windows.MessageBoxIcon;

namespace peldeNia
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// Список стандартов слоев
        /// </summary>
        public static List<LayersList> LayersLists;

        /// <summary>
        /// Список стандартов текстовых стилей
        /// </summary>
        public static List<TextStyleItem> TextStyles;

        /// <summary>
        /// Список стандартов размерных стилей
        /// </summary>
        public static List<DimStyleItem> DimStyles;

        /// <summary>
        /// Список стандартов мультивыносок
        /// </summary>
        public static List<MLeaderStyleItem> MLeaderStyles;
        /// <summary>
        /// Settings shown on the settings tab. It stays null until OnLoaded assigns it, so any
        /// checkbox handler, combo box handler or BtAdd_Click that runs before OnLoaded would
        /// dereference null.
        /// </summary>
        private StandardSettings _ss;

        /// <summary>
        /// Платная версия?
        /// </summary>
        public bool IsBought;

        /// <summary>
        /// Sets the title and the purchase flag, then extracts the helper drawing so that
        /// CopyDimArrow and CopyMleaderArrow normally find it already on disk.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            // The plugin's localized name comes from the connector instance, which is also the key
            // used to check the purchase.
            Title = Language.GetPluginLocalName(ModPlusConnector.Instance);
            // IsBought is read once here. OnLoaded, OnClosed, the default style combo boxes and
            // the import and export buttons all branch on it.
            IsBought = Registration.IsFunctionBought(ModPlusConnector.Instance);
            // If this extraction fails, the arrow copy methods try once more and skip their work
            // when the file is still missing.
            StandardHelpers.ExtractHelperDwg();
        }

        /// <summary>
        /// Sets up the controls when the window loads: applies the purchase state, loads settings
        /// into the checkboxes, loads the four standard lists and binds them, and restores the path
        /// of the drawing to copy from.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // In the unpaid state the whole settings grid is disabled and the full version notice
            // is shown, so the settings checkboxes cannot be changed there.
            if (IsBought)
            {
                TbFullVersion.Visibility = Visibility.Collapsed;
                GridSettings.IsEnabled = true;
            }
            else
            {
                TbFullVersion.Visibility = Visibility.Visible;
                GridSettings.IsEnabled = false;
            }
            // _ss must exist before the checkboxes are set below. Setting IsChecked raises the
            // Checked or Unchecked event whenever the value changes, and those handlers write to
            // _ss.
            _ss = new StandardSettings();
            // Values read from the settings file replace the defaults of the new object before any
            // control shows them.
            _ss.GetFromSettingsFile();

            ChkMakeLayersGroup.IsChecked = _ss.MakeLayersGroup;
            ChkAddOnCreateDwg.IsChecked = _ss.AddOnCreateDwg;
            ChkAddOnOpenDwg.IsChecked = _ss.AddOnOpenDwg;
            ChkShowInfo.IsChecked = _ss.ShowInfo;
            ChkCopyOnCreateDwg.IsChecked = _ss.CopyOnCreateDwg;
            ChkCopyOnOpenDwg.IsChecked = _ss.CopyOnOpenDwg;
            ChkUpdateExisting.IsChecked = _ss.UpdateExisting;

            // Each list is assigned to its static field before it is bound, so the handlers and
            // the selection dialogs work on the same list instances that the list views display.
            LayersLists = LayersFunctions.GetListOfLayers();
            LbLayers.ItemsSource = LayersLists;
            DimStyles = DimStyleFunctions.GetListOfDimStyles();
            LbDimStyles.ItemsSource = DimStyles;
            MLeaderStyles = MLeaderStyleFunctions.GetListOfMLeaderStyles();
            LbMLeaderStyles.ItemsSource = MLeaderStyles;
            // Text styles are loaded last because GetListOfTextStyles takes the dimension style
            // list as input, so DimStyles must already be filled at this point.
            TextStyles = TextStyleFunctions.GetListOfTextStyles(DimStyles);
            LbTextStyles.ItemsSource = TextStyles;

            // The stored path is shown only if the file still exists. Otherwise the text box keeps
            // whatever it had, and BtCopyStandardsFromFile_OnClick will ask for a file.
            var fileToCopyFrom = UserConfigFile.GetValue("peldeNia", "FileToCopyFrom");
            if (File.Exists(fileToCopyFrom))
                TbFileToCopyFrom.Text = fileToCopyFrom;
            // The four copy-from checkboxes come from _ss, but OnClosed saves them back by a
            // different path depending on IsBought.
            ChkLayersToCopyFromFile.IsChecked = _ss.LayersCopyFrom;
            ChkTextStylesToCopyFromFile.IsChecked = _ss.TextStylesCopyFrom;
            ChkDimStylesToCopyFromFile.IsChecked = _ss.DimStylesCopyFrom;
            ChkMLeadersToCopyFromFile.IsChecked = _ss.MleadersCopyFrom;
        }

        /// <summary>
        /// Applies the standards to the active drawing through StandardCreationService, sets the
        /// chosen default styles current, then closes the window. SafeExecute.Execute wraps the
        /// whole action, so an exception there means Close is not reached.
        /// </summary>
        private void BtAdd_Click(object sender, RoutedEventArgs e)
        {
            SafeExecute.Execute(() =>
            {
                // Stays ObjectId.Null when no document is open, and SetCurrentStyles receives that
                // value.
                var newCurrentDimStyle = ObjectId.Null;
                var doc = Application.DocumentManager.MdiActiveDocument;
                if (doc != null)
                {
                    // The dimension style that is current before the standards are added is read
                    // here and handed to SetCurrentStyles after AddStandardsToDwg has run.
                    newCurrentDimStyle = doc.Database.Dimstyle;
                }

                // Every item now in each list view is passed as a new list, whether checked or
                // not, together with the three flags from _ss that the settings checkboxes
                // control.
                StandardCreationService.AddStandardsToDwg(
                    LbLayers.Items.OfType<LayersList>().ToList(),
                    LbTextStyles.Items.OfType<TextStyleItem>().ToList(),
                    LbDimStyles.Items.OfType<DimStyleItem>().ToList(),
                    LbMLeaderStyles.Items.OfType<MLeaderStyleItem>().ToList(),
                    _ss.MakeLayersGroup,
                    _ss.ShowInfo,
                    _ss.UpdateExisting);

                // Runs after AddStandardsToDwg so that the current styles are set once the
                // standards are in the drawing. The default names come from _ss, which the default
                // style combo boxes fill.
                StandardCreationService.SetCurrentStyles(
                    _ss.ShowInfo,
                    _ss.DefaultTxtStyle,
                    _ss.DefaultDimStyle,
                    _ss.DefaultMLeaderStyle,
                    newCurrentDimStyle);

                // Closing raises the Closed event, so OnClosed saves the settings and all four
                // lists after the standards have been applied.
                Close();
            });
        }

        /// <summary>
        /// Saves settings and all four standard lists when the window closes. How the copy-from
        /// flags are stored depends on IsBought.
        /// </summary>
        private void OnClosed(object sender, EventArgs e)
        {
            SafeExecute.Execute(() =>
            {
                // In the paid state the four copy-from flags go into _ss and the whole settings
                // object is saved, including values the settings checkboxes and combo boxes
                // changed.
                if (IsBought)
                {
                    // A null IsChecked (the indeterminate state) leaves the flag in _ss at its
                    // loaded value instead of overwriting it.
                    if (ChkDimStylesToCopyFromFile.IsChecked != null)
                        _ss.DimStylesCopyFrom = ChkDimStylesToCopyFromFile.IsChecked.Value;
                    if (ChkLayersToCopyFromFile.IsChecked != null)
                        _ss.LayersCopyFrom = ChkLayersToCopyFromFile.IsChecked.Value;
                    if (ChkTextStylesToCopyFromFile.IsChecked != null)
                        _ss.TextStylesCopyFrom = ChkTextStylesToCopyFromFile.IsChecked.Value;
                    if (ChkMLeadersToCopyFromFile.IsChecked != null)
                        _ss.MleadersCopyFrom = ChkMLeadersToCopyFromFile.IsChecked.Value;
                    _ss.SaveToSettingsFile();
                }
                else
                {
                    // In the unpaid state only the four copy-from flags are written, straight to
                    // the user config file, and _ss is not saved. A null IsChecked is stored as
                    // "False", because the && expression is false when IsChecked is null.
                    UserConfigFile.SetValue(ModPlusConnector.Instance.Name, "LayersCopyFrom",
                        (ChkLayersToCopyFromFile.IsChecked != null && ChkLayersToCopyFromFile.IsChecked.Value).ToString(),
                        false);
                    UserConfigFile.SetValue(ModPlusConnector.Instance.Name, "TextStylesCopyFrom",
                        (ChkTextStylesToCopyFromFile.IsChecked != null && ChkTextStylesToCopyFromFile.IsChecked.Value).ToString(),
                        false);
                    UserConfigFile.SetValue(ModPlusConnector.Instance.Name, "DimStylesCopyFrom",
                        (ChkDimStylesToCopyFromFile.IsChecked != null && ChkDimStylesToCopyFromFile.IsChecked.Value).ToString(),
                        false);
                    UserConfigFile.SetValue(ModPlusConnector.Instance.Name, "MleadersCopyFrom",
                        (ChkMLeadersToCopyFromFile.IsChecked != null && ChkMLeadersToCopyFromFile.IsChecked.Value).ToString(),
                        false);
                }

                // The four lists are saved in both states, so list edits persist even in the
                // unpaid version.
                LayersFunctions.SaveLayersToStorageFile(LayersLists);
                TextStyleFunctions.SaveTextStylesToStorageFile(TextStyles);
                DimStyleFunctions.SaveDimStylesToStorageFile(DimStyles);
                MLeaderStyleFunctions.SaveMLeaderStylesToStorageFile(MLeaderStyles);
            });
        }

        /// <summary>
        /// Enables the delete button only for a selected text style whose CanDelete is true. If
        /// sender is not a ListView, lb?.SelectedIndex is null, which differs from -1, so the first
        /// branch runs, selected is null and the button keeps its state.
        /// </summary>
        private void LbTextStyles_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var lb = sender as ListView;
            if (lb?.SelectedIndex != -1)
            {
                var selected = lb?.SelectedItem as TextStyleItem;
                if (selected != null)
                    BtDeleteTextStyle.IsEnabled = selected.CanDelete;
            }
            else
            {
                // SelectedIndex is -1 when nothing is selected, which also happens after the list
                // view is rebound.
                BtDeleteTextStyle.IsEnabled = false;
            }
        }

        /// <summary>
        /// Lets the user pick text styles from the active drawing and adds each one whose name is
        /// not already in TextStyles. The list view is then rebound and the list saved. Any
        /// exception, including the one raised when no document is open, is shown in ExceptionBox.
        /// </summary>
        private void BtAddTextStyle_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                var doc = Application.DocumentManager.MdiActiveDocument;
                // With no active document doc is null, so this line throws and the catch below
                // shows the exception.
                var db = doc.Database;
                // The document stays locked for the whole transaction because the text style table
                // is opened ForWrite, even though it is only read here.
                using (doc.LockDocument())
                {
                    using (var tr = doc.TransactionManager.StartTransaction())
                    {
                        var textStyleTable = (TextStyleTable)tr.GetObject(db.TextStyleTableId, OpenMode.ForWrite);

                        var names = new List<string>();

                        // psTextStyleId.GetObject opens each record through the transaction
                        // started above, which is the top transaction of the document.
                        foreach (ObjectId psTextStyleId in textStyleTable)
                        {
                            var textStyle = psTextStyleId.GetObject(OpenMode.ForRead) as TextStyleTableRecord;
                            // Records that fail the cast or have an empty name are left out of the
                            // pick list, so the user never sees them.
                            if (!string.IsNullOrEmpty(textStyle?.Name))
                                names.Add(textStyle.Name);
                        }

                        // The selection dialog shows the collected names. Only if it returns true
                        // are its selected items read below.
                        var sl = new SelectionList { LvList = { ItemsSource = names }, Title = Language.GetItem("cb4") };
                        if (sl.ShowDialog() == true)
                        {
                            foreach (var item in sl.LvList.SelectedItems)
                            {
                                // Each picked name is looked up in the same table through its name
                                // indexer and turned into plain data by TextServise.ToData.
                                var textStyle = tr.GetObject(textStyleTable[item.ToString()], OpenMode.ForRead) as TextStyleTableRecord;

                                var newitem = new TextStyleItem
                                {
                                    CanDelete = true,
                                    Selected = false,
                                    TextStyle = TextServise.ToData(textStyle)
                                };
                                // Styles are matched by Name. Picking a style that is already in
                                // the list adds nothing, so the existing item, with its CanDelete
                                // and Selected values, stays as it is.
                                if (!TextStyles.Any(x => x.Name.Equals(newitem.Name)))
                                    TextStyles.Add(newitem);
                            }
                        }

                        // The transaction is committed even when the dialog was cancelled, because
                        // nothing in the drawing was changed.
                        tr.Commit();
                    }
                }

                // The list is a plain List with no change notifications, so the ItemsSource is
                // cleared and set again to make the list view re-read it. The same rebinding is
                // used after every list change in this window.
                LbTextStyles.ItemsSource = null;
                LbTextStyles.ItemsSource = TextStyles;
                TextStyleFunctions.SaveTextStylesToStorageFile(TextStyles);
            }
            catch (Exception exception)
            {
                ExceptionBox.Show(exception);
            }
        }

        /// <summary>
        /// Removes the selected text style. If any dimension or multileader style uses it, the user
        /// is first shown their names. Answering yes removes the text style together with every
        /// dependent style, and answering no removes nothing.
        /// </summary>
        private void BtDeleteTextStyle_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                object selected = LbTextStyles.SelectedItem;
                if (selected is TextStyleItem item)
                {
                    // GetLinkedStyles returns an empty string when no dimension or multileader
                    // style uses this text style name, and in that case the else branch deletes
                    // without asking.
                    var linkedStyles = GetLinkedStyles(item.Name);
                    if (!string.IsNullOrEmpty(linkedStyles))
                    {
                        // The question joins two localized messages around the list of dependent
                        // style names, each part on its own line.
                        if (MessageBox.ShowYesNo(
                            $"{Language.GetItem("msg5")} {Environment.NewLine}{linkedStyles}{Environment.NewLine}{Language.GetItem("msg6")}",
                            MessageBoxIcon.Question))
                        {
                            // Remove takes out this item only. Other text style items with the
                            // same name stay, unlike the RemoveAll calls in the other delete
                            // handlers.
                            TextStyles.Remove(item);

                            var needUpdateDimStyles = false;
                            // ToList captures the matches before any removal. Removing from
                            // DimStyles while the Where query was still being enumerated would
                            // throw InvalidOperationException.
                            var byDimStyles =
                                DimStyles.Where(dimStyleItem => dimStyleItem.TextStyle.Name.Equals(item.Name))
                                    .ToList();
                            if (byDimStyles.Any())
                            {
                                needUpdateDimStyles = true;
                                foreach (var dimStyleItem in byDimStyles)
                                {
                                    DimStyles.Remove(dimStyleItem);
                                }
                            }

                            // The dimension list view is rebound and the list saved only if at
                            // least one dimension style was removed, so unchanged lists are not
                            // rewritten.
                            if (needUpdateDimStyles)
                            {
                                LbDimStyles.ItemsSource = null;
                                LbDimStyles.ItemsSource = DimStyles;
                                DimStyleFunctions.SaveDimStylesToStorageFile(DimStyles);
                            }

                            var needUpdateMLeaders = false;
                            // Multileader styles that use the deleted text style are removed in
                            // the same way as the dimension styles above.
                            var byMLeaders =
                                MLeaderStyles.Where(mleaderStyleItem =>
                                        mleaderStyleItem.TextStyle.Name.Equals(item.Name))
                                    .ToList();
                            if (byMLeaders.Any())
                            {
                                needUpdateMLeaders = true;
                                foreach (var mleaderStyleItem in byMLeaders)
                                {
                                    MLeaderStyles.Remove(mleaderStyleItem);
                                }
                            }

                            if (needUpdateMLeaders)
                            {
                                LbMLeaderStyles.ItemsSource = null;
                                LbMLeaderStyles.ItemsSource = MLeaderStyles;
                                MLeaderStyleFunctions.SaveMLeaderStylesToStorageFile(MLeaderStyles);
                            }

                            // The text style list is rebound and saved last, after the dependent
                            // lists have been updated.
                            LbTextStyles.ItemsSource = null;
                            LbTextStyles.ItemsSource = TextStyles;
                            TextStyleFunctions.SaveTextStylesToStorageFile(TextStyles);
                        }
                    }
                    else
                    {
                        // With no dependent styles the text style is removed at once, without
                        // asking.
                        TextStyles.Remove(item);
                        LbTextStyles.ItemsSource = null;
                        LbTextStyles.ItemsSource = TextStyles;
                        TextStyleFunctions.SaveTextStylesToStorageFile(TextStyles);
                    }
                }
            }
            catch (Exception exception)
            {
                ExceptionBox.Show(exception);
            }
        }

        /// <summary>
        /// Enables the dimension style delete button only for a selected item whose CanDelete is
        /// true, and disables it when nothing is selected.
        /// </summary>
        private void LbDimStyles_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var lb = sender as ListView;
            if (lb?.SelectedIndex != -1)
            {
                var selected = lb?.SelectedItem as DimStyleItem;
                if (selected != null)
                    BtDeleteDimStyle.IsEnabled = selected.CanDelete;
            }
            else
            {
                BtDeleteDimStyle.IsEnabled = false;
            }
        }

        /// <summary>
        /// Lets the user pick dimension styles from the active drawing and adds the new ones along
        /// with their text style data. A text style that is not yet listed is added as a linked
        /// item, and the arrow blocks of every picked style are copied into the helper drawing. The
        /// dimension list is saved only when the dialog was accepted.
        /// </summary>
        private void BtAddDimStyle_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Set only when a new linked text style is added. It controls whether the text
                // style list is rebound and saved at the end.
                var needUpdateTextStyles = false;

                var doc = Application.DocumentManager.MdiActiveDocument;
                var db = doc.Database;
                using (doc.LockDocument())
                {
                    using (var tr = doc.TransactionManager.StartTransaction())
                    {
                        // The dimension style table is opened ForWrite under the document lock,
                        // although it is only read here.
                        var dimStyleTable = (DimStyleTable)tr.GetObject(db.DimStyleTableId, OpenMode.ForWrite);

                        // Every record in the table is opened through the top transaction and only
                        // its name is kept for the pick list.
                        var names = dimStyleTable.Cast<ObjectId>().Select(objid =>
                        {
                            return objid.GetObject(OpenMode.ForRead) as DimStyleTableRecord;
                        }).Select(ts => ts.Name).ToList();
                        var sl = new SelectionList { LvList = { ItemsSource = names }, Title = Language.GetItem("cb5") };
                        if (sl.ShowDialog() == true)
                        {
                            // Collects the data of every picked style, including styles skipped
                            // below as duplicates, so their arrow blocks are still copied.
                            var toCopyArrows = new List<DimStyleData>();
                            foreach (var item in sl.LvList.SelectedItems)
                            {
                                var dimStyle = tr.GetObject(dimStyleTable[item.ToString()], OpenMode.ForRead) as DimStyleTableRecord;

                                // DimensionService.ToData turns the record into plain data. The
                                // result holds the arrow block ids and the text style id used
                                // below.
                                var dimStyleData = DimensionService.ToData(dimStyle);
                                toCopyArrows.Add(dimStyleData);
                                var newitem = new DimStyleItem
                                {
                                    CanDelete = true,
                                    Selected = false,
                                    DimStyle = dimStyleData
                                };

                                // Matching is by Name. An already listed dimension style is not
                                // added again and its text style is not checked.
                                if (!DimStyles.Any(x => x.Name.Equals(newitem.Name)))
                                {
                                    // The text style is resolved from the style's Dimtxsty id and
                                    // stored on the new item, which is what later links it to
                                    // TextStyles.
                                    var txtData = StandardHelpers.GetTextStyleByObjectId(newitem.DimStyle.Dimtxsty);
                                    newitem.TextStyle = txtData;
                                    DimStyles.Add(newitem);

                                    // A text style of the same name already in the list is reused.
                                    // Otherwise a new item with IsLink true is added. The delete
                                    // handlers set IsLink back to false once no remaining style
                                    // uses that text style.
                                    if (!TextStyles.Any(x => x.Name.Equals(txtData.Name)))
                                    {
                                        var textStyleItem = new TextStyleItem
                                        {
                                            CanDelete = true,
                                            Selected = false,
                                            IsMPStandard = false,
                                            IsLink = true,

                                            TextStyle = txtData
                                        };
                                        TextStyles.Add(textStyleItem);
                                        needUpdateTextStyles = true;
                                    }
                                }
                            }

                            // Runs inside the open transaction and document lock, after all picked
                            // styles have been read.
                            if (toCopyArrows.Any())
                            {
                                CopyDimArrow(toCopyArrows);
                            }

                            // Saved here only when the dialog was accepted. The rebinding below
                            // happens whether or not anything was added.
                            DimStyleFunctions.SaveDimStylesToStorageFile(DimStyles);
                        }

                        tr.Commit();
                    }
                }

                LbDimStyles.ItemsSource = null;
                LbDimStyles.ItemsSource = DimStyles;
                // The text style list is rebound and saved only if this click added a linked text
                // style.
                if (needUpdateTextStyles)
                {
                    LbTextStyles.ItemsSource = null;
                    LbTextStyles.ItemsSource = TextStyles;
                    TextStyleFunctions.SaveTextStylesToStorageFile(TextStyles);
                }
            }
            catch (Exception exception)
            {
                ExceptionBox.Show(exception);
            }
        }

        /// <summary>
        /// Opens the helper drawing in a side database, clones the arrow blocks referenced by the
        /// given dimension styles from the active drawing into the helper's model space, and saves
        /// the helper file back to the same path. Errors are shown in ExceptionBox and not
        /// rethrown, so the caller's add operation goes on.
        /// </summary>
        private static void CopyDimArrow(IEnumerable<DimStyleData> dimStyleTableRecords)
        {
            try
            {
                var dwg = Application.DocumentManager.MdiActiveDocument.Database;
                // The side database is created without default content and without a document,
                // then filled from the helper file and disposed when the using block ends.
                using (var btDb = new Database(false, true))
                {
                    var path = Path.Combine(Constants.UserDataDirectory, "peldeNiaHelper.dwg");
                    // The helper file is extracted again if it is missing. If it still does not
                    // exist after that, the method does nothing.
                    if (!File.Exists(path))
                    {
                        StandardHelpers.ExtractHelperDwg();
                    }

                    if (File.Exists(path))
                    {
                        // Reading with FileShare.ReadWrite and an empty password loads the helper
                        // drawing into the side database.
                        btDb.ReadDwgFile(path, FileShare.ReadWrite, true, string.Empty);
                        var mSpace = SymbolUtilityServices.GetBlockModelSpaceId(btDb);
                        var ids = new ObjectIdCollection();
                        // Each style adds up to four ids: the leader arrow and the three dimension
                        // arrows, with null ids skipped. For example, a style with only Dimblk set
                        // adds one id, and one with all four set adds four.
                        foreach (var dimStyleTableRecord in dimStyleTableRecords)
                        {
                            if (dimStyleTableRecord.Dimldrblk != ObjectId.Null)
                            {
                                ids.Add(dimStyleTableRecord.Dimldrblk);
                            }

                            if (dimStyleTableRecord.Dimblk != ObjectId.Null)
                            {
                                ids.Add(dimStyleTableRecord.Dimblk);
                            }

                            if (dimStyleTableRecord.Dimblk1 != ObjectId.Null)
                            {
                                ids.Add(dimStyleTableRecord.Dimblk1);
                            }

                            if (dimStyleTableRecord.Dimblk2 != ObjectId.Null)
                            {
                                ids.Add(dimStyleTableRecord.Dimblk2);
                            }
                        }

                        var idMap = new IdMapping();
                        // The source is the active drawing and the owner is the helper's model
                        // space. DuplicateRecordCloning.Replace overwrites records of the same
                        // name already in the helper, so repeated calls keep its arrow blocks
                        // current.
                        dwg.WblockCloneObjects(ids, mSpace, idMap, DuplicateRecordCloning.Replace, false);
                        // The helper is written back to the path it was read from, in the
                        // DwgVersion.AC1027 format.
                        btDb.SaveAs(path, DwgVersion.AC1027);
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionBox.Show(e);
            }
        }

        /// <summary>
        /// Deletes the selected dimension style and settles its text style. If that text style is
        /// listed, the first question decides whether it goes too. Yes leads to a second question
        /// listing every dependent style, and a yes there removes the text style together with
        /// every dimension and multileader style that uses it. A no to the second question keeps
        /// everything. A no to the first question keeps the text style and may clear its IsLink
        /// flag.
        /// </summary>
        private void BtDeleteDimStyle_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                object selected = LbDimStyles.SelectedItem;
                if (selected is DimStyleItem item)
                {
                    // Cleared only when the user declines the second question, and then the
                    // dimension style stays in the list.
                    var needDeleteDimStyleItem = true;
                    // If the dimension style's text style is not in the list at all, the whole
                    // question flow is skipped and only the dimension style is removed below.
                    if (TextStyles.Any(x => x.Name.Equals(item.TextStyle.Name)))
                    {
                        if (MessageBox.ShowYesNo(Language.GetItem("msg7"), MessageBoxIcon.Question))
                        {
                            // Names of every dimension and multileader style that use this text
                            // style, including the selected dimension style itself while it is
                            // still in DimStyles.
                            var linkedStyles = GetLinkedStyles(item.TextStyle.Name);
                            if (!string.IsNullOrEmpty(linkedStyles))
                            {
                                if (MessageBox.ShowYesNo(
                                    $"{Language.GetItem("msg5")} {Environment.NewLine}{linkedStyles}{Environment.NewLine}{Language.GetItem("msg6")}", MessageBoxIcon.Question))
                                {
                                    // RemoveAll drops every text style item with this name, not
                                    // only the first.
                                    TextStyles.RemoveAll(x => x.Name.Equals(item.TextStyle.Name));

                                    var needUpdateDimStyles = false;
                                    var byDimStyles =
                                        DimStyles.Where(dimStyleItem =>
                                                dimStyleItem.TextStyle.Name.Equals(item.TextStyle.Name))
                                            .ToList();
                                    if (byDimStyles.Any())
                                    {
                                        needUpdateDimStyles = true;
                                        foreach (var dimStyleItem in byDimStyles)
                                        {
                                            // The selected item matches its own text style name,
                                            // so it is removed here already. The later
                                            // DimStyles.Remove(item) then finds nothing and
                                            // returns false without error.
                                            DimStyles.Remove(dimStyleItem);
                                        }
                                    }

                                    if (needUpdateDimStyles)
                                    {
                                        LbDimStyles.ItemsSource = null;
                                        LbDimStyles.ItemsSource = DimStyles;
                                        DimStyleFunctions.SaveDimStylesToStorageFile(DimStyles);
                                    }

                                    var needUpdateMLeaders = false;
                                    var byMLeaders =
                                        MLeaderStyles.Where(mleaderStyleItem =>
                                                mleaderStyleItem.TextStyle.Name.Equals(item.TextStyle.Name))
                                            .ToList();
                                    if (byMLeaders.Any())
                                    {
                                        needUpdateMLeaders = true;
                                        foreach (var mleaderStyleItem in byMLeaders)
                                        {
                                            MLeaderStyles.Remove(mleaderStyleItem);
                                        }
                                    }

                                    if (needUpdateMLeaders)
                                    {
                                        LbMLeaderStyles.ItemsSource = null;
                                        LbMLeaderStyles.ItemsSource = MLeaderStyles;
                                        MLeaderStyleFunctions.SaveMLeaderStylesToStorageFile(MLeaderStyles);
                                    }
                                }
                                else
                                {
                                    // The user declined deleting the dependent styles, so nothing
                                    // is removed. The text style list is still rebound and saved
                                    // below.
                                    needDeleteDimStyleItem = false;
                                }
                            }
                        }
                        else
                        {
                            // Becomes true when any multileader style or any other dimension style
                            // uses the same text style. The dimension loop skips the selected
                            // style by name.
                            var need = false;
                            foreach (var mleaderStyleItem in MLeaderStyles)
                            {
                                if (mleaderStyleItem.TextStyle.Name.Equals(item.TextStyle.Name))
                                {
                                    need = true;
                                }
                            }

                            foreach (var dimStyleItem in DimStyles)
                            {
                                if (!dimStyleItem.Name.Equals(item.Name))
                                {
                                    if (dimStyleItem.TextStyle.Name.Equals(item.TextStyle.Name))
                                    {
                                        need = true;
                                    }
                                }
                            }

                            // When no other style uses this text style, its IsLink flag is
                            // cleared, so it stays as an ordinary text style after the dimension
                            // style is gone. Example: dimension style A is the only user of text
                            // style T, the user answers no, T stays with IsLink false, and A is
                            // removed.
                            if (!need)
                            {
                                foreach (var textStyleItem in TextStyles)
                                {
                                    // The item named "MpTextStyle" is skipped, so its IsLink flag
                                    // is never cleared here.
                                    if (!textStyleItem.Name.Equals("MpTextStyle"))
                                    {
                                        if (textStyleItem.Name.Equals(item.TextStyle.Name))
                                            textStyleItem.IsLink = false;
                                    }
                                }
                            }
                        }

                        // Reached whenever the text style was listed, whatever the user answered,
                        // so the list is rebound and saved even when nothing changed.
                        LbTextStyles.ItemsSource = null;
                        LbTextStyles.ItemsSource = TextStyles;
                        TextStyleFunctions.SaveTextStylesToStorageFile(TextStyles);
                    }

                    // Removes the selected dimension style unless the user declined the second
                    // question.
                    if (needDeleteDimStyleItem)
                    {
                        DimStyles.Remove(item);
                        LbDimStyles.ItemsSource = null;
                        LbDimStyles.ItemsSource = DimStyles;
                        DimStyleFunctions.SaveDimStylesToStorageFile(DimStyles);
                    }
                }
            }
            catch (Exception exception)
            {
                ExceptionBox.Show(exception);
            }
        }

        /// <summary>
        /// Unchecking a text style also unchecks every dimension and multileader style that uses
        /// it, so no style is marked for adding without its text style. The text style name is
        /// taken from the checkbox content.
        /// </summary>
        private void TextStyleCheckBox_OnUnchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Checkboxes without content are ignored, because there would be no name to match.
                if (sender is CheckBox checkBox && checkBox.HasContent)
                {
                    var name = checkBox.Content.ToString();
                    foreach (var item in DimStyles)
                    {
                        if (item.TextStyle.Name.Equals(name))
                        {
                            item.Selected = false;
                        }
                    }

                    // Both dependent list views are rebound whether or not any item changed.
                    LbDimStyles.ItemsSource = null;
                    LbDimStyles.ItemsSource = DimStyles;

                    foreach (var item in MLeaderStyles)
                    {
                        if (item.TextStyle.Name.Equals(name))
                        {
                            item.Selected = false;
                        }
                    }

                    LbMLeaderStyles.ItemsSource = null;
                    LbMLeaderStyles.ItemsSource = MLeaderStyles;
                }
            }
            catch (Exception exception)
            {
                ExceptionBox.Show(exception);
            }
        }

        /// <summary>
        /// Checking a dimension style also checks the text style it needs. "MpDimStyle" always maps
        /// to "MpTextStyle", whatever text style its data holds. Single throws when no dimension
        /// style, or more than one, has the checkbox's name, and the catch shows that exception.
        /// </summary>
        private void DimStyleCheckBox_OnChecked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender is CheckBox checkBox && checkBox.HasContent)
                {
                    var dimStyle = DimStyles.Single(x => x.Name.Equals(checkBox.Content.ToString()));
                    if (dimStyle != null)
                    {
                        // Example: checking "MpDimStyle" selects "MpTextStyle", and checking a
                        // style whose text style is named T selects every text style item named T.
                        var needTextStyle = dimStyle.Name.Equals("MpDimStyle") ? "MpTextStyle" : dimStyle.TextStyle.Name;
                        foreach (var item in TextStyles)
                        {
                            if (item.Name.Equals(needTextStyle))
                            {
                                // Only unchecked items are changed. Every matching item ends up
                                // selected, and the list view is rebound afterwards.
                                if (!item.Selected)
                                {
                                    item.Selected = true;
                                }
                            }
                        }

                        LbTextStyles.ItemsSource = null;
                        LbTextStyles.ItemsSource = TextStyles;
                    }
                }
            }
            catch (Exception exception)
            {
                ExceptionBox.Show(exception);
            }
        }

        /// <summary>
        /// Lets the user pick multileader styles from the active drawing. The flow is the same as
        /// adding dimension styles, except that names come from the multileader style dictionary
        /// keys, the text style comes from TextStyleId, and arrow copying uses CopyMleaderArrow.
        /// </summary>
        private void BtAddMLeaderStyle_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                var needUpdateTextStyles = false;
                var doc = Application.DocumentManager.MdiActiveDocument;
                var db = doc.Database;
                using (doc.LockDocument())
                {
                    using (var tr = doc.TransactionManager.StartTransaction())
                    {
                        // The dictionary is opened only ForRead, and its keys serve as the style
                        // names in the pick list.
                        var dbDictionary = (DBDictionary)tr.GetObject(db.MLeaderStyleDictionaryId, OpenMode.ForRead);
                        var names = new List<string>();
                        foreach (var entry in dbDictionary)
                        {
                            names.Add(entry.Key);
                        }

                        var sl = new SelectionList { LvList = { ItemsSource = names }, Title = Language.GetItem("cb6") };
                        if (sl.ShowDialog() == true)
                        {
                            var toCopyArrows = new List<MLeaderStyleData>();
                            foreach (var item in sl.LvList.SelectedItems)
                            {
                                // Each picked key is looked up with GetAt and the entry is opened
                                // as an MLeaderStyle.
                                var mLeaderStyle = tr.GetObject(dbDictionary.GetAt(item.ToString()), OpenMode.ForRead) as MLeaderStyle;

                                var mleaderStyleData = MultiLeaderService.ToData(mLeaderStyle);
                                toCopyArrows.Add(mleaderStyleData);
                                // Name is set from the dictionary key, so the duplicate check
                                // below compares keys with the names of items already listed.
                                var newitem = new MLeaderStyleItem
                                {
                                    Name = item.ToString(),
                                    CanDelete = true,
                                    Selected = false,
                                    MLeaderStyle = mleaderStyleData
                                };

                                if (!MLeaderStyles.Any(x => x.Name.Equals(newitem.Name)))
                                {
                                    // The text style is resolved from TextStyleId. A text style
                                    // not yet listed is added below as a linked item, as in the
                                    // dimension style case.
                                    var txtData = StandardHelpers.GetTextStyleByObjectId(newitem.MLeaderStyle.TextStyleId);
                                    newitem.TextStyle = txtData;
                                    MLeaderStyles.Add(newitem);

                                    if (!TextStyles.Any(x => x.Name.Equals(txtData.Name)))
                                    {
                                        var textStyleItem = new TextStyleItem
                                        {
                                            CanDelete = true,
                                            Selected = false,
                                            IsMPStandard = false,
                                            IsLink = true,

                                            TextStyle = txtData
                                        };
                                        TextStyles.Add(textStyleItem);
                                        needUpdateTextStyles = true;
                                    }
                                }
                            }

                            // Arrow blocks of every picked style are copied, including styles
                            // skipped as duplicates above.
                            if (toCopyArrows.Any())
                            {
                                CopyMleaderArrow(toCopyArrows);
                            }

                            // The multileader list is saved only when the dialog was accepted,
                            // while the list view is rebound below in every case.
                            MLeaderStyleFunctions.SaveMLeaderStylesToStorageFile(MLeaderStyles);
                        }

                        tr.Commit();
                    }
                }

                LbMLeaderStyles.ItemsSource = null;
                LbMLeaderStyles.ItemsSource = MLeaderStyles;
                if (needUpdateTextStyles)
                {
                    LbTextStyles.ItemsSource = null;
                    LbTextStyles.ItemsSource = TextStyles;
                    TextStyleFunctions.SaveTextStylesToStorageFile(TextStyles);
                }
            }
            catch (Exception exception)
            {
                ExceptionBox.Show(exception);
            }
        }

        /// <summary>
        /// Same as CopyDimArrow, but each multileader style contributes only its ArrowSymbolId, and
        /// null ids are skipped. The blocks are cloned from the active drawing into the helper
        /// drawing with Replace, and the helper file is saved back to its path.
        /// </summary>
        private static void CopyMleaderArrow(IEnumerable<MLeaderStyleData> mLeaderStyles)
        {
            try
            {
                var dwg = Application.DocumentManager.MdiActiveDocument.Database;
                using (var btDb = new Database(false, true))
                {
                    var path = Path.Combine(Constants.UserDataDirectory, "peldeNiaHelper.dwg");
                    // The helper file is extracted again if missing. If it still does not exist,
                    // no arrows are copied and no error is shown.
                    if (!File.Exists(path))
                    {
                        StandardHelpers.ExtractHelperDwg();
                    }

                    if (File.Exists(path))
                    {
                        btDb.ReadDwgFile(path, FileShare.ReadWrite, true, string.Empty);
                        var mSpace = SymbolUtilityServices.GetBlockModelSpaceId(btDb);
                        var ids = new ObjectIdCollection();
                        foreach (var mLeaderStyle in mLeaderStyles)
                        {
                            if (mLeaderStyle.ArrowSymbolId != ObjectId.Null)
                            {
                                ids.Add(mLeaderStyle.ArrowSymbolId);
                            }
                        }

                        var idMap = new IdMapping();
                        // With Replace, blocks already in the helper under the same name are
                        // overwritten by the active drawing's versions.
                        dwg.WblockCloneObjects(ids, mSpace, idMap, DuplicateRecordCloning.Replace, false);
                        btDb.SaveAs(path, DwgVersion.AC1027);
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionBox.Show(e);
            }
        }

        /// <summary>
        /// Deletes the selected multileader style and settles its text style with the same two
        /// questions and the same removal steps as deleting a dimension style. A yes to both
        /// removes the text style together with every dimension and multileader style that uses it,
        /// and a no to the second keeps everything.
        /// </summary>
        private void BtDeleteMLeaderStyle_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                object selected = LbMLeaderStyles.SelectedItem;
                if (selected is MLeaderStyleItem item)
                {
                    // Cleared only when the user declines the second question, and then the
                    // multileader style stays in the list.
                    var needDeleteMleaderStyleItem = true;
                    if (TextStyles.Any(x => x.Name.Equals(item.TextStyle.Name)))
                    {
                        if (MessageBox.ShowYesNo(Language.GetItem("msg7"), MessageBoxIcon.Question))
                        {
                            var linkedStyles = GetLinkedStyles(item.TextStyle.Name);
                            if (!string.IsNullOrEmpty(linkedStyles))
                            {
                                if (MessageBox.ShowYesNo(
                                    $"{Language.GetItem("msg5")} {Environment.NewLine}{linkedStyles}{Environment.NewLine}{Language.GetItem("msg6")}", MessageBoxIcon.Question))
                                {
                                    // RemoveAll drops every text style item with this name.
                                    TextStyles.RemoveAll(x => x.Name.Equals(item.TextStyle.Name));

                                    var needUpdateDimStyles = false;
                                    var byDimStyles =
                                        DimStyles.Where(dimStyleItem =>
                                                dimStyleItem.TextStyle.Name.Equals(item.TextStyle.Name))
                                            .ToList();
                                    if (byDimStyles.Any())
                                    {
                                        needUpdateDimStyles = true;
                                        foreach (var dimStyleItem in byDimStyles)
                                        {
                                            DimStyles.Remove(dimStyleItem);
                                        }
                                    }

                                    if (needUpdateDimStyles)
                                    {
                                        LbDimStyles.ItemsSource = null;
                                        LbDimStyles.ItemsSource = DimStyles;
                                        DimStyleFunctions.SaveDimStylesToStorageFile(DimStyles);
                                    }

                                    // The selected multileader style uses this text style, so it
                                    // is among the styles removed here, and the later Remove(item)
                                    // then returns false.
                                    var needUpdateMLeaders = false;
                                    var byMLeaders =
                                        MLeaderStyles.Where(mleaderStyleItem =>
                                                mleaderStyleItem.TextStyle.Name.Equals(item.TextStyle.Name))
                                            .ToList();
                                    if (byMLeaders.Any())
                                    {
                                        needUpdateMLeaders = true;
                                        foreach (var mleaderStyleItem in byMLeaders)
                                        {
                                            MLeaderStyles.Remove(mleaderStyleItem);
                                        }
                                    }

                                    if (needUpdateMLeaders)
                                    {
                                        LbMLeaderStyles.ItemsSource = null;
                                        LbMLeaderStyles.ItemsSource = MLeaderStyles;
                                        MLeaderStyleFunctions.SaveMLeaderStylesToStorageFile(MLeaderStyles);
                                    }
                                }
                                else
                                {
                                    needDeleteMleaderStyleItem = false;
                                }
                            }
                        }
                        else
                        {
                            // When the user keeps the text style, need records whether some
                            // multileader style, or a dimension style whose name differs from the
                            // selected style's name, still uses it. If none does, IsLink is
                            // cleared on the matching text style items other than "MpTextStyle".
                            var need = false;
                            foreach (var mleaderStyleItem in MLeaderStyles)
                            {
                                if (mleaderStyleItem.TextStyle.Name.Equals(item.TextStyle.Name))
                                {
                                    need = true;
                                }
                            }

                            foreach (var dimStyleItem in DimStyles)
                            {
                                if (!dimStyleItem.Name.Equals(item.Name))
                                {
                                    if (dimStyleItem.TextStyle.Name.Equals(item.TextStyle.Name))
                                    {
                                        need = true;
                                    }
                                }
                            }

                            if (!need)
                            {
                                foreach (var textStyleItem in TextStyles)
                                {
                                    if (!textStyleItem.Name.Equals("MpTextStyle"))
                                    {
                                        if (textStyleItem.Name.Equals(item.TextStyle.Name))
                                            textStyleItem.IsLink = false;
                                    }
                                }
                            }
                        }

                        // The text style list is rebound and saved whenever the selected style's
                        // text style was listed.
                        LbTextStyles.ItemsSource = null;
                        LbTextStyles.ItemsSource = TextStyles;
                        TextStyleFunctions.SaveTextStylesToStorageFile(TextStyles);
                    }

                    // Removes the selected multileader style unless the user declined the second
                    // question.
                    if (needDeleteMleaderStyleItem)
                    {
                        MLeaderStyles.Remove(item);
                        LbMLeaderStyles.ItemsSource = null;
                        LbMLeaderStyles.ItemsSource = MLeaderStyles;
                        MLeaderStyleFunctions.SaveMLeaderStylesToStorageFile(MLeaderStyles);
                    }
                }
            }
            catch (Exception exception)
            {
                ExceptionBox.Show(exception);
            }
        }

        /// <summary>
        /// Checking a multileader style also checks its text style. "MpMleaderStyle" always maps to
        /// "MpTextStyle". Single throws unless exactly one multileader style has the checkbox's
        /// name, and the catch shows that exception.
        /// </summary>
        private void MleaderStyleCheckBox_OnChecked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender is CheckBox checkBox && checkBox.HasContent)
                {
                    var mLeaderStyle =
                        MLeaderStyles.Single(x => x.Name.Equals(checkBox.Content.ToString()));
                    if (mLeaderStyle != null)
                    {
                        var needTextStyle = mLeaderStyle.Name.Equals("MpMleaderStyle")
                            ? "MpTextStyle"
                            : mLeaderStyle.TextStyle.Name;
                        // Every text style item with the required name is set to selected, and the
                        // list view is rebound afterwards.
                        foreach (var item in TextStyles)
                        {
                            if (item.Name.Equals(needTextStyle))
                            {
                                if (!item.Selected)
                                {
                                    item.Selected = true;
                                }
                            }
                        }

                        LbTextStyles.ItemsSource = null;
                        LbTextStyles.ItemsSource = TextStyles;
                    }
                }
            }
            catch (Exception exception)
            {
                ExceptionBox.Show(exception);
            }
        }

        /// <summary>
        /// Enables the multileader delete button only for a selected item whose CanDelete is true,
        /// and disables it when nothing is selected.
        /// </summary>
        private void LbMleaders_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var lb = sender as ListView;
            if (lb?.SelectedIndex != -1)
            {
                var selected = lb?.SelectedItem as MLeaderStyleItem;
                if (selected != null)
                    BtDeleteMLeaderStyle.IsEnabled = selected.CanDelete;
            }
            else
            {
                BtDeleteMLeaderStyle.IsEnabled = false;
            }
        }

        /// <summary>
        /// Builds the text for the delete questions: a localized heading and the names of the
        /// dimension styles using the given text style, then a second heading and the names of the
        /// multileader styles using it, one name per line. Example: text style T used by dimension
        /// styles D1 and D2 and by no multileader style gives the heading, ":", a line break, then
        /// "D1" and "D2" each followed by a line break. With no users the result is empty.
        /// </summary>
        private string GetLinkedStyles(string textStyleName)
        {
            var res = string.Empty;

            var dStyles = DimStyles.Where(dimStyleItem => dimStyleItem.TextStyle.Name.Equals(textStyleName));
            // Aggregate starts from an empty string and appends each name with a line break, so an
            // empty match set leaves the string empty and its heading is left out.
            var dStylesStr = dStyles.Aggregate(string.Empty,
                (current, dimStyleItem) => current + (dimStyleItem.Name + Environment.NewLine));

            if (!string.IsNullOrEmpty(dStylesStr))
            {
                // The dimension heading uses the same localization key as the title of the
                // dimension style pick dialog.
                res += Language.GetItem("cb5") + ":" + Environment.NewLine + dStylesStr;
            }

            var mStyles = MLeaderStyles.Where(mleaderStyleItem =>
                mleaderStyleItem.TextStyle.Name.Equals(textStyleName));
            var mStylesStr = mStyles.Aggregate(string.Empty,
                (current, mleaderStyleItem) => current + (mleaderStyleItem.Name + Environment.NewLine));

            if (!string.IsNullOrEmpty(mStylesStr))
            {
                // The multileader heading uses the same key as the title of the multileader pick
                // dialog.
                res += Language.GetItem("cb6") + ":" + Environment.NewLine + mStylesStr;
            }

            return res;
        }

        /// <summary>
        /// Opens the layer list editor empty and, if it returns true, adds a new deletable,
        /// non-standard, unchecked layer list built from the editor's layers and name text. The
        /// list is then rebound and saved.
        /// </summary>
        private void BtAddLayers_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // The editor receives the names of all existing layer lists and starts in create
                // mode, with no layers and OpenForChange false.
                var window = new LayersListWindow
                {
                    Title = Language.GetItem("h50"),
                    IsReadOnly = false,
                    Layers = null,
                    LLayersNames = LayersLists.Select(lbLayer => lbLayer.Name).ToList(),
                    OpenForChange = false
                };

                if (window.ShowDialog() == true)
                {
                    // The new list takes the editor's Layers collection and the name typed in its
                    // text box.
                    var newLayersOfStandartLayerList = new LayersList
                    {
                        Layers = window.Layers,
                        Name = window.TbLayersListName.Text,
                        CanDelete = true,
                        IsMPStandard = false,
                        Selected = false
                    };
                    LayersLists.Add(newLayersOfStandartLayerList);
                    LbLayers.ItemsSource = null;
                    LbLayers.ItemsSource = LayersLists;
                    LayersFunctions.SaveLayersToStorageFile(LayersLists);
                }
            }
            catch (Exception exception)
            {
                ExceptionBox.Show(exception);
            }
        }

        /// <summary>
        /// Removes the selected layer list, rebinds and saves. This method does not check CanDelete
        /// itself; LbLayers_OnSelectionChanged disables the button for lists that cannot be
        /// deleted.
        /// </summary>
        private void BtDeleteLayers_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                var layerList = LbLayers.SelectedItem as LayersList;
                if (layerList != null)
                {
                    LayersLists.Remove(layerList);

                    LbLayers.ItemsSource = null;
                    LbLayers.ItemsSource = LayersLists;
                    LayersFunctions.SaveLayersToStorageFile(LayersLists);
                }
            }
            catch (Exception exception)
            {
                ExceptionBox.Show(exception);
            }
        }

        /// <summary>
        /// Opens the selected layer list in the editor. "MpLayers" opens read-only with the OK
        /// button hidden. For any other list, the edited layers and name are written back into the
        /// same LayersList object when the editor returns true.
        /// </summary>
        private void BtEditLayer_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                var layerList = LbLayers.SelectedItem as LayersList;
                if (layerList != null)
                {
                    // The editor gets this list's own Layers collection and the names of all
                    // lists, including this one, and starts in change mode.
                    var window = new LayersListWindow
                    {
                        TbLayersListName = { Text = layerList.Name },
                        Layers = layerList.Layers,
                        LLayersNames = LayersLists.Select(lbLayer => lbLayer.Name).ToList(),
                        OpenForChange = true
                    };

                    if (layerList.Name.Equals("MpLayers"))
                    {
                        window.Title = Language.GetItem("h51");
                        window.IsReadOnly = true;
                        window.BtOk.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        window.Title = Language.GetItem("h50");
                        window.IsReadOnly = false;
                    }

                    // The name check is repeated here, so "MpLayers" is never changed even if the
                    // editor returns true.
                    if (window.ShowDialog() == true && !layerList.Name.Equals("MpLayers"))
                    {
                        // The existing object is updated in place, so its position in LayersLists
                        // and its other fields stay the same.
                        layerList.Layers = window.Layers;
                        layerList.Name = window.TbLayersListName.Text;
                        LbLayers.ItemsSource = null;
                        LbLayers.ItemsSource = LayersLists;
                        LayersFunctions.SaveLayersToStorageFile(LayersLists);
                    }
                }
            }
            catch (Exception exception)
            {
                ExceptionBox.Show(exception);
            }
        }

        /// <summary>
        /// Editing is enabled for any selected layer list, while deleting follows the list's
        /// CanDelete. Both buttons are disabled when nothing is selected.
        /// </summary>
        private void LbLayers_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var lb = sender as ListView;
            if (lb?.SelectedIndex != -1)
            {
                BtEditLayer.IsEnabled = true;
                var selected = lb?.SelectedItem as LayersList;
                if (selected != null)
                    BtDeleteLayers.IsEnabled = selected.CanDelete;
            }
            else
            {
                BtDeleteLayers.IsEnabled = false;
                BtEditLayer.IsEnabled = false;
            }
        }

        /// <summary>
        /// The settings checkbox handlers only change _ss. BtAdd_Click reads the values directly,
        /// and they reach the settings file only through SaveToSettingsFile in OnClosed, which runs
        /// when IsBought is true.
        /// </summary>
        private void ChkMakeLayersGroup_OnChecked(object sender, RoutedEventArgs e)
        {
            _ss.MakeLayersGroup = true;
        }

        private void ChkMakeLayersGroup_OnUnchecked(object sender, RoutedEventArgs e)
        {
            _ss.MakeLayersGroup = false;
        }

        /// <summary>
        /// Controls the AddOnCreateDwg setting. Like the other checkbox handlers, it writes only to
        /// _ss.
        /// </summary>
        private void ChkAddOnCreateDwg_OnChecked(object sender, RoutedEventArgs e)
        {
            _ss.AddOnCreateDwg = true;
        }

        private void ChkAddOnCreateDwg_OnUnchecked(object sender, RoutedEventArgs e)
        {
            _ss.AddOnCreateDwg = false;
        }

        /// <summary>
        /// Controls the AddOnOpenDwg setting, which is held in _ss until OnClosed saves it.
        /// </summary>
        private void ChkAddOnOpenDwg_OnChecked(object sender, RoutedEventArgs e)
        {
            _ss.AddOnOpenDwg = true;
        }

        private void ChkAddOnOpenDwg_OnUnchecked(object sender, RoutedEventArgs e)
        {
            _ss.AddOnOpenDwg = false;
        }

        /// <summary>
        /// ShowInfo is also passed by BtAdd_Click to both StandardCreationService calls.
        /// </summary>
        private void ChkShowInfo_OnChecked(object sender, RoutedEventArgs e)
        {
            _ss.ShowInfo = true;
        }

        private void ChkShowInfo_OnUnchecked(object sender, RoutedEventArgs e)
        {
            _ss.ShowInfo = false;
        }

        /// <summary>
        /// Controls the CopyOnCreateDwg setting, held in _ss like the others.
        /// </summary>
        private void ChkCopyOnCreateDwg_OnChecked(object sender, RoutedEventArgs e)
        {
            _ss.CopyOnCreateDwg = true;
        }

        private void ChkCopyOnCreateDwg_OnUnchecked(object sender, RoutedEventArgs e)
        {
            _ss.CopyOnCreateDwg = false;
        }

        /// <summary>
        /// Controls the CopyOnOpenDwg setting, held in _ss like the others.
        /// </summary>
        private void ChkCopyOnOpenDwg_OnChecked(object sender, RoutedEventArgs e)
        {
            _ss.CopyOnOpenDwg = true;
        }

        private void ChkCopyOnOpenDwg_OnUnchecked(object sender, RoutedEventArgs e)
        {
            _ss.CopyOnOpenDwg = false;
        }

        /// <summary>
        /// Refills the three default style combo boxes each time the tab at index 2 is selected, so
        /// they match the current lists. Each box gets a localized "none" entry at index 0 followed
        /// by the style names, and selects the stored name when present, otherwise index 0.
        /// </summary>
        private void MainTabControl_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged from the list views and combo boxes inside the tabs bubbles up to
            // this handler. Only events raised by a TabControl itself are handled, compared by
            // exact type.
            if (e.OriginalSource.GetType() != typeof(TabControl))
                return;

            var tc = sender as TabControl;
            if (tc?.SelectedIndex == 2)
            {
                var txts = TextStyles.Select(textStyleItem => textStyleItem.Name).ToList();
                txts.Insert(0, Language.GetItem("no"));
                CbDefaultTextStyle.ItemsSource = txts;
                var txt = UserConfigFile.GetValue("peldeNia", "DefaultTxtStyle");
                // Example: if the stored name is "A" and the list is ["none", "B", "A"], index 2
                // is selected. A name no longer in the list selects the "none" entry at index 0.
                // Changing the selection raises CbDefaultTextStyle_OnSelectionChanged, which
                // writes the choice into _ss.
                CbDefaultTextStyle.SelectedIndex = txts.Contains(txt) ? txts.IndexOf(txt) : 0;

                var dims = DimStyles.Select(dimStyleItem => dimStyleItem.Name).ToList();
                dims.Insert(0, Language.GetItem("no"));
                CbDefaultDimStyle.ItemsSource = dims;
                var dim = UserConfigFile.GetValue("peldeNia", "DefaultDimStyle");
                CbDefaultDimStyle.SelectedIndex = dims.Contains(dim) ? dims.IndexOf(dim) : 0;

                var mleaderStyles =
                    MLeaderStyles.Select(mleaderItem => mleaderItem.Name).ToList();
                mleaderStyles.Insert(0, Language.GetItem("no"));
                CbDefaultMLeaderStyle.ItemsSource = mleaderStyles;
                var mleaderStyle = UserConfigFile.GetValue("peldeNia", "DefaultMLeaderStyle");
                CbDefaultMLeaderStyle.SelectedIndex = mleaderStyles.Contains(mleaderStyle) ? mleaderStyles.IndexOf(mleaderStyle) : 0;
            }
        }

        /// <summary>
        /// Stores the chosen default text style in _ss, including the "none" entry at index 0 as
        /// its display text. It writes the value to the user config file only when IsBought is
        /// true. An index of -1 leaves the previous value in _ss.
        /// </summary>
        private void CbDefaultTextStyle_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is ComboBox cb)
            {
                if (cb.SelectedIndex != -1)
                {
                    _ss.DefaultTxtStyle = cb.SelectedItem.ToString();
                }
            }

            // In the paid state the value is written on every selection change, also when it was
            // not updated because the index was -1.
            if (IsBought)
                UserConfigFile.SetValue(ModPlusConnector.Instance.Name, "DefaultTxtStyle", _ss.DefaultTxtStyle, true);
        }

        /// <summary>
        /// Same as the text style handler, for the default dimension style that BtAdd_Click passes
        /// to SetCurrentStyles.
        /// </summary>
        private void CbDefaultDimStyle_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is ComboBox cb)
            {
                if (cb.SelectedIndex != -1)
                {
                    _ss.DefaultDimStyle = cb.SelectedItem.ToString();
                }
            }

            if (IsBought)
                UserConfigFile.SetValue(ModPlusConnector.Instance.Name, "DefaultDimStyle", _ss.DefaultDimStyle, true);
        }

        /// <summary>
        /// Same as the text style handler, for the default multileader style.
        /// </summary>
        private void CbDefaultMLeaderStyle_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is ComboBox cb)
            {
                if (cb.SelectedIndex != -1)
                {
                    _ss.DefaultMLeaderStyle = cb.SelectedItem.ToString();
                }
            }
            if (IsBought)
                UserConfigFile.SetValue(ModPlusConnector.Instance.Name, "DefaultMLeaderStyle", _ss.DefaultMLeaderStyle, true);
        }

        /// <summary>
        /// Reads another drawing into a side database and clones into the active drawing only the
        /// layers whose names it does not already have. Existing layers are left unchanged. Errors
        /// are shown and not rethrown, so BtCopyStandardsFromFile_OnClick goes on with the next
        /// copy.
        /// </summary>
        public static void CopyLayers(string sourceFile)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            var curDb = doc.Database;
            var sourceDb = new Database(false, true);
            try
            {
                using (doc.LockDocument())
                {
                    using (var tr = doc.TransactionManager.StartTransaction())
                    {
                        // The current layer table is used only for its Has lookups by name.
                        var lt = (LayerTable)tr.GetObject(curDb.LayerTableId, OpenMode.ForWrite);

                        // The source file is read while the current transaction is open.
                        // OpenForReadAndAllShare lets the file stay open elsewhere.
                        sourceDb.ReadDwgFile(sourceFile, FileOpenMode.OpenForReadAndAllShare, true, string.Empty);

                        var objIds = new ObjectIdCollection();

                        using (var sourceTx = sourceDb.TransactionManager.StartTransaction())
                        {
                            var sourceLt = (LayerTable)sourceTx.GetObject(sourceDb.LayerTableId, OpenMode.ForWrite);
                            // Only layers missing by name are collected. Example: if the source
                            // has 0, A and B and the current drawing has 0 and A, only B is
                            // cloned.
                            foreach (var objId in sourceLt)
                            {
                                var ltr = (LayerTableRecord)sourceTx.GetObject(objId, OpenMode.ForRead);
                                if (!lt.Has(ltr.Name))
                                {
                                    objIds.Add(objId);
                                }
                            }

                            sourceTx.Commit();
                        }

                        var mapping = new IdMapping();
                        // Clones from the source database into the current layer table. Ignore
                        // leaves any record that already exists in the destination as it is.
                        sourceDb.WblockCloneObjects(objIds, curDb.LayerTableId, mapping, DuplicateRecordCloning.Ignore, false);

                        tr.Commit();
                    }
                }
            }
            catch (Exception exception)
            {
                ExceptionBox.Show(exception);
            }
        }

        /// <summary>
        /// Same pattern as CopyLayers for text styles: only styles whose names the active drawing
        /// lacks are cloned, and existing ones are left unchanged.
        /// </summary>
        public static void CopyTextStyle(string sourceFile)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            var curDb = doc.Database;
            var sourceDb = new Database(false, true);
            try
            {
                using (doc.LockDocument())
                {
                    using (var tr = doc.TransactionManager.StartTransaction())
                    {
                        var lt = (TextStyleTable)tr.GetObject(curDb.TextStyleTableId, OpenMode.ForWrite);

                        sourceDb.ReadDwgFile(sourceFile, FileOpenMode.OpenForReadAndAllShare, true, string.Empty);

                        var objIds = new ObjectIdCollection();

                        using (var sourceTx = sourceDb.TransactionManager.StartTransaction())
                        {
                            var sourceLt = (TextStyleTable)sourceTx.GetObject(sourceDb.TextStyleTableId, OpenMode.ForWrite);
                            foreach (var objId in sourceLt)
                            {
                                var ltr = (TextStyleTableRecord)sourceTx.GetObject(objId, OpenMode.ForRead);
                                // Has checks by name in the current text style table, so a style
                                // present in both drawings is never collected.
                                if (!lt.Has(ltr.Name))
                                {
                                    objIds.Add(objId);
                                }
                            }

                            sourceTx.Commit();
                        }

                        var mapping = new IdMapping();
                        // The owner is the current text style table, and Ignore keeps existing
                        // records unchanged.
                        sourceDb.WblockCloneObjects(objIds, curDb.TextStyleTableId, mapping, DuplicateRecordCloning.Ignore, false);

                        tr.Commit();
                    }
                }
            }
            catch (Exception exception)
            {
                ExceptionBox.Show(exception);
            }
        }

        /// <summary>
        /// Same pattern as CopyLayers for dimension styles: only names missing in the active
        /// drawing are cloned.
        /// </summary>
        public static void CopyDimStyle(string sourceFile)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            var curDb = doc.Database;
            var sourceDb = new Database(false, true);
            try
            {
                using (doc.LockDocument())
                {
                    using (var tr = doc.TransactionManager.StartTransaction())
                    {
                        var lt = (DimStyleTable)tr.GetObject(curDb.DimStyleTableId, OpenMode.ForWrite);

                        sourceDb.ReadDwgFile(sourceFile, FileOpenMode.OpenForReadAndAllShare, true, string.Empty);

                        var objIds = new ObjectIdCollection();

                        using (var sourceTx = sourceDb.TransactionManager.StartTransaction())
                        {
                            var sourceLt = (DimStyleTable)sourceTx.GetObject(sourceDb.DimStyleTableId, OpenMode.ForWrite);
                            foreach (var objId in sourceLt)
                            {
                                var ltr = (DimStyleTableRecord)sourceTx.GetObject(objId, OpenMode.ForRead);
                                if (!lt.Has(ltr.Name))
                                {
                                    objIds.Add(objId);
                                }
                            }

                            sourceTx.Commit();
                        }

                        var mapping = new IdMapping();
                        // The clones are owned by the current dimension style table, and existing
                        // records are kept.
                        sourceDb.WblockCloneObjects(objIds, curDb.DimStyleTableId, mapping, DuplicateRecordCloning.Ignore,
                            false);

                        tr.Commit();
                    }
                }
            }
            catch (Exception exception)
            {
                ExceptionBox.Show(exception);
            }
        }

        /// <summary>
        /// Copies multileader styles whose names are not keys in the active drawing's multileader
        /// style dictionary. Unlike the table-based methods, it goes through dictionaries and
        /// compares each source style's Name with the current dictionary keys.
        /// </summary>
        public static void CopyMleaderStyle(string sourceFile)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            var curDb = doc.Database;
            var sourceDb = new Database(false, true);
            try
            {
                using (doc.LockDocument())
                {
                    using (var tr = doc.TransactionManager.StartTransaction())
                    {
                        // GetObject without an explicit transaction opens the dictionary through
                        // the top transaction started just above.
                        var lt = curDb.MLeaderStyleDictionaryId.GetObject(OpenMode.ForRead) as DBDictionary;

                        sourceDb.ReadDwgFile(sourceFile, FileOpenMode.OpenForReadAndAllShare, true, string.Empty);

                        var objIds = new ObjectIdCollection();

                        using (var sourceTx = sourceDb.TransactionManager.StartTransaction())
                        {
                            var sourceLt =
                                sourceDb.MLeaderStyleDictionaryId.GetObject(OpenMode.ForRead) as DBDictionary;
                            // When either dictionary cannot be opened as a DBDictionary, nothing
                            // is collected and the clone call gets an empty collection.
                            if (sourceLt != null)
                                foreach (var entry in sourceLt)
                                {
                                    var ltr = (MLeaderStyle)sourceTx.GetObject(entry.Value, OpenMode.ForRead);
                                    if (lt != null && !lt.Contains(ltr.Name))
                                    {
                                        objIds.Add(entry.Value);
                                    }
                                }

                            sourceTx.Commit();
                        }

                        var mapping = new IdMapping();
                        // The owner is the current multileader style dictionary, and Ignore keeps
                        // existing entries unchanged.
                        sourceDb.WblockCloneObjects(objIds, curDb.MLeaderStyleDictionaryId, mapping, DuplicateRecordCloning.Ignore, false);

                        tr.Commit();
                    }
                }
            }
            catch (Exception exception)
            {
                ExceptionBox.Show(exception);
            }
        }

        /// <summary>
        /// Lets the user pick a drawing to copy standards from. A confirmed choice is both stored
        /// in the user config file, which OnLoaded reads back, and shown in the text box.
        /// </summary>
        private void BtOpenFileToCopyFrom_OnClick(object sender, RoutedEventArgs e)
        {
            var ofd = new HostMgd.Windows.OpenFileDialog(Language.GetItem("msg8"), string.Empty, "dwg", string.Empty,
                HostMgd.Windows.OpenFileDialog.OpenFileDialogFlags.DefaultIsFolder);
            if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                UserConfigFile.SetValue(ModPlusConnector.Instance.Name, "FileToCopyFrom", ofd.Filename, true);
                TbFileToCopyFrom.Text = ofd.Filename;
            }
        }

        /// <summary>
        /// Checks in turn for an empty path, a missing file and no checked option, and shows an
        /// alert for the first failure. Otherwise it runs each checked copy in the order layers,
        /// text styles, dimension styles, multileader styles, and closes the window.
        /// </summary>
        private void BtCopyStandardsFromFile_OnClick(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(TbFileToCopyFrom.Text))
            {
                MessageBox.Show(Language.GetItem("msg9"), MessageBoxIcon.Alert);
            }
            else if (!File.Exists(TbFileToCopyFrom.Text))
            {
                MessageBox.Show(Language.GetItem("msg10"), MessageBoxIcon.Alert);
            }
            else if (ChkLayersToCopyFromFile.IsChecked != true && ChkTextStylesToCopyFromFile.IsChecked != true &&
                     ChkDimStylesToCopyFromFile.IsChecked != true && ChkMLeadersToCopyFromFile.IsChecked != true)
            {
                MessageBox.Show(Language.GetItem("msg11"), MessageBoxIcon.Alert);
            }
            else
            {
                // Each copy method catches its own exceptions, so a failed copy does not stop the
                // following ones or the Close call.
                if (ChkLayersToCopyFromFile.IsChecked != null && ChkLayersToCopyFromFile.IsChecked.Value)
                    CopyLayers(TbFileToCopyFrom.Text);
                if (ChkTextStylesToCopyFromFile.IsChecked != null && ChkTextStylesToCopyFromFile.IsChecked.Value)
                    CopyTextStyle(TbFileToCopyFrom.Text);
                if (ChkDimStylesToCopyFromFile.IsChecked != null && ChkDimStylesToCopyFromFile.IsChecked.Value)
                    CopyDimStyle(TbFileToCopyFrom.Text);
                if (ChkMLeadersToCopyFromFile.IsChecked != null && ChkMLeadersToCopyFromFile.IsChecked.Value)
                    CopyMleaderStyle(TbFileToCopyFrom.Text);
                // Closing raises OnClosed, which saves the settings and lists.
                Close();
            }
        }

        /// <summary>
        /// Available only in the paid state. Otherwise a message is shown and the method returns.
        /// Asks for an XML file name and passes all four lists to
        /// StandardsFunctions.SaveStandardsToFile.
        /// </summary>
        private async void BtExportToFile_OnClick(object sender, RoutedEventArgs e)
        {
            if (IsBought == false)
            {
                await DialogManager.ShowMessageAsync(
                    this,
                    Language.GetItem("h54"),
                    string.Empty,
                    MessageDialogStyle.Affirmative);
                return;
            }

            // OverwritePrompt asks before an existing file is replaced, and the suggested name is
            // "Standards.xml".
            var dlg = new System.Windows.Forms.SaveFileDialog
            {
                OverwritePrompt = true,
                Filter = "Xml (*.xml)|*.xml",
                Title = Language.GetItem("h55"),
                FileName = "Standards.xml", 
                RestoreDirectory = true
            };

            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                StandardsFunctions.SaveStandardsToFile(LayersLists, TextStyles, DimStyles, MLeaderStyles, dlg.FileName);
            }
        }

        /// <summary>
        /// Available only in the paid state. Loads an XML file whose root element must be
        /// "ModPlusStandards" and appends the items of each section found to the matching list. All
        /// four lists are then saved. Load or parse errors are shown in ExceptionBox.
        /// </summary>
        private async void BtImportFromFile_OnClick(object sender, RoutedEventArgs e)
        {
            if (IsBought == false)
            {
                await DialogManager.ShowMessageAsync(
                    this,
                    Language.GetItem("h54"),
                    string.Empty,
                    MessageDialogStyle.Affirmative);
                return;
            }

            var openFileDialog = new System.Windows.Forms.OpenFileDialog
            {
                CheckFileExists = true,
                Multiselect = false,
                Filter = "Xml (*.xml)|*.xml",
                Title = Language.GetItem("h56")
            };

            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                try
                {
                    // XElement.Load throws on a file that is not well-formed XML, and the catch
                    // below shows that exception.
                    var xDoc = System.Xml.Linq.XElement.Load(openFileDialog.FileName);
                    // A file with any other root name is rejected with a message and no list is
                    // changed.
                    if(xDoc.Name != "ModPlusStandards")
                    {
                        await DialogManager.ShowMessageAsync(
                            this,
                            Language.GetItem("h57"),
                            string.Empty,
                            MessageDialogStyle.Affirmative);
                        return;
                    }

                    // Each section is optional. A missing section leaves its list and list view
                    // unchanged.
                    var xLayers = xDoc.Element("Layers");
                    if (xLayers != null)
                    {
                        var layersLists = LayersFunctions.GetLayersListsFromXElement(xLayers);
                        // Imported items are appended after the existing ones with AddRange.
                        LayersLists.AddRange(layersLists);
                        LbLayers.ItemsSource = null;
                        LbLayers.ItemsSource = LayersLists;
                    }

                    var xTextStyles = xDoc.Element("TextStyles");
                    if(xTextStyles != null)
                    {
                        var textStyleItems = TextStyleFunctions.GeTextStyleItemsFromXElement(xTextStyles);
                        TextStyles.AddRange(textStyleItems);
                        LbTextStyles.ItemsSource = null;
                        LbTextStyles.ItemsSource = TextStyles;
                    }

                    var xDimStyles = xDoc.Element("DimStyles");
                    if (xDimStyles != null)
                    {
                        var dimStyleItems = DimStyleFunctions.GetDimStyleItemsFromXElement(xDimStyles);
                        DimStyles.AddRange(dimStyleItems);
                        LbDimStyles.ItemsSource = null;
                        LbDimStyles.ItemsSource = DimStyles;
                    }

                    var xMLeaderStyles = xDoc.Element("MLeaderStyles");
                    if(xMLeaderStyles != null)
                    {
                        var mLeaderStyleItems = MLeaderStyleFunctions.GetMLeaderStyleItemsFromXElement(xMLeaderStyles);
                        MLeaderStyles.AddRange(mLeaderStyleItems);
                        LbMLeaderStyles.ItemsSource = null;
                        LbMLeaderStyles.ItemsSource = MLeaderStyles;
                    }

                    // All four lists are saved even when only some sections were present.
                    LayersFunctions.SaveLayersToStorageFile(LayersLists);
                    TextStyleFunctions.SaveTextStylesToStorageFile(TextStyles);
                    DimStyleFunctions.SaveDimStylesToStorageFile(DimStyles);
                    MLeaderStyleFunctions.SaveMLeaderStylesToStorageFile(MLeaderStyles);
                }
                catch (Exception exception)
                {
                    ExceptionBox.Show(exception);
                }
            }
        }

        /// <summary>
        /// UpdateExisting is passed by BtAdd_Click to AddStandardsToDwg. Here it is only stored in
        /// _ss.
        /// </summary>
        private void ChkUpdateExisting_OnChecked(object sender, RoutedEventArgs e)
        {
            _ss.UpdateExisting = true;
        }

        private void ChkUpdateExisting_OnUnchecked(object sender, RoutedEventArgs e)
        {
            _ss.UpdateExisting = false;
        }
    }
}

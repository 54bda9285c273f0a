/*
 * Builds the option state for a totals-collection dialog from the working drawing, the other open
 * documents and the user's stored settings, and writes those settings back. The constructor
 * creates the three collections and then runs Init, which fills them and restores the saved flags
 * and block selection through the setters, so change notifications fire while the object is still
 * being built. Views bind to the properties and collections, and SaveToConfigFile later stores the
 * flags and the selected block names under the same keys that Init reads.
 */
using ModPlusAPI;
using ModPlusAPI.Mvvm;
using solnoriaTotals.Models;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Teigha.DatabaseServices;
using Teigha.Runtime;
using AcadApp = HostMgd.ApplicationServices.Application;
using OpenMode = Teigha.DatabaseServices.OpenMode;

namespace solnoriaTotals.Contexts
{
    /// <summary>
    /// Привязка к файлу настроек текущего пользователя
    /// </summary>
    public class CollectSettings : ObservableObject
    {
        /// <summary>
        /// Shared by Init, which reads stored values, and SaveToConfigFile, which writes them,
        /// under the same string keys.
        /// </summary>
        private readonly UserConfigFileUtils _userConfigFileUtils;
        
        /// <summary>
        /// Not read from or written to the config store, so it keeps its default of 0 on every
        /// construction.
        /// </summary>
        private int _searchInVariant;
        private bool _searchInCurrentDrawing;
        private bool _collectSheets;
        private bool _collectSpecifications;
        private bool _collectRefDoc;
        private bool _useMpFormats;
        private bool _useBlocksAsFormats;

        public CollectSettings(UserConfigFileUtils userConfigFileUtils)
        {
            _userConfigFileUtils = userConfigFileUtils;
            // The collections must exist before Init runs, because Init adds items to them and
            // then marks stored blocks as selected.
            Layouts = new ObservableCollection<LayoutToSearch>();
            FormatBlocks = new ObservableCollection<FormatBlock>();
            OpenedDocs = new ObservableCollection<OpenedDoc>();
            // Runs during construction, so the working database and the document manager are read
            // at that moment and are not refreshed afterwards.
            Init();
        }

        public int SearchInVariant
        {
            get => _searchInVariant;
            set
            {
                if (_searchInVariant == value)
                    return;
                _searchInVariant = value;
                OnPropertyChanged();
                // IsEnabledDrawingsList is computed from this property, so the view is told to
                // re-read it as well.
                OnPropertyChanged(nameof(IsEnabledDrawingsList));
            }
        }
        
        public bool SearchInCurrentDrawing
        {
            get => _searchInCurrentDrawing;
            set
            {
                if (_searchInCurrentDrawing == value)
                    return;
                _searchInCurrentDrawing = value;
                OnPropertyChanged();
                // Also affects the derived IsEnabledDrawingsList, which raises no notification of
                // its own.
                OnPropertyChanged(nameof(IsEnabledDrawingsList));
            }
        }

        public bool CollectSheets
        {
            get => _collectSheets;
            set
            {
                if (_collectSheets == value)
                    return;
                _collectSheets = value;
                OnPropertyChanged();
            }
        }
        
        public bool CollectSpecifications
        {
            get => _collectSpecifications;
            set
            {
                if (_collectSpecifications == value)
                    return;
                _collectSpecifications = value;
                OnPropertyChanged();
            }
        }
        
        public bool CollectRefDoc
        {
            get => _collectRefDoc;
            set
            {
                if (_collectRefDoc == value)
                    return;
                _collectRefDoc = value;
                OnPropertyChanged();
            }
        }

        public bool UseMpFormats
        {
            get => _useMpFormats;
            set
            {
                if (_useMpFormats == value)
                    return;
                _useMpFormats = value;
                OnPropertyChanged();
            }
        }

        public bool UseBlocksAsFormats
        {
            get => _useBlocksAsFormats;
            set
            {
                if (_useBlocksAsFormats == value)
                    return;
                _useBlocksAsFormats = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The list is enabled only for variant 0 with the current-drawing option off. For example,
        /// SearchInVariant 0 and SearchInCurrentDrawing false give true, while variant 1, or
        /// variant 0 with the option on, gives false.
        /// </summary>
        public bool IsEnabledDrawingsList => SearchInVariant == 0 && !SearchInCurrentDrawing;

        /// <summary>
        /// Доступные выбору листы модели
        /// </summary>
        public ObservableCollection<LayoutToSearch> Layouts { get; }

        /// <summary>
        /// Доступные выбору открытые чертежи
        /// </summary>
        public ObservableCollection<OpenedDoc> OpenedDocs { get; }

        /// <summary>
        /// Доступные имена блоков форматов
        /// </summary>
        public ObservableCollection<FormatBlock> FormatBlocks { get; }
        
        public ICommand SelectAllLayoutsCommand
        {
            get
            {
                // Each read of the property builds a new command, and that command acts on
                // whatever items are in Layouts when it runs.
                return new RelayCommand(
                    () =>
                    {
                        foreach (var layout in Layouts)
                        {
                            layout.Selected = true;
                        }
                    });
            }
        }
        
        public ICommand UnselectAllLayoutsCommand
        {
            get
            {
                return new RelayCommand(
                    () =>
                    {
                        foreach (var layout in Layouts)
                        {
                            layout.Selected = false;
                        }
                    });
            }
        }

        public void SaveToConfigFile()
        {
            // SearchInVariant is not stored here, matching Init, which never restores it.
            _userConfigFileUtils.SetValue(UseMpFormats, "UseMpFormats");
            _userConfigFileUtils.SetValue(UseBlocksAsFormats, "UseBlocksAsFormats");

            _userConfigFileUtils.SetValue(CollectSheets, "CollectSheets");
            _userConfigFileUtils.SetValue(CollectSpecifications, "CollectSpecifications");
            _userConfigFileUtils.SetValue(CollectRefDoc, "CollectRefDoc");
            
            _userConfigFileUtils.SetValue(SearchInCurrentDrawing, "SearchInCurrentDrawing");

            // Only selected blocks are stored, joined with ';'. For example, A selected, B not and
            // C selected gives "A;C", which Init later splits back into A and C.
            var blocksToSearch = FormatBlocks.Where(b => b.Selected).Select(b => b.Name);
            _userConfigFileUtils.SetValue(string.Join(";", blocksToSearch), "BlocksToSearch");
        }

        private void Init()
        {
            var db = HostApplicationServices.WorkingDatabase;
            using (var transaction = db.TransactionManager.StartTransaction())
            {
                // get blocks
                var bt = (BlockTable)transaction.GetObject(db.BlockTableId, OpenMode.ForRead);
                // Named block definitions from the block table are offered as candidate format
                // blocks.
                foreach (ObjectId btrId in bt)
                {
                    var btr = (BlockTableRecord)transaction.GetObject(btrId, OpenMode.ForRead);
                    // Layout blocks and anonymous blocks are skipped, so only named, user-visible
                    // definitions reach FormatBlocks.
                    if (btr.IsLayout || btr.IsAnonymous)
                        continue;
                    FormatBlocks.Add(new FormatBlock(btr.Name));
                }
                
                // get paper space layouts
                var dict = transaction.GetObject(db.LayoutDictionaryId, OpenMode.ForRead, false) as DBDictionary;
                if (dict != null)
                {
                    foreach (DBDictionaryEntry entry in dict)
                    {
                        var lytId = entry.Value;

                        var lay = transaction.GetObject(lytId, OpenMode.ForRead) as Layout;
                        // The model layout is excluded, so Layouts holds only paper-space layouts.
                        if (lay != null && !lay.ModelType)
                            Layouts.Add(new LayoutToSearch(lay));
                    }
                }

                // Only reads were made here, and the commit simply ends the transaction.
                transaction.Commit();
            }

            var blocksToSearchString = _userConfigFileUtils.GetValue("BlocksToSearch");
            // When nothing is stored, every block keeps the selection state it was constructed
            // with.
            if (!string.IsNullOrEmpty(blocksToSearchString))
            {
                var blocksToSearch = blocksToSearchString.Split(';');
                foreach (var formatBlock in FormatBlocks)
                {
                    // A block is matched by its exact name using default string equality, which is
                    // case-sensitive.
                    if (blocksToSearch.Contains(formatBlock.Name))
                        formatBlock.Selected = true;
                }
            }

            foreach (var docx in AcadApp.DocumentManager)
            {
                // The active document is left out, so OpenedDocs lists only the other open
                // drawings.
                if (docx is HostMgd.ApplicationServices.Document doc && 
                    doc != AcadApp.DocumentManager.MdiActiveDocument)
                {
                    OpenedDocs.Add(new OpenedDoc(doc));
                }
            }

            // The format options default to false and the collect options to true. Because
            // SearchInCurrentDrawing also defaults to true, IsEnabledDrawingsList starts as false
            // for a user with no stored settings.
            UseMpFormats = _userConfigFileUtils.GetValue(false, "UseMpFormats");
            UseBlocksAsFormats = _userConfigFileUtils.GetValue(false, "UseBlocksAsFormats");
            
            CollectSheets = _userConfigFileUtils.GetValue(true, "CollectSheets");
            CollectSpecifications = _userConfigFileUtils.GetValue(true, "CollectSpecifications");
            CollectRefDoc = _userConfigFileUtils.GetValue(true, "CollectRefDoc");
            
            SearchInCurrentDrawing = _userConfigFileUtils.GetValue(true, "SearchInCurrentDrawing");
        }
    }
}

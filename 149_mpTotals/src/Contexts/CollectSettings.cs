/*
 * Gathers the user's options for a collection run in an AutoCAD drawing as bindable properties,
 * and fills three candidate lists: named blocks, paper-space layouts and the other open documents.
 * The constructor creates the lists and then calls Init, which reads the working database inside
 * one transaction, restores saved block choices from the user config file, lists the open
 * documents and finally restores the flags. SaveToConfigFile writes the flags back under their
 * property names, and the selected block names as one ';'-joined string. IsEnabledDrawingsList is
 * computed from SearchInVariant and SearchInCurrentDrawing, so the setters of both raise a change
 * for it.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using ModPlusAPI;
using ModPlusAPI.Mvvm;
using mpTotals.Models;

namespace mpTotals.Contexts
{
    /// <summary>
    /// Вариант сбора
    /// </summary>
    public class CollectSettings : ObservableObject
    {
        /// <summary>
        /// Read from in Init and written to in SaveToConfigFile; the key strings used in both
        /// places must match for settings to round-trip.
        /// </summary>
        private readonly UserConfigFileUtils _userConfigFileUtils;
        /// <summary>
        /// IsEnabledDrawingsList is true only when this is 0; it is neither loaded nor saved here,
        /// so each new instance starts at 0.
        /// </summary>
        private int _searchInVariant;
        private bool _searchInCurrentDrawing;
        private bool _collectSheets;
        private bool _collectSpecifications;
        private bool _collectRefDoc;
        private bool _useMpFormats;
        private bool _useBlocksAsFormats;

        /// <summary>
        /// Создает новый экземпляр объекта <see cref="CollectSettings"/>
        /// </summary>
        /// <param name="userConfigFileUtils">Объект для работы с файлом конфигурации</param>
        public CollectSettings(UserConfigFileUtils userConfigFileUtils)
        {
            _userConfigFileUtils = userConfigFileUtils;
            // The collections must exist before Init runs, because Init adds to them.
            Layouts = new ObservableCollection<LayoutToSearch>();
            FormatBlocks = new ObservableCollection<FormatBlock>();
            OpenedDocs = new ObservableCollection<OpenedDoc>();

            // Init reads HostApplicationServices.WorkingDatabase and the document manager, so the
            // object can only be built while AutoCAD has a working database.
            Init();
        }

        /// <summary>
        /// Ищем в
        /// </summary>
        public int SearchInVariant
        {
            get => _searchInVariant;
            set
            {
                // Skipping equal values avoids raising change events, and re-evaluating
                // IsEnabledDrawingsList, when nothing changed.
                if (_searchInVariant == value)
                    return;
                _searchInVariant = value;
                OnPropertyChanged();
                // IsEnabledDrawingsList has no setter of its own, so bindings learn of its new
                // value only through this extra notification.
                OnPropertyChanged(nameof(IsEnabledDrawingsList));
            }
        }

        /// <summary>
        /// Искать только в текущем документе
        /// </summary>
        public bool SearchInCurrentDrawing
        {
            get => _searchInCurrentDrawing;
            set
            {
                if (_searchInCurrentDrawing == value)
                    return;
                _searchInCurrentDrawing = value;
                OnPropertyChanged();
                // Same dependency as in SearchInVariant: turning this on makes
                // IsEnabledDrawingsList false.
                OnPropertyChanged(nameof(IsEnabledDrawingsList));
            }
        }

        /// <summary>
        /// Собирать листы
        /// </summary>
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

        /// <summary>
        /// Собирать спецификации
        /// </summary>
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

        /// <summary>
        /// Собирать ссылочные документы
        /// </summary>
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

        /// <summary>
        /// Использовать форматки ModPlus
        /// </summary>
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

        /// <summary>
        /// Использовать блоки как форматки
        /// </summary>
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
        /// Состояние для списка с отрытыми документами
        /// </summary>
        public bool IsEnabledDrawingsList => SearchInVariant == 0 && !SearchInCurrentDrawing;

        /// <summary>
        /// Листы для сбора
        /// </summary>
        public ObservableCollection<LayoutToSearch> Layouts { get; }

        /// <summary>
        /// Открытые документы
        /// </summary>
        public ObservableCollection<OpenedDoc> OpenedDocs { get; }

        /// <summary>
        /// Блоки-форматки
        /// </summary>
        public ObservableCollection<FormatBlock> FormatBlocks { get; }

        /// <summary>
        /// Выбрать все листы для сбора
        /// </summary>
        public ICommand SelectAllLayoutsCommand => new RelayCommand(() =>
        {
            // A new RelayCommand is built on every read of the property; each run marks every
            // layout currently in Layouts as selected.
            foreach (var layoutToSearch in Layouts)
            {
                layoutToSearch.Selected = true;
            }
        });

        /// <summary>
        /// Снять выделение всех листов для сбора
        /// </summary>
        public ICommand UnselectAllLayoutsCommand => new RelayCommand(() =>
        {
            foreach (var layoutToSearch in Layouts)
            {
                // Clears the selection on every layout in Layouts, mirroring
                // SelectAllLayoutsCommand.
                layoutToSearch.Selected = false;
            }
        });

        /// <summary>
        /// Сохранить текущие настройки в конфигурационный файл
        /// </summary>
        public void SaveToConfigFile()
        {
            // Keys are the property names, which are the same names Init passes to GetValue when
            // restoring.
            _userConfigFileUtils.SetValue(UseMpFormats, nameof(UseMpFormats));
            _userConfigFileUtils.SetValue(UseBlocksAsFormats, nameof(UseBlocksAsFormats));
            _userConfigFileUtils.SetValue(CollectSheets, nameof(CollectSheets));
            _userConfigFileUtils.SetValue(CollectSpecifications, nameof(CollectSpecifications));
            _userConfigFileUtils.SetValue(CollectRefDoc, nameof(CollectRefDoc));
            _userConfigFileUtils.SetValue(SearchInCurrentDrawing, nameof(SearchInCurrentDrawing));
            // Only selected blocks are stored; with blocks A, B and C and only A and C selected,
            // the value is "A;C". With none selected an empty string is saved, which Init treats
            // as no saved choice.
            _userConfigFileUtils.SetValue(
                string.Join(";", FormatBlocks.Where(b => b.Selected).Select(b => b.Name)),
                "BlocksToSearch");
        }

        /// <summary>
        /// Fills FormatBlocks and Layouts from the working database, then applies the saved block
        /// choices, then collects the other open documents, and last restores the flags.
        /// </summary>
        private void Init()
        {
            // Текущие блоки
            var db = HostApplicationServices.WorkingDatabase;
            // Every object is opened ForRead; the transaction only gives scoped access and
            // disposes the opened objects at the end.
            using (var transaction = db.TransactionManager.StartTransaction())
            {
                var blockTable = (BlockTable)transaction.GetObject(db.BlockTableId, OpenMode.ForRead);

                foreach (var objectId in blockTable)
                {
                    var record = (BlockTableRecord)transaction.GetObject(objectId, OpenMode.ForRead);
                    // Layout block records (model and paper space) and anonymous blocks are left
                    // out, so only named user blocks are offered as format blocks.
                    if (!record.IsLayout && !record.IsAnonymous)
                    {
                        FormatBlocks.Add(new FormatBlock(record.Name));
                    }
                }

                // Листы
                var dictionary =
                    transaction.GetObject(db.LayoutDictionaryId, OpenMode.ForRead, false) as DBDictionary;
                // The 'as' casts give null instead of throwing, so a missing dictionary or a
                // non-layout entry is simply skipped.
                if (dictionary != null)
                {
                    foreach (var dbDictionaryEntry in dictionary)
                    {
                        var id = dbDictionaryEntry.Value;
                        var layout = transaction.GetObject(id, OpenMode.ForRead) as Layout;
                        if (layout != null)
                        {
                            // The Model layout is excluded, so Layouts holds only paper-space
                            // sheets.
                            if (!layout.ModelType)
                                Layouts.Add(new LayoutToSearch(layout));
                        }
                    }
                }

                // Committing ends the read-only transaction normally; nothing in the database was
                // changed.
                transaction.Commit();
            }

            // This runs after FormatBlocks is filled so that saved names can be matched to blocks;
            // for example, a saved value of "A;X" in a drawing with blocks A and B selects only A,
            // and X is ignored.
            var blocksToSearchString = _userConfigFileUtils.GetValue("BlocksToSearch");
            if (!string.IsNullOrEmpty(blocksToSearchString))
            {
                var names = blocksToSearchString.Split(';');
                foreach (var formatBlock in FormatBlocks)
                {
                    if (names.Contains(formatBlock.Name))
                        formatBlock.Selected = true;
                }
            }

            foreach (var document in Application.DocumentManager)
            {
                // The active document is excluded, so OpenedDocs lists only the other open
                // drawings; the type pattern skips any entry that is not a Document.
                if (document is Document d && d != Application.DocumentManager.MdiActiveDocument)
                {
                    OpenedDocs.Add(new OpenedDoc(d));
                }
            }

            // Values are assigned through the properties so that change notifications fire. When
            // no value has been saved, the two format options default to false and the collect and
            // current-drawing options default to true.
            UseMpFormats = _userConfigFileUtils.GetValue(false, nameof(UseMpFormats));
            UseBlocksAsFormats = _userConfigFileUtils.GetValue(false, nameof(UseBlocksAsFormats));
            CollectSheets = _userConfigFileUtils.GetValue(true, nameof(CollectSheets));
            CollectSpecifications = _userConfigFileUtils.GetValue(true, nameof(CollectSpecifications));
            CollectRefDoc = _userConfigFileUtils.GetValue(true, nameof(CollectRefDoc));
            SearchInCurrentDrawing = _userConfigFileUtils.GetValue(true, nameof(SearchInCurrentDrawing));
        }
    }
}

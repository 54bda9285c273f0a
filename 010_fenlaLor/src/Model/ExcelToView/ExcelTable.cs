/*
 * Describes one Excel table placed in a Revit view, with its source file, sheet, import range,
 * status and scale option. It is built either fresh at import or from a '$'-separated string read
 * from extensible storage, and GetStringForExtensibleStorage writes the same v2 layout back. When
 * the source file exists, a FileWatchService is created for the table and started, and Dispose
 * releases it. Property setters raise change notifications for the dependent display values
 * StatusColor, DisplayTableStatus and SourceSheetWithImportRange.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Media;
using Autodesk.Revit.DB;
using ModPlusAPI;
using ModPlusAPI.Mvvm;
using fenlaLor.Enums;
using fenlaLor.Services.ExcelToView;
using fenlaLor.Utils;
using RenbeRia;

namespace fenlaLor.Model.ExcelToView
{
    using View = Autodesk.Revit.DB.View;

    public class ExcelTable : ObservableObject, IDisposable
    {
        private readonly FileWatchService _fileWatchService;
        private bool _scaleByView;

        /// <summary>
        /// Для таблицы
        /// </summary>
        /// <param name="view"></param>
        /// <param name="name"></param>
        /// <param name="fileName"></param>
        /// <param name="sourceSheet"></param>
        /// <param name="importRange"></param>
        /// <param name="importRangeAddress"></param>
        /// <param name="scaleByView"></param>
        public ExcelTable(
            View view,
            string name, 
            string fileName,
            string sourceSheet,
            ImportRange importRange,
            string importRangeAddress,
            bool scaleByView)
        {
            // A fresh table always starts with status Ok and the creation time set to now.
            ViewId = view.Id;
            Name = name;
            ViewTypeDisplayName = view.ViewType.ToDisplayName();
            IsVisibleScaleByView = view.ViewType != ViewType.Schedule;
            FileName = fileName;
            SourceSheet = sourceSheet;
            DateCreation = DateTime.Now;
            TableStatus = TableStatus.Ok;
            ImportRange = importRange;
            ImportRangeAddress = importRangeAddress;
            _scaleByView = scaleByView;

            // The watcher is given this instance, so it must be started only after every field is
            // assigned.
            _fileWatchService = new FileWatchService(this);
            _fileWatchService.StartWatching();
        }

        /// <summary>
        /// Создание из строки, считанной из Extensible storage
        /// </summary>
        /// <param name="extStorageRepresenting"></param>
        /// <param name="view"></param>
        public ExcelTable(string extStorageRepresenting,
            View view)
        {
            // The v2 layout is v2$file$sheet$date$status$scaleByView$rangeAddress$importRange; the
            // older layout is name$file$sheet$date$(unused)$status. Fields missing from a short
            // string keep their defaults.
            var values = extStorageRepresenting.Split('$');
            // In v2 the name is not stored at all; index 0 holds only the marker.
            if (values[0] == "v2")
            {
                for (int i = 0; i < values.Length; i++)
                {
                    switch (i)
                    {
                        case 1:
                            _fileName = values[i];
                            break;
                        case 2:
                            SourceSheet = values[i];
                            break;
                        case 3:
                            DateCreation = TryGetDate(values[i]);
                            break;
                        case 4:
                            TableStatus = ConvertToTableStatus(values[i]);
                            break;
                        case 5:
                            // Text that does not parse as a bool gives false.
                            _scaleByView = bool.TryParse(values[i], out var b) && b;
                            break;
                        case 6:
                            ImportRangeAddress = values[i];
                            break;
                        case 7:
                            // Text that is not a known ImportRange name gives the enum default.
                            ImportRange = Enum.TryParse<ImportRange>(values[i], out var importRange) ? importRange : default;
                            break;
                    }
                }
            }
            else
            {
                for (var i = 0; i < values.Length; i++)
                {
                    switch (i)
                    {
                        case 0:
                            Name = values[i];
                            break;
                        case 1:
                            _fileName = values[i];
                            break;
                        case 2:
                            SourceSheet = values[i];
                            break;
                        case 3:
                            DateCreation = TryGetDate(values[i]);
                            break;
                        case 4:
                            // Масштаб был. Оставшаяся битость
                            break;
                        case 5:
                            TableStatus = ConvertToTableStatus(values[i]);
                            break;
                    }
                }

                // Older strings carry no range, so they fall back to the used area, and
                // ImportRangeAddress stays null.
                ImportRange = Enums.ImportRange.UsedArea;
            }

            Name = view.Name; // имя в любом случае берём с вида
            ViewTypeDisplayName = view.ViewType.ToDisplayName();
            ViewId = view.Id;
            IsVisibleScaleByView = view.ViewType != ViewType.Schedule;

            // Проверка файла на (1) - изменение; (2) - отсутсвие
            if (File.Exists(FileName))
            {
                // A missing sheet keeps its status; otherwise a file written after DateCreation
                // marks the table NeedUpdate. If the date could not be parsed, DateCreation is the
                // load time, so an older file is not flagged.
                if (TableStatus != TableStatus.SourceSheetMissing)
                {
                    var lastFileChangeDate = File.GetLastWriteTime(FileName);
                    if (lastFileChangeDate > DateCreation)
                        TableStatus = TableStatus.NeedUpdate;
                }

                // The watcher exists only when the file exists, which is why Dispose uses a null
                // check.
                _fileWatchService = new FileWatchService(this);
                _fileWatchService.StartWatching();
            }
            else
            {
                TableStatus = TableStatus.SourceFileMissing;
            }

        }

        public ElementId ViewId { get; private set; }

        public string Name { get; set; }

        /// <summary>
        /// Локализованное имя типа вида для DataGrid в списке таблиц
        /// </summary>
        public string ViewTypeDisplayName { get; }

        private string _fileName;
        public string FileName
        {
            get => _fileName;
            set
            {
                // A path to a non-existent file is ignored and the previous value kept, yet change
                // is still raised; on load the stored path is kept even when the file is missing.
                if (File.Exists(value))
                    _fileName = value;
                OnPropertyChanged(nameof(FileName));
            }
        }

        private TableStatus _tableStatus;
        public TableStatus TableStatus
        {
            get => _tableStatus;
            set
            {
                _tableStatus = value;
                OnPropertyChanged(nameof(TableStatus));
                OnPropertyChanged(nameof(StatusColor));
                OnPropertyChanged(nameof(DisplayTableStatus));
            }
        }

        public string DisplayTableStatus
        {
            get
            {
                // Any status other than the three listed, Ok included, shows the literal "Ok".
                return TableStatus switch
                {
                    TableStatus.NeedUpdate => Language.GetItem("ts1"),
                    TableStatus.SourceFileMissing => Language.GetItem("ts2"),
                    TableStatus.SourceSheetMissing => Language.GetItem("ts3"),
                    _ => "Ok"
                };
            }
        }

        private string _sourceSheet;
        public string SourceSheet
        {
            get => _sourceSheet;
            set
            {
                _sourceSheet = value;
                OnPropertyChanged(nameof(SourceSheet));
                OnPropertyChanged(nameof(SourceSheetWithImportRange));
            }
        }

        /// <summary>
        /// Показывается в окне обозревателя таблиц - в столбце SourceSheet
        /// </summary>
        public string SourceSheetWithImportRange =>
            !string.IsNullOrEmpty(ImportRangeAddress)
                ? SourceSheet + " [" + ImportRangeAddress + "]"
                : SourceSheet;

        public DateTime DateCreation { get; set; }

        /// <summary>
        /// Red for every status except Ok.
        /// </summary>
        public Brush StatusColor => TableStatus != TableStatus.Ok ? Brushes.Red : Brushes.Green;

        /// <summary>
        /// Соблюдать масштаб вида
        /// Создаётся из параметра. При редактировании - пересоздаётся
        /// </summary>
        public bool ScaleByView
        {
            get => _scaleByView;
            set
            {
                // Assigning the same value returns early, so nothing is re-saved; the constructors
                // set the field directly and so never trigger the save.
                if (_scaleByView == value)
                    return;

                _scaleByView = value;

                OnPropertyChanged(nameof(ScaleByView));
                // After a real change, DrawTableService.UpdateExtensibleData writes this table
                // back into storage; it runs inside SafeExecute.Execute, passed to
                // RenbeRiaEvent.Run.
                RenbeRiaEvent.Run(() =>
                    SafeExecute.Execute(() =>
                        DrawTableService.UpdateExtensibleData(this)));
            }
        }

        public bool IsVisibleScaleByView { get; }

        private string _importRangeAddress;

        /// <summary>
        /// Диапазон автоматического импорта: A1:E9
        /// </summary>
        public string ImportRangeAddress
        {
            get => _importRangeAddress;
            set
            {
                if (value == _importRangeAddress)
                    return;
                _importRangeAddress = value;
                OnPropertyChanged(nameof(ImportRangeAddress));
                OnPropertyChanged(nameof(SourceSheetWithImportRange));
            }
        }

        public ImportRange ImportRange { get; set; }

        private bool _isVisible = true;

        /// <summary>
        /// Для фильтра в списке таблиц
        /// </summary>
        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                if (_isVisible == value)
                    return;
                _isVisible = value;
                OnPropertyChanged(nameof(IsVisible));
            }
        }

        public string GetStringForExtensibleStorage()
        {
            // DateCreation is written with its default string form, which TryGetDate reads back;
            // TableStatus and ImportRange are written as enum names, which ConvertToTableStatus
            // and Enum.TryParse expect.
            return
                $"v2${FileName}${SourceSheet}${DateCreation}${TableStatus}${ScaleByView}${ImportRangeAddress}${ImportRange}";
        }

        public void Dispose()
        {
            _fileWatchService?.Dispose();
        }

        private DateTime TryGetDate(string str)
        {
            // The current culture is tried first, then a fixed US-style invariant format; if both
            // fail the current time is used.
            if (DateTime.TryParse(str, out var date))
                return date;
            if (DateTime.TryParseExact(str, "MM/dd/yyyy hh:mm:ss tt", CultureInfo.InvariantCulture,
                    DateTimeStyles.None, out date))
                return date;
            return DateTime.Now;
        }

        private TableStatus ConvertToTableStatus(string stringStatus)
        {
            // Unknown or empty text, including "Ok", maps to Ok.
            return stringStatus switch
            {
                "NeedUpdate" => TableStatus.NeedUpdate,
                "SourceFileMissing" => TableStatus.SourceFileMissing,
                "SourceSheetMissing" => TableStatus.SourceSheetMissing,
                _ => TableStatus.Ok
            };
        }
    }
}

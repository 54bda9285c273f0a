/*
 * Holds one named set of print and export options as an observable object for a WPF UI to bind to.
 * It covers output formats, the target folder and its subfolder layout, file-name masks, color and
 * hidden-line handling, PDF compression and timeouts, and nested DWF, DWG and printer settings.
 * Each field-backed setter returns early on an unchanged value. Otherwise it raises
 * PropertyChanged for itself and for the derived properties that depend on it, so bound visibility
 * flags and the folder preview refresh together. Two listeners keep state in sync: a collection
 * handler rewrites the FolderOrder string when FolderOrderItems changes, and an own
 * PropertyChanged handler reloads DWG defaults from a predefined Revit DWG setup when
 * DwgExportOptionsName changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using RenbeRia;
using RenbeRia.Utils;
using ModPlusAPI;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Mvvm;
using mideDor.Commands;
using mideDor.Enum;
using mideDor.Services;
using mideDor.UI.Windows;
using Application = Autodesk.Revit.ApplicationServices.Application;
using Document = Autodesk.Revit.DB.Document;
using Element = Autodesk.Revit.DB.Element;
using ElementApplyFilter = RenbeRia.Utils.ElementApplyFilter;

namespace mideDor.Model
{
    /// <summary>
    /// Config for print sheets and views
    /// </summary>
    public class SettingsConfiguration : ObservableObject, ICloneable<SettingsConfiguration>
    {
        private string _name;
        private string _printerName;
        /// <summary>
        /// Defaults to the current user's desktop folder, so a new configuration always has an
        /// export target.
        /// </summary>
        private string _path = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
        private bool _exportToDocumentLocationDirectory;
        private bool _showMaskNameInSheetTree;
        /// <summary>
        /// Starts empty rather than null, so the masks show as unset and the mask checks below see
        /// an empty string.
        /// </summary>
        private string _nameMask = string.Empty;
        private string _mergeFileNameMask = string.Empty;
        private bool _isCharRestrict;
        /// <summary>
        /// Maximum file-name length, applied only while IsCharRestrict is true; a new configuration
        /// starts at 30 characters.
        /// </summary>
        private int _charCount = 30;
        private bool _removeUnicodeCharactersFromFileName = true;
        private bool _deletePcpFiles;
        private bool _createSubDirectoryByDocumentName;
        private bool _createSubDirectoriesByExportFormat;
        private bool _createSubDirectoriesBySheetGroups;
        /// <summary>
        /// Stores the subfolder nesting order as one character per FolderOrderItem. It stays null
        /// until FolderOrderItems changes or the FolderOrder setter runs, because the constructor
        /// fills the list before subscribing to its changes.
        /// </summary>
        private string _folderOrder;
        private ColorType _colorSetting;
        private bool _imageDiscoloration;
        private HiddenLine _printType;
        private bool _compressPdf;
        /// <summary>
        /// Starting image quality for PDF compression, used only while CompressPdf is on.
        /// </summary>
        private int _compressPdfImageQuality = 50;
        /// <summary>
        /// Starting wait for each PDF sheet or view; the WaitPdfTimeout documentation gives the
        /// unit as seconds.
        /// </summary>
        private int _waitPdfTimeout = 10;
        private bool _createSubDirectoryByDateTime;
        private DateTimeFolderType _subDirectoryByDateTimeType;
        private bool _isPdf;
        private bool _isMergedPdf;
        private bool _isDwg;
        private bool _isDxf;
        private bool _isDwf;
        private bool _isDwfx;
        private string _dwgExportOptionsName;
        /// <summary>
        /// Stored choice of PDF route. The PdfOutputVia getter overrides it with Printing while
        /// PrintCommand.IsLegacy is true.
        /// </summary>
        private PdfOutputVia _pdfOutputVia = PdfOutputVia.Export;
        /// <summary>
        /// New configurations ask the user how to handle a view that is not placed on a sheet.
        /// </summary>
        private TempViewProcessVariant _tempViewProcessVariant = TempViewProcessVariant.AskUser;
        private string _titleBlockExcludes = string.Empty;
        /// <summary>
        /// Defaults to true, so a single composed sheet gets no index suffix unless the user turns
        /// this off.
        /// </summary>
        private bool _notAddIndexIfPrintOneComposeSheet = true;
        private OpenFolderAction _openFolderAction = OpenFolderAction.Ask;

        /// <summary>
        /// Plain auto-properties like this one raise no change notification, unlike the
        /// field-backed properties below.
        /// </summary>
        public CheckSheetsScope CheckSheetsScope { get; set; } = CheckSheetsScope.CurrentDocument;

        public ElementApplyFilter CheckSheetsFilter { get; set; } = new();

        /// <summary>
        /// The order in this constructor matters. The nested settings objects exist before the own
        /// PropertyChanged handler is attached, because that handler writes into
        /// DwgDefaultExportSettings.
        /// </summary>
        public SettingsConfiguration()
        {
            ExcludeColors = new ObservableCollection<ExcludeableColor>();
            DwfExportSettings = new DwfExportSettings();
            DwgDefaultExportSettings = new DwgDefaultExportSettings();
            PrintSettings = new PrintSettings();
            PropertyChanged += OnPropertyChanged;

            // The default nesting order is document name, then date, then export format, then
            // sheet group. The collection initializer runs before the handler is attached, so
            // building the list does not set _folderOrder.
            FolderOrderItems = new ObservableCollection<FolderOrderItem>
            {
                FolderOrderItem.DocumentName,
                FolderOrderItem.Date,
                FolderOrderItem.ExportFormat,
                FolderOrderItem.GroupName
            };
            // From here on, any reorder, add or remove in the list rewrites FolderOrder and
            // refreshes FullPathPreview.
            FolderOrderItems.CollectionChanged += FolderOrderItemsOnCollectionChanged;
        }

        /// <summary>
        /// Name of settings
        /// </summary>
        public string Name
        {
            get => _name;
            set
            {
                if (_name == value)
                    return;
                _name = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// True if export to .pdf
        /// </summary>
        public bool IsPdf
        {
            get => _isPdf;
            set
            {
                if (value == _isPdf)
                    return;
                _isPdf = value;
                OnPropertyChanged();
                // IsAnyPdf is computed, so both PDF flags must announce it whenever either one
                // changes.
                OnPropertyChanged(nameof(IsAnyPdf));
            }
        }

        /// <summary>
        /// True if need to export to merged .pdf
        /// </summary>
        public bool IsMergedPdf
        {
            get => _isMergedPdf;
            set
            {
                if (value == _isMergedPdf)
                    return;
                _isMergedPdf = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsAnyPdf));
            }
        }

        /// <summary>
        /// True when either single-sheet or merged PDF output is chosen; lets the UI show shared
        /// PDF options once.
        /// </summary>
        public bool IsAnyPdf => IsPdf || IsMergedPdf;

        /// <summary>
        /// True if export to .dwg format
        /// </summary>
        public bool IsDwg
        {
            get => _isDwg;
            set
            {
                if (value == _isDwg)
                    return;
                _isDwg = value;
                OnPropertyChanged();
                // IsDwgOrDxf is derived from both flags, so IsDxf raises the same notification.
                OnPropertyChanged(nameof(IsDwgOrDxf));
            }
        }

        /// <summary>
        /// True if export to .dxf format
        /// </summary>
        public bool IsDxf
        {
            get => _isDxf;
            set
            {
                if (value == _isDxf)
                    return;
                _isDxf = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsDwgOrDxf));
            }
        }

        /// <summary>
        /// Shared flag for the DWG and DXF options, which the UI can show for either format.
        /// </summary>
        public bool IsDwgOrDxf => IsDwg || IsDxf;

        /// <summary>
        /// True if export to .dwf format
        /// </summary>
        public bool IsDwf
        {
            get => _isDwf;
            set
            {
                if (_isDwf == value)
                    return;
                _isDwf = value;
                OnPropertyChanged();
                // DWF and DWFX exclude each other. Turning one on sets the other false, and that
                // inner setter gets false and so does not recurse back.
                if (value)
                    IsDwfx = false;
            }
        }

        /// <summary>
        /// True if export to .dwfx format
        /// </summary>
        public bool IsDwfx
        {
            get => _isDwfx;
            set
            {
                if (_isDwfx == value)
                    return;
                _isDwfx = value;
                OnPropertyChanged();
                // Mirror of the IsDwf rule: choosing DWFX clears DWF, so at most one of the two is
                // ever true after a setter runs.
                if (value)
                    IsDwf = false;
            }
        }

        /// <summary>
        /// Вывод PDF листов: напрямую (через встроенную функцию) или через принтер.
        /// </summary>
        public PdfOutputVia PdfOutputVia
        {
            // In legacy mode the getter always reports Printing, whatever was stored. The setter
            // still stores the value, so it takes effect once legacy mode is off.
            get => PrintCommand.IsLegacy
                ? PdfOutputVia.Printing
                : _pdfOutputVia;
            set
            {
                if (_pdfOutputVia == value)
                    return;

                _pdfOutputVia = value;
                OnPropertyChanged();
                // Printer-settings visibility and the print-type header both read PdfOutputVia, so
                // both are re-announced when it changes.
                OnPropertyChanged(nameof(IsVisiblePrinterSettings));
                OnPropertyChanged(nameof(PrintTypeHeader));
            }
        }

        /// <summary>
        /// The PDF route is only offered to the user when not in legacy mode, where it is fixed to
        /// printing.
        /// </summary>
        public bool IsVisiblePdfOutputVia => !PrintCommand.IsLegacy;

        /// <summary>
        /// Выводить ли свойства печати через принтер
        /// </summary>
        public bool IsVisiblePrinterSettings => PrintCommand.IsLegacy || PdfOutputVia == PdfOutputVia.Printing;

        /// <summary>
        /// Name of printer (.pdf)
        /// </summary>
        public string PrinterName
        {
            get => _printerName;
            set
            {
                if (_printerName == value)
                    return;
                _printerName = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Path of export
        /// </summary>
        public string Path
        {
            get => _path;
            set
            {
                if (_path == value)
                    return;
                _path = value;
                OnPropertyChanged();
                // Changing the folder affects both the existence flag that enables
                // OpenExportPathCommand and the preview path.
                OnPropertyChanged(nameof(IsExportPathExists));
                OnPropertyChanged(nameof(FullPathPreview));
            }
        }

        /// <summary>
        /// Export to document location directory
        /// </summary>
        public bool ExportToDocumentLocationDirectory
        {
            get => _exportToDocumentLocationDirectory;
            set
            {
                if (_exportToDocumentLocationDirectory == value)
                    return;
                _exportToDocumentLocationDirectory = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Checked against the file system on every read, so it reflects folders created or deleted
        /// outside this object.
        /// </summary>
        public bool IsExportPathExists => Directory.Exists(Path);

        /// <summary>
        /// Builds a new command on each read. It is enabled only while the export folder exists.
        /// </summary>
        public ICommand OpenExportPathCommand =>
            new RelayCommand(
                () => SafeExecute.Execute(() =>
                {
                    // UseShellExecute lets the shell open the folder path with its default handler
                    // instead of trying to run it as a program; SafeExecute wraps any exception
                    // from the launch.
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(Path) { UseShellExecute = true });
                }),
                _ => IsExportPathExists);

        public bool CreateSubDirectoryByDocumentName
        {
            get => _createSubDirectoryByDocumentName;
            set
            {
                if (value == _createSubDirectoryByDocumentName)
                    return;
                _createSubDirectoryByDocumentName = value;
                OnPropertyChanged();
                // Every subfolder switch changes the preview path, so each of these setters also
                // re-announces FullPathPreview.
                OnPropertyChanged(nameof(FullPathPreview));
            }
        }

        public bool CreateSubDirectoryByDateTime
        {
            get => _createSubDirectoryByDateTime;
            set
            {
                if (value == _createSubDirectoryByDateTime)
                    return;
                _createSubDirectoryByDateTime = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(FullPathPreview));
            }
        }

        public DateTimeFolderType SubDirectoryByDateTimeType
        {
            get => _subDirectoryByDateTimeType;
            set
            {
                if (value == _subDirectoryByDateTimeType)
                    return;
                _subDirectoryByDateTimeType = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(FullPathPreview));
            }
        }

        public bool CreateSubDirectoriesByExportFormat
        {
            get => _createSubDirectoriesByExportFormat;
            set
            {
                if (value == _createSubDirectoriesByExportFormat)
                    return;
                _createSubDirectoriesByExportFormat = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(FullPathPreview));
            }
        }

        public bool CreateSubDirectoriesBySheetGroups
        {
            get => _createSubDirectoriesBySheetGroups;
            set
            {
                if (value == _createSubDirectoriesBySheetGroups)
                    return;
                _createSubDirectoriesBySheetGroups = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(FullPathPreview));
            }
        }

        /// <summary>
        /// Порядок вложенности по типу
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public ObservableCollection<FolderOrderItem> FolderOrderItems { get; private set; }

        /// <summary>
        /// Keeps the FolderOrder string in step with the list while the user reorders items in the
        /// UI.
        /// </summary>
        private void FolderOrderItemsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Each item's numeric enum value is written as text and concatenated. The FolderOrder
            // setter reads the string back one character at a time, so an item round-trips only
            // while its numeric value is a single digit.
            _folderOrder = string.Join(string.Empty, FolderOrderItems.Select(i => ((int)i).ToString()));

            OnPropertyChanged(nameof(FullPathPreview));
        }

        /// <summary>
        /// Порядок вложенности по типу
        /// </summary>
        public string FolderOrder
        {
            // FolderOrder is the persisted form of FolderOrderItems; FolderOrderItems itself is
            // excluded from XML serialization.
            get => _folderOrder;
            set
            {
                if (_folderOrder == value)
                    return;
                _folderOrder = value;
                OnPropertyChanged();

                // Unsubscribing first stops the Clear and Add calls below from firing the
                // collection handler, which would rewrite _folderOrder while the given string is
                // still being parsed.
                FolderOrderItems.CollectionChanged -= FolderOrderItemsOnCollectionChanged;
                FolderOrderItems.Clear();
                // Each character is parsed as one digit. Any character that is not a digit marks
                // the whole string invalid.
                var allItemsIsValid = true;
                foreach (var c in value)
                {
                    if (int.TryParse(c.ToString(), out var i))
                    {
                        try
                        {
                            FolderOrderItems.Add((FolderOrderItem)i);
                        }
                        catch
                        {
                            allItemsIsValid = false;
                        }
                    }
                    else
                    {
                        allItemsIsValid = false;
                    }
                }

                // For any invalid input the list falls back to the same four-item default order
                // the constructor builds, so the list is never left partly filled.
                if (!allItemsIsValid)
                {
                    FolderOrderItems.Clear();
                    FolderOrderItems.Add(FolderOrderItem.DocumentName);
                    FolderOrderItems.Add(FolderOrderItem.Date);
                    FolderOrderItems.Add(FolderOrderItem.ExportFormat);
                    FolderOrderItems.Add(FolderOrderItem.GroupName);
                }

                // Re-subscribing restores syncing from list changes to the string. The setter
                // itself does not raise FullPathPreview.
                FolderOrderItems.CollectionChanged += FolderOrderItemsOnCollectionChanged;
            }
        }

        /// <summary>
        /// Sample of the final output folder. Subfolder names come from localized resource keys,
        /// the current time, or the literal "PDF". For example, Path "C:\Out" with only
        /// CreateSubDirectoriesByExportFormat on gives "C:\Out\PDF\". Turning on document name as
        /// well, in the default order, puts the localized document-name folder before "PDF".
        /// </summary>
        public string FullPathPreview
        {
            get
            {
                var str = Path;
                // Walks FolderOrderItems in order, so the list order decides the nesting order. An
                // item adds a segment only when its matching switch is on.
                foreach (var item in FolderOrderItems)
                {
                    if (item == FolderOrderItem.DocumentName && CreateSubDirectoryByDocumentName)
                        str = System.IO.Path.Combine(str, Language.GetItem("h88"));
                    if (item == FolderOrderItem.Date && CreateSubDirectoryByDateTime)
                        str = System.IO.Path.Combine(
                            str,
                            ConvertUtils.ToString(DateTime.Now, SubDirectoryByDateTimeType));
                    if (item == FolderOrderItem.ExportFormat && CreateSubDirectoriesByExportFormat)
                        str = System.IO.Path.Combine(str, "PDF");
                    if (item == FolderOrderItem.GroupName && CreateSubDirectoriesBySheetGroups)
                        str = System.IO.Path.Combine(str, Language.GetItem("h89"));
                }

                // The trailing backslash marks the preview as a folder rather than a file name.
                return str + "\\";
            }
        }

        /// <summary>
        /// Name mask
        /// </summary>
        public string NameMask
        {
            get => _nameMask;
            set
            {
                if (_nameMask == value)
                    return;
                _nameMask = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsVisibleMessageAboutIncorrectNameMask));
                OnPropertyChanged(nameof(HasNameMask));
            }
        }

        /// <summary>
        /// Drives a warning about a name mask that looks wrong; an empty mask never triggers it.
        /// </summary>
        public bool IsVisibleMessageAboutIncorrectNameMask
        {
            get
            {
                if (string.IsNullOrEmpty(NameMask))
                    return false;
                // The warning shows when the mask has no '#' and also lacks '<' or '>'. For
                // example, "Sheet" warns, "<Number>" does not, and "Sheet#" does not, while
                // "<Number" without '#' warns.
                return (!NameMask.Contains("<") || !NameMask.Contains(">")) && !NameMask.Contains("#");
            }
        }

        /// <summary>
        /// Отображать в дереве листов имя листа с применением маски
        /// </summary>
        public bool ShowMaskNameInSheetTree
        {
            get => _showMaskNameInSheetTree;
            set
            {
                if (_showMaskNameInSheetTree == value)
                    return;
                _showMaskNameInSheetTree = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// True for any non-empty mask, including one that triggers the warning above.
        /// </summary>
        public bool HasNameMask =>
            !string.IsNullOrEmpty(NameMask);

        /// <summary>
        /// Merged file name mask
        /// </summary>
        public string MergeFileNameMask
        {
            get => _mergeFileNameMask;
            set
            {
                if (_mergeFileNameMask == value)
                    return;
                _mergeFileNameMask = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Limit file name length
        /// </summary>
        public bool IsCharRestrict
        {
            get => _isCharRestrict;
            set
            {
                if (_isCharRestrict == value)
                    return;
                _isCharRestrict = value;
                OnPropertyChanged();
            }
        }
        
        /// <summary>
        /// Chars count for restriction
        /// </summary>
        public int CharCount
        {
            get => _charCount;
            set
            {
                if (_charCount == value)
                    return;
                _charCount = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Remove Unicode Characters from name
        /// </summary>
        public bool RemoveUnicodeCharactersFromFileName
        {
            get => _removeUnicodeCharactersFromFileName;
            set
            {
                if (_removeUnicodeCharactersFromFileName == value)
                    return;
                _removeUnicodeCharactersFromFileName = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Dwg export options name
        /// </summary>
        public string DwgExportOptionsName
        {
            get => _dwgExportOptionsName;
            set
            {
                if (value == _dwgExportOptionsName)
                    return;
                _dwgExportOptionsName = value;
                OnPropertyChanged();
                // Switching the DWG setup name can show or hide the default DWG settings panel.
                // The same change also triggers the own handler that copies values from the named
                // setup.
                OnPropertyChanged(nameof(IsVisibleDwgDefaultExportSettings));
            }
        }

        /// <summary>
        /// Delete temp pcp files
        /// </summary>
        public bool DeletePcpFiles
        {
            get => _deletePcpFiles;
            set
            {
                if (value == _deletePcpFiles)
                    return;
                _deletePcpFiles = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Color settings
        /// </summary>
        public ColorType ColorSetting
        {
            get => _colorSetting;
            set
            {
                if (value == _colorSetting)
                    return;
                _colorSetting = value;
                OnPropertyChanged();
                // Raising EditExcludeColors makes a bound UI fetch a new command, so its
                // CanExecute, which also depends on ColorSetting, is checked again.
                OnPropertyChanged(nameof(EditExcludeColors));
                OnPropertyChanged(nameof(IsVisibleImageDiscoloration));
            }
        }

        /// <summary>
        /// Image discoloration - white to color
        /// </summary>
        public bool ImageDiscoloration
        {
            get => _imageDiscoloration;
            set
            {
                if (_imageDiscoloration == value)
                    return;
                _imageDiscoloration = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Same condition as the EditExcludeColors CanExecute: discoloration only matters for
        /// grayscale or monochrome output.
        /// </summary>
        public bool IsVisibleImageDiscoloration => ColorSetting is ColorType.GrayScale or ColorType.Monochrome;

        /// <summary>
        /// Hidden line process settings
        /// </summary>
        public HiddenLine PrintType
        {
            get => _printType;
            set
            {
                if (value == _printType)
                    return;
                _printType = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Picks between two localized headers depending on whether PDFs go through a printer or
        /// direct export. It is not serialized because it is always computed.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public string PrintTypeHeader => PdfOutputVia == PdfOutputVia.Printing ? Language.GetItem("h9") : Language.GetItem("h167");

        /// <summary>
        /// Compress pdf file
        /// </summary>
        public bool CompressPdf
        {
            get => _compressPdf;
            set
            {
                if (_compressPdf == value)
                    return;
                _compressPdf = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Compress pdf image quality
        /// </summary>
        public int CompressPdfImageQuality
        {
            get => _compressPdfImageQuality;
            set
            {
                if (_compressPdfImageQuality == value)
                    return;
                _compressPdfImageQuality = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Максимальное время ожидания создания PDF листа / вида (сек).
        /// </summary>
        public int WaitPdfTimeout
        {
            get => _waitPdfTimeout;
            set
            {
                if (_waitPdfTimeout == value)
                    return;
                _waitPdfTimeout = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Parameters and colors to exclude
        /// </summary>
        public ObservableCollection<ExcludeableColor> ExcludeColors { get; set; }

        /// <summary>
        /// DWf export settings
        /// </summary>
        public DwfExportSettings DwfExportSettings { get; set; }

        /// <summary>
        /// DWG export options to use if user don`t pick predefined settings
        /// </summary>
        public DwgDefaultExportSettings DwgDefaultExportSettings { get; set; }

        /// <summary>
        /// The default DWG settings apply when no predefined setup is named, or when the name
        /// equals the localized "default" entry.
        /// </summary>
        public bool IsVisibleDwgDefaultExportSettings =>
            string.IsNullOrEmpty(DwgExportOptionsName)
            || DwgExportOptionsName == Language.GetCommonItem("default");

        /// <summary>
        /// How to process print of view if it is not placed on sheet
        /// </summary>
        public TempViewProcessVariant TempViewProcessVariant
        {
            get => _tempViewProcessVariant;
            set
            {
                if (_tempViewProcessVariant == value)
                    return;
                _tempViewProcessVariant = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Printer settings
        /// </summary>
        public PrintSettings PrintSettings { get; set; }

        /// <summary>
        /// Names of title blocks to exclude
        /// </summary>
        public string TitleBlockExcludes
        {
            get => _titleBlockExcludes;
            set
            {
                if (_titleBlockExcludes == value)
                    return;
                _titleBlockExcludes = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Не добавлять индексы при печати одного листа либо одной печати экземпляра семейства (через PDF принтер).
        /// </summary>
        public bool NotAddIndexIfPrintOneComposeSheet
        {
            get => _notAddIndexIfPrintOneComposeSheet;
            set
            {
                if (_notAddIndexIfPrintOneComposeSheet == value)
                    return;
                _notAddIndexIfPrintOneComposeSheet = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Поведение при завершении работы плагина печати - открывать папку или нет
        /// </summary>
        public OpenFolderAction OpenFolderAction
        {
            get => _openFolderAction;
            set
            {
                if (_openFolderAction == value)
                    return;
                _openFolderAction = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Command for editing execludeable colors
        /// </summary>
        public ICommand EditExcludeColors =>
            new RelayCommand<System.Windows.Window>(
                win => SafeExecute.Execute(() =>
                {
                    // Opens a non-modal window owned by the calling window. Because its
                    // DataContext is this instance, it edits this configuration's ExcludeColors
                    // directly.
                    var window = new ExcludeColorsWindow { DataContext = this, Owner = win };
                    window.Show();
                }),
                _ =>
                {
                    // Enabled only for grayscale or monochrome output, where excluded colors
                    // apply.
                    return ColorSetting is ColorType.GrayScale or ColorType.Monochrome;
                });

        /// <summary>
        /// Adds a new excluded-color entry, created with its default constructor, for the user to
        /// fill in.
        /// </summary>
        public ICommand AddColor =>
            new RelayCommand(
                () => { SafeExecute.Execute(() => ExcludeColors.Add(new ExcludeableColor())); });

        /// <summary>
        /// Removes the given entry. A color that is not in the collection leaves the collection
        /// unchanged.
        /// </summary>
        public ICommand RemoveColor =>
            new RelayCommand<ExcludeableColor>(
                color => SafeExecute.Execute(() => ExcludeColors.Remove(color)));

        /// <summary>
        /// Clone this settings
        /// </summary>
        /// <returns></returns>
        public SettingsConfiguration Clone()
        {
            // MemberwiseClone shares reference members, so the collections, filter, nested settings
            // and own change handlers are rebuilt below to keep the copy independent.
            var result = (SettingsConfiguration)MemberwiseClone();
            // The copied event still points at the original's handler. Swapping in the copy's own
            // handler makes DWG setup changes on the copy update the copy's
            // DwgDefaultExportSettings, not the original's.
            result.PropertyChanged -= OnPropertyChanged;
            result.PropertyChanged += result.OnPropertyChanged;
            // A new list with the same items, plus a new subscription, so reordering the copy's
            // folders rewrites only the copy's FolderOrder.
            result.FolderOrderItems = new ObservableCollection<FolderOrderItem>(FolderOrderItems);
            result.FolderOrderItems.CollectionChanged += result.FolderOrderItemsOnCollectionChanged;
            // The filter and each nested settings object are cloned through their own Clone
            // methods, so edits to them on the copy stay out of the original.
            result.CheckSheetsFilter = CheckSheetsFilter.Clone();
            result.ExcludeColors = new ObservableCollection<ExcludeableColor>();
            foreach (var excludeColor in ExcludeColors.Select(c => c.Clone()))
                result.ExcludeColors.Add(excludeColor);

            result.DwfExportSettings = DwfExportSettings.Clone();
            result.DwgDefaultExportSettings = DwgDefaultExportSettings.Clone();
            result.PrintSettings = PrintSettings.Clone();

            return result;
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change of the DWG setup name is handled here. It loads the named predefined
            // options from the active Revit document.
            if (e.PropertyName == nameof(DwgExportOptionsName))
            {
                // Requires an active UI document. When no predefined setup with that name is
                // found, the null check below leaves the default DWG settings as they are.
                var options = Autodesk.Revit.DB.DWGExportOptions.GetPredefinedOptions(
                    ModPlus.UiApplication.ActiveUIDocument.Document, 
                    DwgExportOptionsName);
                if (options != null)
                {
                    // Revit's MergedViews is the opposite of exporting views as external
                    // references: merged views false means external references true.
                    DwgDefaultExportSettings.ExportViewsAsExternalReferences = !options.MergedViews;
                    // Maps the Revit AutoCAD version to the add-in's own format enum. Only 2007,
                    // 2010, 2013 and 2018 are mapped; any other version throws
                    // ArgumentOutOfRangeException from this handler.
                    DwgDefaultExportSettings.FileFormat = options.FileVersion switch
                    {
                        Autodesk.Revit.DB.ACADVersion.R2007 => DwgFileFormat.A2007,
                        Autodesk.Revit.DB.ACADVersion.R2010 => DwgFileFormat.A2010,
                        Autodesk.Revit.DB.ACADVersion.R2013 => DwgFileFormat.A2013,
                        Autodesk.Revit.DB.ACADVersion.R2018 => DwgFileFormat.A2018,
                        _ => throw new ArgumentOutOfRangeException()
                    };
                }
            }
        }
    }
}

using System;
using System.Linq;
using Autodesk.Revit.DB;
using mideDor.Abstractions;
using mideDor.Enum;
using mideDor.Messages;
using mideDor.Model;
using mideDor.Model.Printer;
using ModPlusAPI.Exceptions;

namespace mideDor.Services.Export
{
    /// <summary>
    /// Класс для создания объекта класса PrintSetting для вывода файлов PDF
    /// </summary>
    internal class PdfPrintSettingsBuilder
    {
        private readonly Errors _errors;
        private readonly Document _document;
        private readonly PrintManager _printManager;
        private readonly PrintParameters _parameters;
        private readonly PrintSetup _printSetup;
        private readonly IPrintSetting _ps;

        /// <summary>
        /// Инициализация объекта класса <see cref="PdfPrintSettingsBuilder"/>
        /// </summary>
        /// <param name="errors">Сообщения об ошибках</param>
        /// <param name="document">Документ</param>
        internal PdfPrintSettingsBuilder(Errors errors, Autodesk.Revit.DB.Document document, PrintManager printManager)
        {
            _errors = errors;
            _document = document;
            _printManager = printManager;
            _printSetup = printManager.PrintSetup;
            // The builder edits the in-session setting, and Build saves it under a new name.
            _ps = _printSetup.InSession;
            _parameters = _ps.PrintParameters;
        }

        /// <summary>
        /// Базовый метод
        /// </summary>
        /// <param name="sheet"></param>
        /// <param name="offsetX">Смещение по Х в долях дюйма</param>
        /// <param name="offsetY">Смещение по Y в долях дюйма</param>
        /// <returns>Возвращает объект <see cref="PdfPrintSettingsBuilder"/> для продолжения построения объекта класса <see cref="PrintSetting"/></returns>
        internal PdfPrintSettingsBuilder SetBase(SheetRowItem sheet, double offsetX = 0, double offsetY = 0)
        {
            _parameters.ZoomType = ZoomType.Zoom;
            // Zoom is fixed at 100 % with user margins, so the sheet prints at true size, shifted
            // by the title block offset.
            _parameters.Zoom = 100;
            _parameters.PaperPlacement = PaperPlacementType.Margins;
            _parameters.MarginType = MarginType.UserDefined;
            // Смещение в пределах бумаги
            _parameters.UserDefinedMarginX = offsetX;
            _parameters.UserDefinedMarginY = offsetY;
            return this;
        }

        /// <summary>
        /// Настройки цвета
        /// </summary>
        /// <param name="colorType">Режим печати. Цветные, монохромные или серые</param>
        /// <returns>Возвращает объект <see cref="PdfPrintSettingsBuilder"/> для продолжения построения объекта класса <see cref="PrintSetting"/></returns>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        internal PdfPrintSettingsBuilder SetColorDepth(ColorType colorType = ColorType.Color)
        {
            _parameters.ColorDepth = colorType switch
            {
                ColorType.Color => ColorDepthType.Color,
                ColorType.Monochrome => ColorDepthType.BlackLine,
                ColorType.GrayScale => ColorDepthType.GrayScale,
                _ => throw new ArgumentOutOfRangeException(nameof(colorType), colorType, null)
            };
            return this;
        }

        /// <summary>
        /// Установка способа печати для землений и 3D видов (векторная или растровая)
        /// </summary>
        /// <param name="hiddenLine">Режим представления для вывода. Векторный или Растровый</param>
        /// <returns>Объект <see cref="PdfPrintSettingsBuilder"/> для продолжения построения объекта класса <see cref="PrintSetting"/></returns>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        internal PdfPrintSettingsBuilder SetRasterVector(HiddenLine hiddenLine = HiddenLine.Vector)
        {
            _parameters.HiddenLineViews = hiddenLine switch
            {
                HiddenLine.Vector => HiddenLineViewsType.VectorProcessing,
                HiddenLine.Raster => HiddenLineViewsType.RasterProcessing,
                _ => throw new ArgumentOutOfRangeException(nameof(hiddenLine), hiddenLine, null)
            };

            return this;
        }

        /// <summary>
        /// Установка размера бумаги и формата печати
        /// </summary>
        /// <param name="printer">Выбранный принтер</param>
        /// <param name="sheet">Лист видового экрана</param>
        /// <returns>Возвращает объект <see cref="PdfPrintSettingsBuilder"/> для продолжения построения объекта класса <see cref="PrintSetting"/></returns>
        /// <exception cref="NullReferenceException"></exception>
        /// <exception cref="UserException"></exception>
        internal PdfPrintSettingsBuilder SetPaperSize(IVirtualPrinter printer, SheetRowItem sheet)
        {
            PrintFormat format = sheet.TitleBlock.Format;
            if (format == null)
            {
                Commands.PrintCommand.Logger?.Error(
                    $"Формат листа не определен. Основная надпись: высота {sheet.TitleBlock.HeightMm} мм, ширина {sheet.TitleBlock.WidthMm} мм");
                // A missing format or printer is fatal for the sheet, since no paper size can be
                // chosen.
                throw new NullReferenceException("Null reference of Outline Format");
            }

            if (printer == null)
            {
                throw new NullReferenceException("Null reference of Printer");
            }

            Commands.PrintCommand.Logger?.Info(
                $"Основная надпись: высота {sheet.TitleBlock.HeightMm} мм, ширина {sheet.TitleBlock.WidthMm} мм. " +
                $"Формат листа: {Services.Logging.FormatDiagnostics.FormatLine(format)}, ориентация: {format.OrientationType}, " +
                $"подбор: {(IsExactFormat(sheet.TitleBlock.HeightMm, sheet.TitleBlock.WidthMm, format) ? "точное совпадение" : "ближайший подходящий формат (размеры не совпадают)")}");

            // Paper sizes are matched by exact, case-sensitive name against the driver's list.
            PaperSize paperSize = _printManager.PaperSizes.OfType<PaperSize>().FirstOrDefault(x => x.Name.Equals(format.FormName));

            if (paperSize == null)
            {
                Services.Logging.FormatDiagnostics.LogFormatNotFound(_printManager, printer.Name, format);
                throw new UserException(_errors.PaperSizeNotFound(format.FormName, printer.Name));
            }

            _parameters.PaperSize = paperSize;

            // Revit orientation is always portrait. The real orientation is set on the virtual
            // printer instead.
            _parameters.PageOrientation = PageOrientationType.Portrait;
            printer.SetOrientation(format.OrientationType);

            Commands.PrintCommand.Logger?.Info(
                $"Формат бумаги Revit установлен: \"{paperSize.Name}\", ориентация принтера: {format.OrientationType}");

            return this;
        }

        private static bool IsExactFormat(int heightMm, int widthMm, PrintFormat format)
        {
            // A match must lie strictly within the tolerance in both height and width. The result
            // is used only for logging.
            return Math.Abs(format.HeightMm - heightMm) < FormatsService.Tolerance
                   && Math.Abs(format.WidthMm - widthMm) < FormatsService.Tolerance;
        }

        /// <summary>
        /// Использование пользовательских настроек
        /// </summary>
        /// <param name="settings">Пользовательские настойки печати</param>
        /// <returns>Возвращает объект <see cref="PdfPrintSettingsBuilder"/> для продолжения построения объекта класса <see cref="PrintSetting"/></returns>
        internal PdfPrintSettingsBuilder SetUserSettings(PrintSettings settings)
        {
            _parameters.ViewLinksinBlue = settings.ViewLinksinBlue;
            _parameters.HideReforWorkPlanes = settings.HideReforWorkPlanes;
            _parameters.HideUnreferencedViewTags = settings.HideUnreferencedViewTags;
            _parameters.MaskCoincidentLines = settings.MaskCoincidentLines;
            _parameters.HideScopeBoxes = settings.HideScopeBoxes;
            _parameters.HideCropBoundaries = settings.HideCropBoundaries;
            _parameters.ReplaceHalftoneWithThinLines = settings.ReplaceHalftoneWithThinLines;

            // Raster quality is mapped from the settings' own enum to Revit's.
            _parameters.RasterQuality = settings.RasterQuality.ToRevitEnum();

            return this;
        }

        /// <summary>
        /// Создание объекта <see cref="PrintSetting"/> для печати
        /// </summary>
        /// <returns>Объект <see cref="PrintSetting"/></returns>
        internal PrintSetting Build()
        {
            // The in-session setting must be current before SaveAs, because SaveAs stores the
            // current one.
            _printSetup.CurrentPrintSetting = _ps;

            string printSetupName = CreateUniqueString();
            // Each sheet gets a new uniquely named setting, so names never clash with ones already
            // in the document.
            _printSetup.SaveAs(printSetupName);
            // Regenerate is called before the collector looks up the newly saved setting. Null is
            // returned if no setting with that name is found.
            _document.Regenerate();
            return new FilteredElementCollector(_document)
                .OfClass(typeof(PrintSetting))
                .Where(i => i.Name == printSetupName)
                .Cast<PrintSetting>()
                .FirstOrDefault();
        }

        private string CreateUniqueString()
        {
            Guid guid = Guid.NewGuid();
            string base64Guid = Convert.ToBase64String(guid.ToByteArray());
            base64Guid = base64Guid.Replace("=", string.Empty);
            // Only '=' and '+' are removed. Base64 '/' is kept, and the 128-bit GUID keeps names
            // unique.
            base64Guid = base64Guid.Replace("+", string.Empty);
            return "PdfPrint" + base64Guid;
        }
    }
}

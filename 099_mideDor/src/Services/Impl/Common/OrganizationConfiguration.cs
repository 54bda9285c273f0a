/*
 * Reads organization-level export settings from the "mideDor" section of a shared configuration
 * source: file name masks at construction and watermark data on request. Watermarking takes two
 * steps in order. ReadWatermarkConfigurations stores the document path, the on/off flag and the
 * exclusion list, and IsNeedWatermark then decides from that stored state. Called on a fresh
 * instance, IsNeedWatermark therefore returns false. GetWatermarkRules stands apart: it parses a
 * comma-separated rules file into WatermarkRule objects and returns an empty list whenever the
 * file or its lines cannot be used. Nearly every branch writes a log line, and Quote keeps null
 * values distinguishable from empty ones.
 */
using System.Linq;

namespace mideDor.Services.Impl.Common
{
    using System.Collections.Generic;
    using System.IO;
    using Commands;
    using iTextSharp.text;
    using ModPlusAPI;
    using Color = iTextSharp.text.BaseColor;

    /// <summary>
    /// Параметры организации: создание водяного знака и обозначения экспортируемых документов
    /// </summary>
    public class OrganizationConfiguration
    {
        /// <summary>
        /// These three fields are filled by ReadWatermarkConfigurations. Until then _needWatermark
        /// is false and _excludeDocNames is null, and IsNeedWatermark treats both as "no
        /// watermark".
        /// </summary>
        private bool _needWatermark;
        private List<string> _excludeDocNames;
        private string _currentDocumentPath;

        /// <summary>
        /// The masks are read once here and have no setter, so a changed configuration value only
        /// takes effect in a new instance.
        /// </summary>
        public OrganizationConfiguration()
        {
            PrintCommand.Logger?.Info(
                $"[OrganizationConfiguration] Создание. Файл настроек организации существует: {OrganizationConfigFile.Exists}",
                ".ctor");
            if (OrganizationConfigFile.Exists)
            {
                // HasFileNameMask and HasMergedFileNameMask treat a null mask and an empty mask
                // alike, as absent.
                FileNameMask = OrganizationConfigFile.GetValue("mideDor", "FileNameMask");
                MergedFileNameMask = OrganizationConfigFile.GetValue("mideDor", "MergedFileNameMask");
                PrintCommand.Logger?.Info(
                    $"[OrganizationConfiguration] FileNameMask: {Quote(FileNameMask)}",
                    ".ctor");
                PrintCommand.Logger?.Info(
                    $"[OrganizationConfiguration] MergedFileNameMask: {Quote(MergedFileNameMask)}",
                    ".ctor");
            }
            else
            {
                // On this branch both masks stay null, so both Has* properties report false.
                PrintCommand.Logger?.Warn(
                    "[OrganizationConfiguration] Файл настроек организации не найден. Водяной знак и маски имен файлов из настроек организации применяться не будут",
                    ".ctor");
            }
        }

        /// <summary>
        /// Маска имени файла, определенная на уровне организации
        /// </summary>
        public string FileNameMask { get; }

        /// <summary>
        /// Существует ли маска имени файла, определенная на уровне организации
        /// </summary>
        public bool HasFileNameMask => !string.IsNullOrEmpty(FileNameMask);

        /// <summary>
        /// Маска имени файла с объединенными всеми листами
        /// </summary>
        public string MergedFileNameMask { get; }

        /// <summary>
        /// Существует ли маска имени файла с объединенными всеми листами
        /// </summary>
        public bool HasMergedFileNameMask => !string.IsNullOrEmpty(MergedFileNameMask);

        /// <summary>
        /// Сообщение атермарка
        /// </summary>
        public string WatermarkMessage { get; private set; }

        /// <summary>
        /// Нужно ли создавать водяной знак
        /// </summary>
        /// <returns></returns>
        public bool IsNeedWatermark()
        {
            // Сначала проверяем, нужно ли добавлять водяной знак
            if (!_needWatermark)
            {
                PrintCommand.Logger?.Info(
                    "[OrganizationConfiguration] IsNeedWatermark = False. Добавление водяного знака отключено " +
                    "(значение \"Watermark\" в настройках организации не равно True, либо конфигурация не была прочитана)",
                    nameof(IsNeedWatermark));
                return false;
            }

            // Проверяем наличие исключений
            if (_excludeDocNames == null)
            {
                // Reached when the flag is true but no list was stored. For example, on a fresh
                // instance ReadWatermarkConfigurations sets the flag and then throws because the
                // exclusion file is missing.
                PrintCommand.Logger?.Warn(
                    "[OrganizationConfiguration] IsNeedWatermark = False. Список исключений не был прочитан (метод ReadWatermarkConfigurations не отработал до конца)",
                    nameof(IsNeedWatermark));
                return false;
            }

            // Далее ищем документ в списке исключений
            var ex = _excludeDocNames.FirstOrDefault(e => _currentDocumentPath != null && _currentDocumentPath.Contains(e));
            // ex is the first exclusion line that occurs as a case-sensitive substring of the
            // stored path. For example, a line "Archive" matches any path containing "\Archive\".
            if (ex != null)
            {
                PrintCommand.Logger?.Info(
                    "[OrganizationConfiguration] IsNeedWatermark = False. Путь к документу " +
                    $"{Quote(_currentDocumentPath)} содержит строку исключения {Quote(ex)}",
                    nameof(IsNeedWatermark));
                return false;
            }

            PrintCommand.Logger?.Info(
                $"[OrganizationConfiguration] IsNeedWatermark = True. Документ {Quote(_currentDocumentPath)} не попал в исключения",
                nameof(IsNeedWatermark));
            return true;
        }

        /// <summary>
        /// Must run for a document before IsNeedWatermark, since it overwrites the path, the flag
        /// and, on most branches, the list. Watermarking is turned off by any of: a blank path, an
        /// absent configuration file, or a Watermark value that bool.TryParse does not read as
        /// true. A missing exclusion file throws ArgumentException with localized text.
        /// </summary>
        public void ReadWatermarkConfigurations(string currentDocumentPath)
        {
            using (var scope = PrintCommand.Logger?.Scope(
                       $"Чтение конфигураций водяного знака для документа {Quote(currentDocumentPath)}",
                       nameof(ReadWatermarkConfigurations)))
            {
            // The path is stored before any check, so IsNeedWatermark can still log it after an
            // early return.
            _currentDocumentPath = currentDocumentPath;
            if (string.IsNullOrWhiteSpace(currentDocumentPath))
            {
                _needWatermark = false;
                _excludeDocNames = null;
                PrintCommand.Logger?.Warn(
                    "Путь к документу пустой (документ не сохранен). Водяной знак добавлен не будет",
                    nameof(ReadWatermarkConfigurations));
                return;
            }
            if (OrganizationConfigFile.Exists)
            {
                var watermarkString = OrganizationConfigFile.GetValue("mideDor", "Watermark");
                // bool.TryParse accepts "true" or "false" in any letter case, with surrounding
                // whitespace. Anything else, including null, leaves the flag false.
                _needWatermark = bool.TryParse(watermarkString, out var w) && w;
                PrintCommand.Logger?.Info(
                    $"Значение \"Watermark\" из настроек организации: {Quote(watermarkString)}. " +
                    $"Результат разбора: {_needWatermark}",
                    nameof(ReadWatermarkConfigurations));
                if (_needWatermark)
                {
                    var excludeFile = OrganizationConfigFile.GetValue("mideDor", "WatermarkExclude");
                    PrintCommand.Logger?.Info(
                        $"Значение \"WatermarkExclude\" (файл исключений): {Quote(excludeFile)}",
                        nameof(ReadWatermarkConfigurations));
                    // File.Exists is false for a null or empty path, so an absent WatermarkExclude
                    // key also ends in the exception below.
                    if (!File.Exists(excludeFile))
                    {
                        PrintCommand.Logger?.Error(
                            $"Не найден файл исключений для водяных знаков: {Quote(excludeFile)}. Экспорт будет прерван",
                            null,
                            nameof(ReadWatermarkConfigurations));
                        throw new System.ArgumentException(Language.GetItem("err6") + ": \"" + excludeFile + "\"");
                    }
                    // ReadLines drops blank lines but does not trim the rest, so leading or
                    // trailing spaces become part of the substring match.
                    _excludeDocNames = ReadLines(excludeFile).ToList();
                    PrintCommand.Logger?.Info(
                        $"Прочитано строк исключений: {_excludeDocNames.Count}. " +
                        "Значения: [" + string.Join("; ", _excludeDocNames) + "]",
                        nameof(ReadWatermarkConfigurations));
                    var watermarkMessage = OrganizationConfigFile.GetValue("mideDor", "WatermarkText");
                    // The localized default is used only when the lookup yields null. An empty
                    // string is kept as-is and triggers the warning below.
                    WatermarkMessage = watermarkMessage ?? Language.GetItem("err7");
                    PrintCommand.Logger?.Info(
                        $"Значение \"WatermarkText\": {Quote(watermarkMessage)}. " +
                        $"Итоговый текст водяного знака: {Quote(WatermarkMessage)}",
                        nameof(ReadWatermarkConfigurations));
                    if (string.IsNullOrWhiteSpace(WatermarkMessage))
                    {
                        PrintCommand.Logger?.Warn(
                            "Текст водяного знака пустой! Водяной знак будет добавлен, но визуально в файле его не будет",
                            nameof(ReadWatermarkConfigurations));
                    }
                }
                else
                {
                    _excludeDocNames = null;
                    PrintCommand.Logger?.Info(
                        "Добавление водяного знака отключено в настройках организации",
                        nameof(ReadWatermarkConfigurations));
                }
            }
            else
            {
                _needWatermark = false;
                _excludeDocNames = null;
                PrintCommand.Logger?.Warn(
                    "Файл настроек организации не найден. Водяной знак добавлен не будет",
                    nameof(ReadWatermarkConfigurations));
            }
            }
        }

        /// <summary>
        /// Every failure path returns an empty list rather than null, so callers only need to check
        /// Count. Accepted rules keep their file order.
        /// </summary>
        public List<WatermarkRule> GetWatermarkRules()
        {
            var result = new List<WatermarkRule>();

            // The logging scope is disposed on every return, including the early ones. When there
            // is no logger the scope is null, which a using declaration accepts.
            using var scope = PrintCommand.Logger?.Scope(
                "Чтение правил установки водяных знаков",
                nameof(GetWatermarkRules));

            if (!OrganizationConfigFile.Exists)
            {
                PrintCommand.Logger?.Warn(
                    "Файл настроек организации не найден. Будет использовано правило по умолчанию",
                    nameof(GetWatermarkRules));
                return result;
            }

            var path = OrganizationConfigFile.GetValue("mideDor", "WatermarkRules");
            PrintCommand.Logger?.Info(
                $"Значение \"WatermarkRules\" (файл правил): {Quote(path)}",
                nameof(GetWatermarkRules));
            if (!File.Exists(path))
            {
                PrintCommand.Logger?.Warn(
                    $"Файл правил водяных знаков не найден: {Quote(path)}. Будет использовано правило по умолчанию",
                    nameof(GetWatermarkRules));
                return result;
            }

            // Only non-blank lines are counted, because ReadLines skips blank ones. So the numbers
            // in messages can differ from positions in the file, and zero means the file had no
            // non-whitespace content.
            var lineNumber = 0;
            foreach (var line in ReadLines(path))
            {
                lineNumber++;

                // Only a "#" in the first column marks a comment. An indented "# note" is parsed
                // as data and then dropped by the field count check.
                if (line.StartsWith("#"))
                {
                    PrintCommand.Logger?.Debug(
                        $"Строка {lineNumber}: комментарий, пропущена",
                        nameof(GetWatermarkRules));
                    continue;
                }

                // Fields in order are: title block text, right offset, bottom offset, rotation,
                // color name, font size and font name. For example, "A3, 10, 5, 45, GRAY, 24,
                // Font1" splits into seven fields. A comma inside any value changes the count, and
                // the line is skipped.
                var splitValue = line.Split(',').Select(s => s.Trim()).ToList();
                if (splitValue.Count != 7)
                {
                    PrintCommand.Logger?.Warn(
                        $"Строка {lineNumber} пропущена: ожидалось 7 значений, разделенных запятой, получено {splitValue.Count}. " +
                        $"Строка: {Quote(line)}",
                        nameof(GetWatermarkRules));
                    continue;
                }

                if (string.IsNullOrEmpty(splitValue[0]))
                {
                    PrintCommand.Logger?.Warn(
                        $"Строка {lineNumber} пропущена: не задано значение, которое должно содержаться в имени " +
                        $"основной надписи. Строка: {Quote(line)}",
                        nameof(GetWatermarkRules));
                    continue;
                }

                // float.TryParse uses the current culture, so "12.5" fails where the decimal
                // separator is a comma. The color field is not checked here, because GetColor maps
                // unknown names to red.
                if (float.TryParse(splitValue[1], out var xOffsetRightBottomPoint)
                    && float.TryParse(splitValue[2], out var yOffsetRightBottomPoint)
                    && float.TryParse(splitValue[3], out var rotation)
                    && float.TryParse(splitValue[5], out var fontSize))
                {
                    result.Add(new WatermarkRule(
                        splitValue[0],
                        xOffsetRightBottomPoint,
                        yOffsetRightBottomPoint,
                        rotation,
                        GetColor(splitValue[4]),
                        fontSize,
                        splitValue[6]));
                    PrintCommand.Logger?.Info(
                        $"Строка {lineNumber}: правило принято. " +
                        $"TitleBlockContains: {Quote(splitValue[0])}, RightOffset: {xOffsetRightBottomPoint}, BottomOffset: {yOffsetRightBottomPoint}, " +
                        $"Rotation: {rotation}, Color: {Quote(splitValue[4])}, FontSize: {fontSize}, Font: {Quote(splitValue[6])}",
                        nameof(GetWatermarkRules));
                }
                else
                {
                    PrintCommand.Logger?.Warn(
                        $"Строка {lineNumber} пропущена: не удалось преобразовать в число одно из значений " +
                        $"(отступ справа: {Quote(splitValue[1])}, отступ снизу: {Quote(splitValue[2])}, поворот: {Quote(splitValue[3])}, " +
                        $"размер шрифта: {Quote(splitValue[5])}). Обратите внимание на разделитель дробной части - он должен " +
                        $"соответствовать региональным настройкам Windows. Строка: {Quote(line)}",
                        nameof(GetWatermarkRules));
                }
            }

            if (lineNumber == 0)
            {
                PrintCommand.Logger?.Warn(
                    $"Файл правил {Quote(path)} не содержит ни одной непустой строки",
                    nameof(GetWatermarkRules));
            }
            PrintCommand.Logger?.Info(
                $"Прочитано строк: {lineNumber}. Итого принято правил: {result.Count}",
                nameof(GetWatermarkRules));
            if (result.Count == 0)
            {
                PrintCommand.Logger?.Warn(
                    "Ни одно правило не принято. Будет использовано правило по умолчанию",
                    nameof(GetWatermarkRules));
            }

            return result;
        }

        /// <summary>
        /// The file is opened with FileShare.ReadWrite, so it can be read while another process has
        /// it open for writing, and it is decoded as UTF-8. As an iterator, it opens the file only
        /// when enumeration starts and closes it when the foreach or ToList finishes.
        /// </summary>
        private static IEnumerable<string> ReadLines(string path)
        {
            using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (var sr = new StreamReader(fs, System.Text.Encoding.UTF8))
                {
                    while (true)
                    {
                        var line = sr.ReadLine();
                        if (line == null)
                            break;
                        if (!string.IsNullOrWhiteSpace(line))
                            yield return line;
                    }
                }
            }
        }

        /// <summary>
        /// In log text a null value prints as &lt;null&gt; and an empty one as "", so the two cases
        /// stay distinguishable.
        /// </summary>
        private static string Quote(string value) => value == null ? "<null>" : "\"" + value + "\"";

        private BaseColor GetColor(string color)
        {
            // Names must match exactly, case included. "gray" or any unlisted name yields red, the
            // same as "RED".
            return color switch
            {
                "WHITE" => Color.White,
                "LIGHT_GRAY" => Color.LightGray,
                "GRAY" => Color.Gray,
                "DARK_GRAY" => Color.DarkGray,
                "BLACK" => Color.Black,
                "RED" => Color.Red,
                "PINK" => Color.Pink,
                "ORANGE" => Color.Orange,
                "YELLOW" => Color.Yellow,
                "GREEN" => Color.Green,
                "MAGENTA" => Color.Magenta,
                "CYAN" => Color.Cyan,
                "BLUE" => Color.Blue,
                _ => Color.Red
            };
        }
    }
}

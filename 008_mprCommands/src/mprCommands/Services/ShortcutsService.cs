/*
 * Resolves the keyboard shortcut shown for a Revit ribbon command and logs diagnostics about
 * ribbon tooltips. Two dictionaries are filled lazily, under one lock. One comes from the
 * per-version user KeyboardShortcuts.xml and the other from the copy beside the running
 * executable. A FileSystemWatcher on the user data folder marks the user dictionary stale on any
 * change to the file. A 500 ms dispatcher timer, restarted by each file event, turns a burst of
 * events into a single Changed notification raised on the constructing thread. Dispose stops the
 * timer and releases the watcher.
 */
namespace mprCommands.Services
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Threading;
    using System.Xml.Linq;
    using Autodesk.Windows;
    using ModPlusAPI.Abstractions;

    /// <summary>
    /// Сервис, получающий сочетания клавиш запуска команд
    /// </summary>
    /// <remarks>
    /// Порядок получения сочетания:
    ///  1) пользовательский файл горячих клавиш (в папке данных пользователя для указанной версии Revit);
    ///  2) файл горячих клавиш по умолчанию (рядом с запущенным Revit.exe);
    ///  3) ToolTip элементов на ленте:
    ///     - значение Command ToolTip согласуется с форматом записи сочетания;
    ///     - сочетание указано в скобках в конце заголовка ToolTip.
    /// </remarks>
    public sealed class ShortcutsService : IDisposable
    {
        #region Константы

        private const string ShortcutsFileName = "KeyboardShortcuts.xml";
        /// <summary>
        /// Separates several shortcuts stored in one Shortcuts attribute; only the first non-empty
        /// one is kept.
        /// </summary>
        private const char ShortcutsSeparator = '#';
        /// <summary>
        /// Removed from an ID before lookup, so a list button and its plain button share one entry.
        /// </summary>
        private const string ListButtonIdSuffix = "_RibbonListButton";
        /// <summary>
        /// Caps how many non-diagnostic items LogToolTipDiagnostics describes in detail.
        /// </summary>
        private const int RichSamplesLimit = 12;

        /// <summary>
        /// Допустимое сочетание: необязательные модификаторы Ctrl/Alt/Shift и клавиша
        /// (функциональные F1-F99, заглавные буквы и цифры).
        /// </summary>
        private static readonly Regex ShortcutPattern = new Regex(
            @"^(?:(?:Ctrl|Alt|Shift)\+)*(?:F\d{1,2}|[\p{Lu}\p{N}]{1,5})$",
            RegexOptions.Compiled | RegexOptions.CultureInvariant);

        /// <summary>
        /// Сочетание в скобках в конце заголовка ToolTip.
        /// </summary>
        private static readonly Regex TitleShortcutPattern = new Regex(
            @"\(\s*(?<shortcut>[^()]+?)\s*\)\s*$",
            RegexOptions.Compiled | RegexOptions.CultureInvariant);

        /// <summary>
        /// Только для журнала диагностики: команды, наличие которых на ленте проверяется.
        /// </summary>
        private static readonly HashSet<string> DiagnosticIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "ID_BUTTON_SELECT", // Выделить
            "ID_OBJECTS_WALL", // Стена
            "ID_OBJECTS_DOOR", // Дверь
            "ID_EDIT_MOVE", // Передвинуть
            "ID_VIEW_CATEGORY_VISIBILITY"
        };

        #endregion

        private readonly string _revitVersionNumber;
        private readonly string _logPrefix;
        /// <summary>
        /// Dispatcher of the constructing thread. Changed is raised there through the delay timer.
        /// </summary>
        private readonly Dispatcher _dispatcher;
        /// <summary>
        /// Debounce timer: every file event restarts it, and only a tick after 500 ms without
        /// further events raises Changed.
        /// </summary>
        private readonly DispatcherTimer _delayTimer;

        private FileSystemWatcher _watcher;
        /// <summary>
        /// Cleared by OnShortcutsFileEvent so that the next lookup rereads the user file. Nothing
        /// clears the default flag, so that file is read at most once.
        /// </summary>
        private bool _userShortcutsLoaded;
        private bool _defaultShortcutsLoaded;
        /// <summary>
        /// Guards both dictionaries and both flags, which are touched by watcher threads as well as
        /// by callers.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// ID => Keyboard Shortcuts String.
        /// Ключ — нормализованный (без суффикса ListButton) идентификатор команды.
        /// </summary>
        private readonly Dictionary<string, string> _userShortcuts
            = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Uses the same case-insensitive keys as the user dictionary, filled from the file beside
        /// the executable.
        /// </summary>
        private readonly Dictionary<string, string> _defaultShortcuts
            = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Создаёт экземпляр класса
        /// </summary>
        /// <param name="revitVersionNumber">Номер версии Revit</param>
        public ShortcutsService(string revitVersionNumber)
        {
            // Trimmed so that a padded version string still builds a valid data folder path; null
            // stays null.
            _revitVersionNumber = revitVersionNumber?.Trim();
            _logPrefix = "Revit " + (string.IsNullOrEmpty(_revitVersionNumber) ? "<версия не определена>" : _revitVersionNumber);
            _dispatcher = Dispatcher.CurrentDispatcher;
            // Background priority, so the Changed tick waits behind more urgent UI work.
            _delayTimer = new DispatcherTimer(DispatcherPriority.Background, _dispatcher)
            {
                Interval = TimeSpan.FromMilliseconds(500)
            };
            _delayTimer.Tick += OnDelayTimerTick;
            // Started here, so a watcher exists only if the user data folder exists at
            // construction.
            StartWatch();
        }

        /// <summary>
        /// Событие наступает при изменении пользовательского файла горячих клавиш.
        /// </summary>
        public event EventHandler Changed;

        /// <summary>
        /// Есть ли сочетания клавиш, считанные из файлов горячих клавиш
        /// </summary>
        public bool HasShortcutsFile
        {
            get
            {
                lock (_lock)
                {
                    // Reading this property triggers the lazy load of both files.
                    EnsureLoaded();
                    // True if either file yielded at least one entry, even an entry with an empty
                    // shortcut.
                    return _userShortcuts.Count > 0 || _defaultShortcuts.Count > 0;
                }
            }
        }

        /// <summary>
        /// Получение горячих клавиш
        /// </summary>
        /// <param name="commandItem">Элемент ленты</param>
        /// <returns>Строка с кратким сочетанием горячих клавиш. Например: Ctrl+R</returns>
        public string GetShortcut(RibbonCommandItem commandItem)
        {
            if (commandItem == null)
                return string.Empty;

            // A file entry wins even when its stored shortcut is empty, and in that case the
            // tooltip is never consulted.
            if (TryGetFromFile(NormalizeId(commandItem.Id), out var fromFile))
                return fromFile;

            return GetShortcutFromToolTip(commandItem);
        }

        /// <summary>
        /// Извлекает сочетание клавиш из ToolTip элемента ленты (только чтение ленты).
        /// </summary>
        public static string GetShortcutFromToolTip(RibbonCommandItem commandItem)
        {
            // Only RibbonToolTip instances are parsed; string tooltips or other tooltip content
            // yield an empty string.
            if (commandItem?.ToolTip is not RibbonToolTip tooltip)
                return string.Empty;

            // The Command field is tried first. For example, "WA" passes the shortcut pattern,
            // while "Wall: Architectural" does not.
            if (TryNormalizeShortcut(tooltip.Command, out var fromCommand))
                return fromCommand;

            // Falls back to the trailing text in parentheses of the title. For example, "Wall
            // (WA)" gives "WA", while "Wall (Architectural)" fails the pattern and yields an empty
            // string.
            if (TitleShortcutPattern.Match(tooltip.Title ?? string.Empty) is { Success: true } match
                && TryNormalizeShortcut(match.Groups["shortcut"].Value, out var fromTitle))
            {
                return fromTitle;
            }

            return string.Empty;
        }

        /// <summary>
        /// Диагностика: записывает в журнал, что действительно лежит в ToolTip элементов ленты.
        /// </summary>
        public void LogToolTipDiagnostics(IEnumerable<RibbonCommandItem> commandItems, string stage)
        {
            try
            {
                var total = 0;
                var withShortcut = 0;
                var byType = new Dictionary<string, int>(StringComparer.Ordinal);
                // Starts with all diagnostic IDs and removes each one found, so whatever remains
                // was missing from the ribbon.
                var expected = new HashSet<string>(DiagnosticIds, StringComparer.OrdinalIgnoreCase);
                var rich = new List<string>();
                var richTaken = 0;

                foreach (var commandItem in commandItems)
                {
                    if (commandItem == null)
                        continue;

                    total++;
                    var typeName = commandItem.ToolTip?.GetType().Name ?? "null";
                    // Counts items per tooltip type name, using "null" for items without a
                    // tooltip.
                    byType[typeName] = byType.TryGetValue(typeName, out var count) ? count + 1 : 1;
                    if (!string.IsNullOrEmpty(GetShortcutFromToolTip(commandItem)))
                        withShortcut++;

                    // Diagnostic items are always described. Other items are described only if
                    // they carry a RibbonToolTip and fewer than RichSamplesLimit samples have been
                    // taken.
                    var isExpected = DiagnosticIds.Contains(NormalizeId(commandItem.Id));
                    if (isExpected)
                        expected.Remove(NormalizeId(commandItem.Id));
                    else if (commandItem.ToolTip is not RibbonToolTip || richTaken >= RichSamplesLimit)
                        continue;
                    else
                        richTaken++;

                    rich.Add(Describe(commandItem));
                }

                // Lists the most frequent tooltip types first, for example "RibbonToolTip: 120,
                // String: 8".
                var composition = string.Join(", ", byType.OrderByDescending(p => p.Value).Select(p => $"{p.Key}: {p.Value}"));
                App.Logger.LogInfo(
                    $"{_logPrefix}. [{stage}] Подсказки на ленте: элементов {total}, сочетание извлечено у {withShortcut}. Типы ToolTip - {composition}",
                    nameof(LogToolTipDiagnostics));

                // Missing IDs are reported only when at least one was not seen.
                if (expected.Count > 0)
                    App.Logger.LogInfo(
                        $"{_logPrefix}. [{stage}] Не найдены на ленте команды: " + string.Join(", ", expected),
                        nameof(LogToolTipDiagnostics));

                foreach (var line in rich)
                    App.Logger.LogInfo($"{_logPrefix}. [{stage}] {line}", nameof(LogToolTipDiagnostics));
            }
            catch (Exception exception)
            {
                // Diagnostics never throw; failures are only logged.
                App.Logger.Log(exception, ModPlusAPI.Enums.ResultItemType.Failed, nameof(LogToolTipDiagnostics));
            }
        }

        /// <summary>
        /// Освобождает ресурсы
        /// </summary>
        public void Dispose()
        {
            // Unhooked first, so no later tick reaches OnDelayTimerTick.
            _delayTimer.Tick -= OnDelayTimerTick;
            _delayTimer.Stop();

            if (_watcher != null)
            {
                // The watcher stops raising events before its handlers are removed and it is
                // disposed.
                _watcher.EnableRaisingEvents = false;
                _watcher.Changed -= OnShortcutsFileEvent;
                _watcher.Created -= OnShortcutsFileEvent;
                _watcher.Deleted -= OnShortcutsFileEvent;
                _watcher.Renamed -= OnShortcutsFileEvent;
                _watcher.Dispose();
                _watcher = null;
            }
        }

        /// <summary>
        /// Удаляет из идентификатора элемента ленты суффикс кнопки-списка
        /// </summary>
        private static string NormalizeId(string id)
        {
            // For example, "ID_X_RibbonListButton" becomes "ID_X". Null becomes an empty string,
            // which TryGetFromFile rejects.
            return string.IsNullOrEmpty(id) ? string.Empty : id.Replace(ListButtonIdSuffix, string.Empty);
        }

        private static string Describe(RibbonCommandItem commandItem)
        {
            var text =
                $"{commandItem.Id} | Text=\"{Shorten(commandItem.Text)}\" | KeyTip=\"{commandItem.KeyTip}\" | Description=\"{Shorten(commandItem.Description)}\" | ToolTip({commandItem.ToolTip?.GetType().Name ?? "null"})";

            // RibbonToolTip fields are listed one by one; any other tooltip is rendered as its
            // text content, or as an empty string.
            return commandItem.ToolTip is RibbonToolTip tooltip
                ? $"{text} Command=\"{tooltip.Command}\" | Title=\"{Shorten(tooltip.Title)}\" | Content=\"{GetContentText(tooltip.Content)}\" | Expanded=\"{GetContentText(tooltip.ExpandedContent)}\""
                : $"{text}=\"{GetContentText(commandItem.ToolTip)}\"";
        }

        private static string GetContentText(object content)
        {
            // Only string and TextBlock content yield text; any other object gives an empty
            // string.
            return content switch
            {
                string text => Shorten(text),
                TextBlock tb => Shorten(tb.Text),
                _ => string.Empty
            };
        }

        private static string Shorten(string text)
        {
            if (string.IsNullOrEmpty(text))
                return string.Empty;

            // Turns line breaks into spaces so that each description fits on one log line.
            var singleLine = text.Replace(Environment.NewLine, " ").Replace('\r', ' ').Replace('\n', ' ');
            // For example, a 100-character text becomes its first 80 characters followed by "...".
            return singleLine.Length > 80 ? singleLine.Substring(0, 80) + "..." : singleLine;
        }

        /// <summary>
        /// Приводит значение к формату сочетания и отфильтровывает любой другой текст
        /// (описания, идентификаторы команд).
        /// </summary>
        private static bool TryNormalizeShortcut(string value, out string shortcut)
        {
            shortcut = string.Empty;
            if (string.IsNullOrWhiteSpace(value))
                return false;

            // Strips surrounding whitespace and bracket characters, so " [Ctrl+Z] " becomes
            // "Ctrl+Z". The pattern then rejects lower-case keys such as "Ctrl+z".
            var candidate = value.Trim().Trim('(', ')', '[', ']').Trim();
            if (!ShortcutPattern.IsMatch(candidate))
                return false;

            shortcut = candidate;
            return true;
        }

        private bool TryGetFromFile(string commandId, out string shortcut)
        {
            shortcut = string.Empty;
            // Empty IDs never match, so items without an ID fall back to the tooltip.
            if (string.IsNullOrEmpty(commandId))
                return false;

            lock (_lock)
            {
                EnsureLoaded();
                // The user file is checked before the default file. For example, "WA" in the user
                // file overrides "MV" for the same ID in the default file.
                return _userShortcuts.TryGetValue(commandId, out shortcut)
                       || _defaultShortcuts.TryGetValue(commandId, out shortcut);
            }
        }

        /// <summary>
        /// Должна быть вызвана в блоке lock(_lock)
        /// </summary>
        private void EnsureLoaded()
        {
            // Each flag is set before its Load, so a missing or unreadable file is not retried on
            // every lookup.
            if (!_defaultShortcutsLoaded)
            {
                _defaultShortcutsLoaded = true;
                Load(GetDefaultShortcutsFilePath(), _defaultShortcuts, "файл по умолчанию");
            }

            if (!_userShortcutsLoaded)
            {
                _userShortcutsLoaded = true;
                Load(GetUserShortcutsFilePath(), _userShortcuts, "пользовательский файл");
            }
        }

        private void Load(string file, Dictionary<string, string> shortcuts, string source)
        {
            // Cleared first, so a file that vanished leaves no stale entries.
            shortcuts.Clear();
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
            {
                App.Logger.LogWarning($"{_logPrefix}. Не найден {source} горячих клавиш: {file ?? "<путь не определён>"}", nameof(Load));
                return;
            }

            try
            {
                // FileShare.ReadWrite lets the file be read while another process has it open for
                // writing.
                using (var fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    var xml = XDocument.Load(fs);
                    if (xml.Root == null)
                        return;

                    foreach (var element in xml.Root.Elements("ShortcutItem"))
                    {
                        // Items without a CommandId attribute are skipped.
                        var commandId = (string)element.Attribute("CommandId");
                        if (string.IsNullOrEmpty(commandId))
                            continue;

                        // Используется первое непустое из сочетаний, разделённых символом '#'
                        var firstShortcut = ((string)element.Attribute("Shortcuts") ?? string.Empty)
                            .Split(ShortcutsSeparator)
                            .Select(s => s.Trim())
                            .FirstOrDefault(s => !string.IsNullOrEmpty(s));

                        // A later item with the same CommandId overwrites an earlier one. For
                        // example, Shortcuts="VG#VV" stores "VG", while "#" stores an empty
                        // string.
                        shortcuts[commandId] = firstShortcut ?? string.Empty;
                    }

                    App.Logger.LogInfo($"{_logPrefix}. Прочитан {source} горячих клавиш ({shortcuts.Count} команд): {file}", nameof(Load));
                }
            }
            catch (Exception exception)
            {
                // On a read error, the failure is logged and any entries added before it are kept.
                App.Logger.LogError($"{_logPrefix}. Не удалось прочитать {source} горячих клавиш: {file}", nameof(Load));
                App.Logger.Log(exception, ModPlusAPI.Enums.ResultItemType.Failed, nameof(Load));
            }
        }

        private string GetUserDataDirectory()
        {
            // Without a version number, both the user file and the watcher are skipped.
            if (string.IsNullOrEmpty(_revitVersionNumber))
            {
                App.Logger.LogError("Не определён номер версии Revit: горячие клавиши будут получены только из подсказок на ленте", nameof(GetUserDataDirectory));
                return null;
            }

            // Per-version folder under the roaming application data, ending in
            // Autodesk\Revit\Autodesk Revit <version>.
            var dataDirectory = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "Autodesk", "Revit", "Autodesk Revit " + _revitVersionNumber);
            if (Directory.Exists(dataDirectory))
                return dataDirectory;

            App.Logger.LogWarning($"{_logPrefix}. Не найдена папка пользовательских настроек: {dataDirectory}", nameof(GetUserDataDirectory));
            return null;
        }

        private string GetUserShortcutsFilePath()
        {
            var dataDirectory = GetUserDataDirectory();
            return dataDirectory == null ? null : Path.Combine(dataDirectory, ShortcutsFileName);
        }

        private string GetDefaultShortcutsFilePath()
        {
            try
            {
                // Directory of the main module of the current process, that is, the running host
                // executable.
                var directoryName = Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule?.FileName);
                return string.IsNullOrEmpty(directoryName) ? null : Path.Combine(directoryName, ShortcutsFileName);
            }
            catch (Exception exception)
            {
                App.Logger.Log(exception, ModPlusAPI.Enums.ResultItemType.Failed, nameof(GetDefaultShortcutsFilePath));
                return null;
            }
        }

        private void StartWatch()
        {
            try
            {
                var dataDirectory = GetUserDataDirectory();
                if (dataDirectory == null)
                    return;

                // Watches only KeyboardShortcuts.xml, and only in the folder itself.
                _watcher = new FileSystemWatcher(dataDirectory, ShortcutsFileName)
                {
                    IncludeSubdirectories = false,
                    NotifyFilter = NotifyFilters.FileName | NotifyFilters.Size | NotifyFilters.LastWrite
                };
                _watcher.Changed += OnShortcutsFileEvent;
                _watcher.Created += OnShortcutsFileEvent;
                _watcher.Deleted += OnShortcutsFileEvent;
                _watcher.Renamed += OnShortcutsFileEvent;
                // Events start flowing only after all four handlers are attached.
                _watcher.EnableRaisingEvents = true;
                App.Logger.LogInfo($"{_logPrefix}. Отслеживание изменения горячих клавиш: {dataDirectory}", nameof(StartWatch));
            }
            catch (Exception exception)
            {
                App.Logger.LogError($"{_logPrefix}. Не удалось начать отслеживание изменения горячих клавиш", nameof(StartWatch));
                App.Logger.Log(exception, ModPlusAPI.Enums.ResultItemType.Failed, nameof(StartWatch));
            }
        }

        /// <summary>
        /// Runs on a watcher thread whenever the file is changed, created, deleted or renamed.
        /// </summary>
        private void OnShortcutsFileEvent(object sender, FileSystemEventArgs e)
        {
            lock (_lock)
            {
                // Only the user flag is reset; the reload itself happens lazily, under the lock,
                // on the next lookup.
                _userShortcutsLoaded = false;
            }

            App.Logger.LogInfo($"{_logPrefix}. Изменён файл горячих клавиш: {e.FullPath}", nameof(OnShortcutsFileEvent));

            // The timer is restarted on the dispatcher thread. Each event pushes the tick another
            // 500 ms away, so a save that fires several events yields one Changed.
            _dispatcher.BeginInvoke(new Action(() =>
            {
                _delayTimer.Stop();
                _delayTimer.Start();
            }));
        }

        private void OnDelayTimerTick(object sender, EventArgs e)
        {
            // Stopped so that Changed fires once per burst instead of every 500 ms.
            _delayTimer.Stop();
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Autodesk.Windows;
using ModPlusAPI;
using ModPlusAPI.Enums;
using RibbonButton = Autodesk.Windows.RibbonButton;

namespace mprCommands.Services
{
    using System.Diagnostics;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Сервис горячих клавиш Revit.
    /// <para>Сочетание команды берётся из файлов KeyboardShortcuts.xml, а если в них его нет,
    /// то из подсказки кнопки на ленте.</para>
    /// <para>Файл пользователя лежит в папке версии Revit:
    /// <c>%APPDATA%\Autodesk\Revit\Autodesk Revit yyyy\KeyboardShortcuts.xml</c>.
    /// Его содержимое дополняется файлом по умолчанию, который лежит рядом с исполняемым файлом Revit.</para>
    /// <para>Класс потокобезопасен: обращения к данным синхронизируются, а событие изменения
    /// публикуется через диспетчер интерфейса.</para>
    /// </summary>
    public sealed class ShortcutsService : IDisposable
    {
        private const string ShortcutsFileName = "KeyboardShortcuts.xml";
        /// <summary>
        /// Several shortcuts for one command are stored in the file as one attribute joined by this
        /// character, for example "G#F9".
        /// </summary>
        private const char ShortcutsSeparator = '#';
        private const string ListButtonIdSuffix = "_RibbonListButton";
        private const int RichSamplesLimit = 12;

        private readonly object _lock = new object();
        /// <summary>
        /// Command ids are compared without regard to case, so ids that differ only in case in the
        /// file collapse into one key and the last one read wins.
        /// </summary>
        private readonly Dictionary<string, string> _userShortcuts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, string> _defaultShortcuts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly string _revitVersionNumber;
        private readonly string _logPrefix;
        private readonly Dispatcher _dispatcher;
        private readonly DispatcherTimer _delayTimer;
        private FileSystemWatcher _watcher;
        /// <summary>
        /// The loaded flags are read and written only under _lock. The file watcher clears the user
        /// flag, which forces a reread on the next lookup.
        /// </summary>
        private bool _userShortcutsLoaded;
        private bool _defaultShortcutsLoaded;

        // Сочетание в подсказке кнопки: до пяти заглавных букв или цифр либо функциональная клавиша
        // с необязательными префиксами модификаторов, например F9, Alt+G или Ctrl+Shift+J.
        private static readonly Regex ShortcutPattern = new Regex(
            @"^(?:(?:Ctrl|Alt|Shift)\+)*(?:F\d{1,2}|[\p{Lu}\p{N}]{1,5})$",
            RegexOptions.Compiled | RegexOptions.CultureInvariant);

        // Сочетание может быть указано в скобках в конце заголовка подсказки, например "Стена (WA)".
        private static readonly Regex TitleShortcutPattern = new Regex(
            @"\(\s*(?<shortcut>[^()]+?)\s*\)\s*$",
            RegexOptions.Compiled | RegexOptions.CultureInvariant);

        // Команды, подсказки которых всегда выводятся в журнал диагностики.
        private static readonly HashSet<string> DiagnosticIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "ID_BUTTON_SELECT",
            "ID_OBJECTS_WALL",
            "ID_OBJECTS_DOOR",
            "ID_EDIT_MOVE",
            "ID_VIEW_CATEGORY_VISIBILITY"
        };

        public ShortcutsService(string revitVersionNumber)
        {
            // A null or blank version disables the user file and the watcher entirely, and
            // shortcuts then come only from the default file and from tooltips.
            _revitVersionNumber = revitVersionNumber?.Trim();
            _logPrefix = "Revit " + (string.IsNullOrEmpty(_revitVersionNumber)
                             ? "<версия не определена>"
                             : _revitVersionNumber);
            // This captures the dispatcher of the creating thread, so the service must be
            // constructed on the UI thread for Changed to reach subscribers there.
            _dispatcher = Dispatcher.CurrentDispatcher;

            // При сохранении горячих клавиш Revit может записать файл несколькими событиями подряд.
            // Чтобы не перерисовывать окно множество раз, изменение обрабатывается один раз
            // после короткой паузы.
            _delayTimer = new DispatcherTimer(DispatcherPriority.Background, _dispatcher)
            {
                Interval = TimeSpan.FromMilliseconds(500)
            };
            _delayTimer.Tick += OnDelayTimerTick;

            // The watcher starts last, after the timer is ready, because file events restart
            // _delayTimer.
            StartWatch();
        }

        /// <summary>
        /// Возникает при изменении файла горячих клавиш.
        /// Класс сам публикует событие в потоке диспетчера, поэтому подписчик может сразу обновлять интерфейс.
        /// </summary>
        public event EventHandler Changed;

        /// <summary>
        /// Прочитано ли из файлов горячих клавиш хотя бы одно сочетание.
        /// </summary>
        public bool HasShortcutsFile
        {
            get
            {
                lock (_lock)
                {
                    EnsureLoaded();
                    // If both files are missing or empty this returns false, even though tooltips
                    // may still supply shortcuts.
                    return _userShortcuts.Count > 0 || _defaultShortcuts.Count > 0;
                }
            }
        }

        /// <summary>
        /// Возвращает горячую клавишу команды.
        /// При наличии в файле она берётся из него, иначе из подсказки кнопки на ленте Revit.
        /// Если ни в файле, ни на ленте сочетание не найдено, возвращается пустая строка.
        /// </summary>
        public string GetShortcut(RibbonCommandItem commandItem)
        {
            if (commandItem == null)
                return string.Empty;

            // A file entry wins even when its value is empty, because the file loader stores an
            // empty string for an item with no shortcut. Such a command then gets no tooltip
            // fallback.
            return TryGetFromFile(NormalizeId(commandItem.Id), out string shortcut)
                ? shortcut
                : GetShortcutFromToolTip(commandItem);
        }

        /// <summary>
        /// Возвращает горячую клавишу по подсказке кнопки на ленте:
        /// из свойства Command подсказки, а если там её нет, из скобок в конце заголовка.
        /// </summary>
        /// <param name="commandItem">Кнопка ленты Revit</param>
        /// <returns>Горячая клавиша или пустая строка</returns>
        public static string GetShortcutFromToolTip(RibbonCommandItem commandItem)
        {
            if (!(commandItem?.ToolTip is RibbonToolTip toolTip))
                return string.Empty;

            // Сначала проверяется свойство Command подсказки.
            if (TryNormalizeShortcut(toolTip.Command, out string commandShortcut))
                return commandShortcut;

            string titleText = toolTip.Title ?? string.Empty;
            Match match = TitleShortcutPattern.Match(titleText);
            // The bracketed text in the title is accepted only if it also matches ShortcutPattern.
            // For example, "Wall (WA)" gives "WA", but "Wall (New)" is rejected because of its
            // lowercase letters.
            if (match.Success && TryNormalizeShortcut(match.Groups["shortcut"].Value, out string shortcut))
                return shortcut;

            return string.Empty;
        }

        /// <summary>
        /// Записывает в журнал сведения о подсказках кнопок ленты и извлечённых из них горячих клавишах.
        /// </summary>
        public void LogToolTipDiagnostics(IEnumerable<RibbonCommandItem> commandItems, string stage)
        {
            try
            {
                int total = 0;
                int withShortcut = 0;
                var toolTipTypes = new Dictionary<string, int>(StringComparer.Ordinal);
                // The ids start as missing and are removed as they are met on the ribbon. What
                // remains is reported as absent.
                var missing = new HashSet<string>(DiagnosticIds, StringComparer.OrdinalIgnoreCase);
                var details = new List<string>();
                int richSamples = 0;

                foreach (RibbonCommandItem commandItem in commandItems)
                {
                    if (commandItem == null)
                        continue;

                    total++;

                    string toolTipType = commandItem.ToolTip?.GetType().Name ?? "null";
                    toolTipTypes[toolTipType] =
                        toolTipTypes.TryGetValue(toolTipType, out int count) ? count + 1 : 1;

                    if (!string.IsNullOrEmpty(GetShortcutFromToolTip(commandItem)))
                        withShortcut++;

                    // The listed diagnostic commands are always described. Beyond them, at most
                    // RichSamplesLimit items that have a RibbonToolTip are described, so the log
                    // stays bounded.
                    bool required = DiagnosticIds.Contains(NormalizeId(commandItem.Id));
                    if (required)
                    {
                        missing.Remove(NormalizeId(commandItem.Id));
                    }
                    else if (!(commandItem.ToolTip is RibbonToolTip) ||
                             richSamples >= RichSamplesLimit)
                    {
                        continue;
                    }
                    else
                    {
                        richSamples++;
                    }

                    details.Add(Describe(commandItem));
                }

                string typesText = string.Join(", ",
                    toolTipTypes.OrderByDescending(p => p.Value).Select(p => $"{p.Key}: {p.Value}"));

                App.Logger.LogInfo(
                    $"{_logPrefix}. [{stage}] Подсказки на ленте: элементов {total}, " +
                    $"сочетание извлечено у {withShortcut}. Типы ToolTip - {typesText}");

                if (missing.Count > 0)
                    App.Logger.LogInfo(
                        $"{_logPrefix}. [{stage}] Не найдены на ленте команды: {string.Join(", ", missing)}");

                foreach (string detail in details)
                {
                    App.Logger.LogInfo($"{_logPrefix}. [{stage}] {detail}");
                }
            }
            catch (Exception exception)
            {
                // Diagnostics must never break the caller, so any failure is only logged.
                App.Logger.Log(exception, ResultItemType.Error);
            }
        }

        /// <summary>
        /// Освобождает слежение за файлом; повторные вызовы безопасны.
        /// </summary>
        public void Dispose()
        {
            // The handler is detached before the timer stops, so a tick that is already queued
            // does not raise Changed.
            _delayTimer.Tick -= OnDelayTimerTick;
            _delayTimer.Stop();

            if (_watcher != null)
            {
                _watcher.EnableRaisingEvents = false;
                _watcher.Changed -= OnShortcutsFileEvent;
                _watcher.Created -= OnShortcutsFileEvent;
                _watcher.Deleted -= OnShortcutsFileEvent;
                _watcher.Renamed -= OnShortcutsFileEvent;
                _watcher.Dispose();
                // Setting the field to null makes a second Dispose skip the watcher block.
                _watcher = null;
            }
        }

        /// <summary>
        /// У кнопок списков к идентификатору добавлен суффикс.
        /// Он мешает сопоставить команду с файлом и убирается до обращения к файлу.
        /// </summary>
        private static string NormalizeId(string id)
        {
            // The suffix is removed wherever it appears in the id, not only at the end.
            return string.IsNullOrEmpty(id) ? string.Empty : id.Replace(ListButtonIdSuffix, string.Empty);
        }

        /// <summary>
        /// Строка для журнала: идентификатор, вид кнопки и содержимое подсказки.
        /// </summary>
        private static string Describe(RibbonCommandItem commandItem)
        {
            string itemInfo =
                $"{commandItem.Id} | Text=\"{Shorten(commandItem.Text)}\" | KeyTip=\"{commandItem.KeyTip}\" | " +
                $"Description=\"{Shorten(commandItem.Description)}\" | " +
                $"ToolTip({commandItem.ToolTip?.GetType().Name ?? "null"})";

            if (commandItem.ToolTip is RibbonToolTip toolTip)
                return itemInfo +
                       $" Command=\"{toolTip.Command}\" | Title=\"{Shorten(toolTip.Title)}\" | " +
                       $"Content=\"{GetContentText(toolTip.Content)}\" | Expanded=\"{GetContentText(toolTip.ExpandedContent)}\"";

            return itemInfo + "=\"" + GetContentText(commandItem.ToolTip) + "\"";
        }

        private static string GetContentText(object content)
        {
            switch (content)
            {
                case string text: return Shorten(text);
                case TextBlock textBlock: return Shorten(textBlock.Text);
                default: return string.Empty;
            }
        }

        private static string Shorten(string text)
        {
            if (string.IsNullOrEmpty(text))
                return string.Empty;

            string result = text.Replace(Environment.NewLine, " ").Replace('\r', ' ').Replace('\n', ' ');
            // Long text is cut to 80 characters plus "...", so a 100-character description is
            // logged as its first 80 characters followed by the dots.
            return result.Length > 80 ? result.Substring(0, 80) + "..." : result;
        }

        /// <summary>
        /// Приводит значение к сочетанию, возвращая его без скобок и пробелов по краям.
        /// Поддерживаются одиночная клавиша или сочетание с модификаторами, например Alt+G.
        /// </summary>
        private static bool TryNormalizeShortcut(string value, out string shortcut)
        {
            shortcut = string.Empty;
            if (string.IsNullOrWhiteSpace(value))
                return false;

            // The brackets are stripped before matching. For example, " [Ctrl+J] " becomes
            // "Ctrl+J".
            string result = value.Trim().Trim('(', ')', '[', ']').Trim();
            if (!ShortcutPattern.IsMatch(result))
                return false;

            shortcut = result;
            return true;
        }

        private bool TryGetFromFile(string commandId, out string shortcut)
        {
            shortcut = string.Empty;
            if (string.IsNullOrEmpty(commandId))
                return false;

            lock (_lock)
            {
                EnsureLoaded();
                // The user file takes priority over the default file, and the default file only
                // fills in commands the user file lacks.
                return _userShortcuts.TryGetValue(commandId, out shortcut) ||
                       _defaultShortcuts.TryGetValue(commandId, out shortcut);
            }
        }

        private void EnsureLoaded()
        {
            if (!_defaultShortcutsLoaded)
            {
                // The flag is set before loading, so a missing or unreadable file is not retried
                // on every lookup. Only a file event clears the user flag again.
                _defaultShortcutsLoaded = true;
                Load(GetDefaultShortcutsFilePath(), _defaultShortcuts, "файл по умолчанию");
            }

            if (!_userShortcutsLoaded)
            {
                _userShortcutsLoaded = true;
                Load(GetUserShortcutsFilePath(), _userShortcuts, "пользовательский файл");
            }
        }

        /// <summary>
        /// Загружает горячие клавиши из файла, заменяя прежнее содержимое.
        /// </summary>
        private void Load(string file, Dictionary<string, string> shortcuts, string source)
        {
            // The old entries are cleared first, so a deleted or broken user file leaves no stale
            // shortcuts behind.
            shortcuts.Clear();

            if (string.IsNullOrEmpty(file) || !File.Exists(file))
            {
                App.Logger.LogWarning(
                    $"{_logPrefix}. Не найден {source} горячих клавиш: {file ?? "<путь не определён>"}");
                return;
            }

            try
            {
                // Файл могут записывать параллельно с чтением; чтение должно проходить
                // при любом сценарии записи файла.
                using (var fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    XElement root = XDocument.Load(fs).Root;
                    if (root == null)
                        return;

                    foreach (XElement item in root.Elements("ShortcutItem"))
                    {
                        string commandId = (string)item.Attribute("CommandId");
                        if (string.IsNullOrEmpty(commandId))
                            continue;

                        // В одном элементе перечисляется несколько сочетаний через #,
                        // например "G#F9"; используется первое непустое.
                        string listOfShortcuts = (string)item.Attribute("Shortcuts") ?? string.Empty;
                        string shortcut = listOfShortcuts.Split(ShortcutsSeparator)
                                                         .Select(s => s.Trim())
                                                         .FirstOrDefault(s => !string.IsNullOrEmpty(s));

                        // An item whose attribute holds no shortcut is still stored as an empty
                        // string. That empty entry hides the tooltip fallback for the command.
                        shortcuts[commandId] = shortcut ?? string.Empty;
                    }

                    App.Logger.LogInfo(
                        $"{_logPrefix}. Прочитан {source} горячих клавиш ({shortcuts.Count} команд): {file}");
                }
            }
            catch (Exception exception)
            {
                App.Logger.LogError(
                    $"{_logPrefix}. Не удалось прочитать {source} горячих клавиш: {file}");
                App.Logger.Log(exception, ResultItemType.Error);
            }
        }

        /// <summary>
        /// Папка пользовательских настроек Revit, например
        /// <c>%APPDATA%\Autodesk\Revit\Autodesk Revit 2027</c>.
        /// </summary>
        private string GetUserDataDirectory()
        {
            if (string.IsNullOrEmpty(_revitVersionNumber))
            {
                App.Logger.LogError(
                    "Не определён номер версии Revit: горячие клавиши будут получены только из подсказок на ленте");
                return null;
            }
            
            string appDataFolder =
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                             "Autodesk", "Revit", "Autodesk Revit " + _revitVersionNumber);

            // Only an existing folder is returned, so for a Revit version that has never been run
            // there is no watcher and no user file.
            if (Directory.Exists(appDataFolder))
                return appDataFolder;

            App.Logger.LogWarning($"{_logPrefix}. Не найдена папка пользовательских настроек: {appDataFolder}");
            return null;
        }

        private string GetUserShortcutsFilePath()
        {
            string folder = GetUserDataDirectory();
            return folder == null ? null : Path.Combine(folder, ShortcutsFileName);
        }

        /// <summary>
        /// Файл по умолчанию в папке исполняемого файла Revit; дополняет пользовательский файл.
        /// </summary>
        private string GetDefaultShortcutsFilePath()
        {
            try
            {
                // The default file is looked up next to the host process executable, which is
                // Revit when the add-in runs inside it.
                string folder = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule?.FileName);
                return string.IsNullOrEmpty(folder) ? null : Path.Combine(folder, ShortcutsFileName);
            }
            catch (Exception exception)
            {
                App.Logger.Log(exception, ResultItemType.Error);
                return null;
            }
        }

        /// <summary>
        /// Следит за каталогом пользовательских настроек и реагирует на изменение файла.
        /// </summary>
        private void StartWatch()
        {
            try
            {
                string folder = GetUserDataDirectory();
                if (folder == null)
                    return;

                // The filter watches only the shortcuts file. Renamed is included because an
                // editor may write a temporary file and then rename it over this one.
                _watcher = new FileSystemWatcher(folder, ShortcutsFileName)
                {
                    IncludeSubdirectories = false,
                    NotifyFilter = NotifyFilters.FileName | NotifyFilters.Size | NotifyFilters.LastWrite
                };
                _watcher.Changed += OnShortcutsFileEvent;
                _watcher.Created += OnShortcutsFileEvent;
                _watcher.Deleted += OnShortcutsFileEvent;
                _watcher.Renamed += OnShortcutsFileEvent;
                _watcher.EnableRaisingEvents = true;

                App.Logger.LogInfo($"{_logPrefix}. Отслеживание изменения горячих клавиш: {folder}");
            }
            catch (Exception exception)
            {
                App.Logger.LogError($"{_logPrefix}. Не удалось начать отслеживание изменения горячих клавиш");
                App.Logger.Log(exception, ResultItemType.Error);
            }
        }

        private void OnShortcutsFileEvent(object sender, FileSystemEventArgs e)
        {
            lock (_lock)
            {
                // This only marks the user file stale. The reread happens lazily under the lock at
                // the next lookup, not on the watcher thread.
                _userShortcutsLoaded = false;
            }

            App.Logger.LogInfo($"{_logPrefix}. Изменён файл горячих клавиш: {e.FullPath}");

            // Только подготовка таймера выполняется в потоке наблюдателя за файлами;
            // обработка изменения запускается в потоке интерфейса с задержкой.
            _dispatcher.BeginInvoke(new Action(() =>
            {
                _delayTimer.Stop();
                // Stop followed by Start restarts the 500 ms interval, so a burst of file events
                // raises Changed only once, 500 ms after the last event.
                _delayTimer.Start();
            }));
        }

        private void OnDelayTimerTick(object sender, EventArgs e)
        {
            // The timer is stopped first so that Changed fires once per burst rather than every
            // 500 ms.
            _delayTimer.Stop();
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }
}

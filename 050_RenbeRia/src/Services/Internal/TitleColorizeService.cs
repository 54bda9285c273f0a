/*
 * Colours the Revit main window's title bar in WPF by setting the background of the title panel
 * and the foreground and weight of the title text. Three setters store a background level, a text
 * level and a vivid flag, and each real change calls Apply, which moves the work onto the UI
 * dispatcher's thread and then runs ApplyCore. ApplyCore finds both title elements again on every
 * run, picks colour strings from theme-dependent tables, and turns them into cached frozen
 * brushes. The text's original foreground binding is captured once before the first recolouring,
 * so a reset can restore Revit's own look. A theme change refreshes the cached dark-theme flag and
 * repaints.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using Autodesk.Revit.UI;
using Xceed.Wpf.AvalonDock.Controls;
using NotifierLevel = RenbeRia.Models.Internal.NotifierLevel;

namespace RenbeRia.Services.Internal
{
    internal class TitleColorizeService : BaseTabsService
    {
        /// <summary>
        /// Shared by every instance and keyed by the exact colour string, so one frozen Brush is
        /// built per distinct string.
        /// </summary>
        private static readonly Dictionary<string, Brush> BrushCache = new Dictionary<string, Brush>();

        private readonly NotifierLogger _logger = new NotifierLogger(nameof(TitleColorizeService));
        /// <summary>
        /// Null when neither the Revit application window nor the constructing thread has a
        /// dispatcher; Apply then does nothing but log.
        /// </summary>
        private readonly Dispatcher _dispatcher;

        /// <summary>
        /// The ParentBinding of the title text's Foreground as it was before the first recolouring;
        /// it stays null if Foreground was not data-bound.
        /// </summary>
        private Binding _originForegroundBinding;
        /// <summary>
        /// Set even when no binding was found, so the original state is captured only once and
        /// never replaced by a recoloured state.
        /// </summary>
        private bool _isOriginForegroundBindingRead;
        private NotifierLevel _backgroundLevel;
        private NotifierLevel _foregroundLevel;
        private bool _vividColors;
        /// <summary>
        /// True after ApplyCore has changed the title; it decides whether a return to both levels
        /// None must undo anything.
        /// </summary>
        private bool _isTitleModified;

        // Тема Revit берется из UIThemeManager.CurrentTheme и закешируется
        // при инициализации и при изменении темы - во избежание обращения к API при каждом применении
        private bool _isDarkTheme;

        public TitleColorizeService(UIApplication uiApplication, UIControlledApplication uiControlledApplication)
            : base(uiApplication, uiControlledApplication)
        {
            // Prefers the dispatcher of the HWND behind
            // Autodesk.Windows.ComponentManager.ApplicationWindow; Dispatcher.FromThread returns
            // null if the current thread has none.
            _dispatcher = HwndSource.FromHwnd(Autodesk.Windows.ComponentManager.ApplicationWindow)?.Dispatcher
                          ?? Dispatcher.FromThread(System.Threading.Thread.CurrentThread);
            _isDarkTheme = UIThemeManager.CurrentTheme == UITheme.Dark;
            // The handler re-reads the theme and repaints, so the colour tables follow theme
            // switches made while Revit is running.
            UiApplication.ThemeChanged += UiApplicationOnThemeChanged;

            if (_dispatcher == null)
                _logger.Warning(
                    "Сервис создан, но Dispatcher не получен. Раскраска заголовка выполняться не будет",
                    ".ctor");
            else
                _logger.Info($"Сервис создан. Темная тема = {IsDarkTheme()}", ".ctor");
        }

        /// <summary>
        /// Установить уровень фона заголовка
        /// </summary>
        public void SetBackgroundLevel(NotifierLevel level)
        {
            // Setting the same level again is ignored, so repeated calls cost nothing and never
            // repaint. The same pattern is used for the text level and the vivid flag.
            if (_backgroundLevel == level)
            {
                _logger.Info(
                    $"Уровень фона заголовка не изменился ({level}), раскраска не выполняется",
                    nameof(SetBackgroundLevel));
                return;
            }

            _logger.Info(
                $"Уровень фона заголовка изменен: {_backgroundLevel} -> {level}",
                nameof(SetBackgroundLevel));
            _backgroundLevel = level;
            Apply();
        }

        /// <summary>
        /// Установить уровень текста (и основного цвета сочетания, если фон заголовка отключен)
        /// </summary>
        public void SetForegroundLevel(NotifierLevel level)
        {
            if (_foregroundLevel == level)
            {
                _logger.Info(
                    $"Уровень текста заголовка не изменился ({level}), раскраска не выполняется",
                    nameof(SetForegroundLevel));
                return;
            }

            _logger.Info(
                $"Уровень текста заголовка изменен: {_foregroundLevel} -> {level}",
                nameof(SetForegroundLevel));
            _foregroundLevel = level;
            Apply();
        }

        /// <summary>
        /// Установить режим насыщенных цветов
        /// </summary>
        public void SetVividColors(bool vividColors)
        {
            if (_vividColors == vividColors)
            {
                _logger.Info(
                    $"Насыщенные цвета не изменились ({vividColors}), раскраска не выполняется",
                    nameof(SetVividColors));
                return;
            }

            _logger.Info(
                $"Насыщенные цвета изменены: {_vividColors} -> {vividColors}",
                nameof(SetVividColors));
            _vividColors = vividColors;
            Apply();
        }

        /// <summary>
        /// Runs ApplyCore directly on the UI thread, or queues it through the dispatcher from any
        /// other thread. Errors from the dispatcher calls are logged and are not rethrown.
        /// </summary>
        private void Apply()
        {
            try
            {
                if (_dispatcher == null)
                {
                    _logger.Warning("Раскраска пропущена: Dispatcher не получен", nameof(Apply));
                    return;
                }

                // Posting work to a dispatcher that is shutting down would never run, so Apply
                // stops here.
                if (_dispatcher.HasShutdownStarted || _dispatcher.HasShutdownFinished)
                {
                    _logger.Warning("Раскраска пропущена: работа Dispatcher завершается", nameof(Apply));
                    return;
                }

                // В момент изменения настроек раскраски можно находиться в любом потоке,
                // визуальное дерево окна заголовка Revit может обновляться только в потоке пользовательского интерфейса
                if (_dispatcher.CheckAccess())
                {
                    ApplyCore();
                    return;
                }

                _logger.Info(
                    "Раскраска запрошена не из потока UI, выполнение отложено через Dispatcher",
                    nameof(Apply));
                // The call is asynchronous. ApplyCore reads the level fields when it runs, so
                // several quick setter calls are drawn with whatever state is current at that
                // moment.
                _dispatcher.BeginInvoke(new Action(ApplyCore), DispatcherPriority.Normal);
            }
            catch (Exception exception)
            {
                _logger.Error("Ошибка запуска раскраски заголовка", exception, nameof(Apply));
            }
        }

        /// <summary>
        /// Runs only on the dispatcher thread. Any exception is logged, so a missing or changed
        /// title element cannot break the caller.
        /// </summary>
        private void ApplyCore()
        {
            try
            {
                // The elements are looked up on every run rather than cached, so a rebuilt window
                // tree is picked up again.
                var titlePanel = GetTitlePanel();
                var titleText = GetTitleText();
                if (titlePanel == null || titleText == null)
                {
                    _logger.Warning(
                        "Раскраска не выполнена: в визуальном дереве Revit не найдены элементы заголовка. " +
                        $"TitlePanel найден = {titlePanel != null}, TitleNameText найден = {titleText != null}",
                        nameof(ApplyCore));
                    return;
                }

                // Оба уровня сброшены - возвращаем исходный вид заголовка
                if (_backgroundLevel == NotifierLevel.None &&
                    _foregroundLevel == NotifierLevel.None)
                {
                    // Resets only when an earlier run changed the title. Otherwise Revit's own
                    // appearance is left untouched.
                    if (_isTitleModified)
                    {
                        _logger.Info(
                            "Оба уровня уведомления сброшены, заголовку возвращается исходный вид",
                            nameof(ApplyCore));
                        ResetTitle(titlePanel, titleText);
                        return;
                    }

                    _logger.Info(
                        "Оба уровня уведомления сброшены, заголовок не был раскрашен ранее",
                        nameof(ApplyCore));
                    return;
                }

                // Исходная привязка должна быть прочитана до первого изменения цвета текста,
                // чтобы можно было восстановить исходный вид заголовка
                ReadOriginForegroundBinding(titleText);

                // A None level matches no case in the tables, so the colour is null, GetBrush
                // returns null and the panel background is cleared. Example: a None background
                // with a Green text level leaves no panel colour.
                var background = GetBackgroundColor(_backgroundLevel);
                titlePanel.Background = GetBrush(background);

                // Example: light theme, not vivid, background None and text Green gives "#138D46"
                // in SemiBold. Dark theme, vivid, background Red and text None gives "#FFFFFF" on
                // "#8E1823" with Normal weight.
                string foreground;

                // Фон заголовка отключен - основным цветом считается цвет текста,
                // а для нейтрального уровня возвращается исходный вид заголовка Revit
                if (_backgroundLevel == NotifierLevel.None)
                    foreground = GetSoloForegroundColor(_foregroundLevel);
                else if (_foregroundLevel == NotifierLevel.None)
                    foreground = GetNeutralForegroundColor();
                else
                    foreground = GetForegroundOnBackgroundColor(_foregroundLevel);
                
                // A null colour means "Revit's original". This happens when the text level is None
                // without vivid colours, and also for a level not listed in the tables.
                if (foreground == null)
                    RestoreForeground(titleText);
                else
                 titleText.Foreground = GetBrush(foreground);
                // Для нейтрального цвета текста сохраняем обычное начертание Revit,
                // чтобы заголовок полностью возвращался к исходному внешнему виду.
                titleText.FontWeight = _foregroundLevel == NotifierLevel.None
                    ? FontWeights.Normal
                    : _vividColors ? FontWeights.Bold : FontWeights.SemiBold;
                // Set after every coloured run, even one where only the background changed, so a
                // later reset to None restores the text as well.
                _isTitleModified = true;

                _logger.Info(
                    $"Заголовок раскрашен. Уровень фона = {_backgroundLevel}, уровень текста = {_foregroundLevel}, " +
                    $"насыщенные цвета = {_vividColors}, темная тема = {IsDarkTheme()}, " +
                    $"цвет фона = {background ?? "не задан (фон очищен)"}, " +
                    $"цвет текста = {foreground ?? "не задан (восстановлен исходный)"}, " +
                    $"начертание = {titleText.FontWeight}",
                    nameof(ApplyCore));
            }
            catch (Exception exception)
            {
                _logger.Error("Ошибка раскраски заголовка", exception, nameof(ApplyCore));
            }
        }

        /// <summary>
        /// Returns the title to Revit's look: no panel background, the original foreground and
        /// Normal weight. It also clears the modified flag, so a second reset is skipped.
        /// </summary>
        private void ResetTitle(DockPanel panel, TextBlock text)
        {
            panel.Background = null;
            RestoreForeground(text);
            text.FontWeight = FontWeights.Normal;
            _isTitleModified = false;
        }

        private void ReadOriginForegroundBinding(TextBlock text)
        {
            if (_isOriginForegroundBindingRead) return;
            // The flag is set before the lookup. A title without a binding is therefore not read
            // again after its foreground has been overwritten.
            _isOriginForegroundBindingRead = true;

            // Only the binding is kept. A foreground that was a local value is not stored, and
            // restoring it means clearing the property.
            _originForegroundBinding = text
                .GetBindingExpression(TextBlock.ForegroundProperty)
                ?.ParentBinding;
            _logger.Info(
                "Исходная привязка цвета текста заголовка " +
                (_originForegroundBinding == null ? "не найдена" : "прочитана"),
                nameof(ReadOriginForegroundBinding));
        }

        private void RestoreForeground(TextBlock text)
        {
            // Reapplying the original binding lets the title follow Revit's own theme brush again.
            // ClearValue falls back to the style or inherited value instead.
            if (_originForegroundBinding != null)
                text.SetBinding(TextBlock.ForegroundProperty, _originForegroundBinding);
            else
                text.ClearValue(TextBlock.ForegroundProperty);
        }

        /// <summary>
        /// Цвет фона панели заголовка.
        /// </summary>
        private string GetBackgroundColor(NotifierLevel level)
        {
            // Four tables are chosen by theme and vivid flag. Vivid colours are dark saturated
            // tones in both themes, and the light-theme soft tones are pale tints.
            if (IsDarkTheme())
            {
                return _vividColors
                    ? level switch
                    {
                        NotifierLevel.Red => "#8E1823",    // акцентный красный
                        NotifierLevel.Orange => "#8F4104", // акцентный оранжевый
                        NotifierLevel.Green => "#0E6B3A",  // акцентный зеленый
                        _ => null
                    }
                    : level switch
                    {
                        NotifierLevel.Red => "#7A3840",
                        NotifierLevel.Orange => "#6A4A2A",
                        NotifierLevel.Green => "#255847",
                        _ => null
                    };
            }

            // The eight-digit strings include an alpha channel that BrushConverter accepts. Here
            // it is fully opaque.
            return _vividColors
                ? level switch
                {
                    NotifierLevel.Red => "#9E1B1B",   // акцентный красный
                    NotifierLevel.Orange => "#A34700", // акцентный оранжевый
                    NotifierLevel.Green => "#186B36",  // акцентный зеленый
                    _ => null
                }
                : level switch
                {
                    NotifierLevel.Red => "#FFF0CFCF",
                    NotifierLevel.Orange => "#FFF4E5D3",
                    NotifierLevel.Green => "#FFDDEDE3",
                    _ => null
                };
        }

        /// <summary>
        /// Цвет текста для раскраски с отключенным фоном заголовка
        /// </summary>
        private string GetSoloForegroundColor(NotifierLevel level)
        {
            if (IsDarkTheme())
            {
                return _vividColors
                    ? level switch
                    {
                        NotifierLevel.Red => "#FF5252",    // акцентный красный
                        NotifierLevel.Orange => "#FFB017", // акцентный оранжевый
                        NotifierLevel.Green => "#2BFF8C",  // акцентный зеленый
                        _ => null
                    }
                    : level switch
                    {
                        NotifierLevel.Red => "#FF6B6B",
                        NotifierLevel.Orange => "#FFA726",
                        NotifierLevel.Green => "#2ECC71",
                        _ => null
                    };
            }

            return _vividColors
                ? level switch
                {
                    NotifierLevel.Red => "#EE0000",   // акцентный красный
                    NotifierLevel.Orange => "#DE5600", // акцентный оранжевый
                    NotifierLevel.Green => "#00953A",  // акцентный зеленый
                    _ => null
                }
                : level switch
                {
                    NotifierLevel.Red => "#FF3333",
                    NotifierLevel.Orange => "#D35400",
                    NotifierLevel.Green => "#138D46",
                    _ => null
                };
        }

        /// <summary>
        /// Цвет текста при включенном цветном фоне заголовка
        /// </summary>
        private string GetForegroundOnBackgroundColor(NotifierLevel level)
        {
            // With vivid colours the panel is a dark saturated tone in both themes, so one set of
            // pale text colours serves both themes.
            if (_vividColors)
                return level switch
                {
                    NotifierLevel.Red => "#FFD2D2",    // бледно-красный на ярком красном фоне
                    NotifierLevel.Orange => "#FFE3A8", // бледно-оранжевый на ярком оранжевом фоне
                    NotifierLevel.Green => "#B4FFD6",  // бледно-зеленый на ярком зеленом фоне
                    _ => null
                };

            return IsDarkTheme()
                ? level switch
                {
                    NotifierLevel.Red => "#FF9E9E",    // бледно-красный
                    NotifierLevel.Orange => "#FFC04D", // бледно-оранжевый
                    NotifierLevel.Green => "#5CE49A",  // бледно-зеленый
                    _ => null
                }
                : level switch
                {
                    NotifierLevel.Red => "#B02020",
                    NotifierLevel.Orange => "#A34200",
                    NotifierLevel.Green => "#0E6B34",
                    _ => null
                };
        }

        /// <summary>
        /// Нейтральный цвет текста: null - исходный вид Revit, белый - при ярких фонах в насыщенном режиме
        /// </summary>
        private string GetNeutralForegroundColor()
        {
            // In vivid mode the background is always dark, so neutral text becomes white.
            // Otherwise null keeps Revit's original foreground.
            return _vividColors ? "#FFFFFF" : null;
        }

        private bool IsDarkTheme() => _isDarkTheme;

        /// <summary>
        /// Repaints even when both levels are None. ApplyCore then resets or skips depending on
        /// whether the title was modified.
        /// </summary>
        private void UiApplicationOnThemeChanged(object sender, Autodesk.Revit.UI.Events.ThemeChangedEventArgs e)
        {
            _isDarkTheme = UIThemeManager.CurrentTheme == UITheme.Dark;
            _logger.Info(
                $"Тема Revit изменена. Темная тема = {_isDarkTheme}",
                nameof(UiApplicationOnThemeChanged));
            Apply();
        }

        private static Brush GetBrush(string color)
        {
            // Null or empty strings yield a null Brush. Assigning that clears a Background, which
            // ApplyCore relies on for the None level.
            if (string.IsNullOrEmpty(color))
                return null;

            if (BrushCache.TryGetValue(color, out var brush))
                return brush;

            // BrushConverter parses hex strings such as "#9E1B1B" into a SolidColorBrush.
            brush = (Brush)new BrushConverter().ConvertFromString(color);
            // Freezing makes the brush immutable, so one cached instance can be assigned to the
            // title elements on every run.
            brush?.Freeze();
            BrushCache[color] = brush;
            return brush;
        }

        /// <summary>
        /// Returns null when the window root is unavailable or no DockPanel named "TitlePanel"
        /// exists. FirstOrDefault takes the first match in the traversal of visual children.
        /// </summary>
        private DockPanel GetTitlePanel()
        {
            var root = GetWindowRoot();
            if (root == null)
                return null;

            // ReSharper disable once StringLiteralTypo
            return root
                .FindVisualChildren<DockPanel>()
                .FirstOrDefault(t => t.Name == "TitlePanel");
        }

        /// <summary>
        /// The search follows the same pattern as GetTitlePanel, for the first TextBlock named
        /// "TitleNameText".
        /// </summary>
        private TextBlock GetTitleText()
        {
            var root = GetWindowRoot();
            if (root == null)
                return null;

            // ReSharper disable once StringLiteralTypo
            return root
                .FindVisualChildren<TextBlock>()
                .FirstOrDefault(t => t.Name == "TitleNameText");
        }
    }
}

namespace mprCommands.Models;

using System;
using System.Windows.Media;
using Autodesk.Windows;
using ModPlusAPI.Mvvm;
using mprCommands.Services;

/// <summary>
/// Кнопка ленты Revit, которую можно запустить по имени: ее имя, панель, изображение и горячая клавиша
/// </summary>
public class RibbonButtonInfo : ObservableObject
{
    private readonly RibbonPanel _panel;
    private readonly ShortcutsService _shortcutsService;
    private string _shortcut;

    /// <summary>
    /// Initializes a new instance of the <see cref="RibbonButtonInfo"/> class.
    /// </summary>
    /// <param name="commandItem">Кнопка ленты</param>
    /// <param name="panel">Панель ленты, на которой она стоит (для вложенных кнопок - панель верхнего уровня)</param>
    /// <param name="shortcutsService">Горячие клавиши</param>
    public RibbonButtonInfo(RibbonCommandItem commandItem, RibbonPanel panel, ShortcutsService shortcutsService)
    {
        CommandItem = commandItem;
        _panel = panel;
        _shortcutsService = shortcutsService;

        // The ribbon breaks long texts into lines; the name is searched as one line.
        var text = string.IsNullOrEmpty(commandItem.Text) ? commandItem.Name : commandItem.Text;
        Name = string.Join(" ", text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
        _shortcut = shortcutsService?.GetShortcut(commandItem) ?? string.Empty;
    }

    /// <summary>
    /// Кнопка ленты
    /// </summary>
    public RibbonCommandItem CommandItem { get; }

    /// <summary>
    /// Идентификатор кнопки
    /// </summary>
    public string Id => CommandItem.Id;

    /// <summary>
    /// Имя кнопки (текст на ленте в одну строку)
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// Заголовок панели ленты
    /// </summary>
    public string PanelName => _panel?.Source?.Title ?? string.Empty;

    /// <summary>
    /// Изображение кнопки (меняется с темой Revit)
    /// </summary>
    public ImageSource Image => CommandItem.Image ?? CommandItem.LargeImage;

    /// <summary>
    /// Горячая клавиша или пустая строка
    /// </summary>
    public string Shortcut
    {
        get => _shortcut;
        private set
        {
            if (_shortcut == value)
                return;
            _shortcut = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Кнопка показана на ленте: видима она и ее панель
    /// </summary>
    public bool IsShownOnRibbon => CommandItem.IsVisible && _panel?.IsVisible != false;

    /// <summary>
    /// Перечитать горячую клавишу кнопки
    /// </summary>
    public void RefreshKeyTip() => Shortcut = _shortcutsService?.GetShortcut(CommandItem) ?? string.Empty;

    /// <summary>
    /// Перечитать изображение кнопки (после смены темы)
    /// </summary>
    public void RefreshImage() => OnPropertyChanged(nameof(Image));
}

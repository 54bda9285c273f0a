using System;
using System.Collections.Generic;
using ModPlusAPI;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Enums;
using RenbeRia.Abstractions;

namespace mprCopyParameterValues;

/// <summary>
/// Module parameters
/// </summary>
public class ModPlusConnector : IModPlusPlugin, IRibbonSettings
{
    /// <summary>
    /// Supported product for plugin
    /// </summary>
    public SupportedProduct SupportedProduct => SupportedProduct.Revit;

    /// <summary>
    /// Имя модуля
    /// </summary>
    public string Name => "mprCopyParameterValues";

    /// <summary>
    /// Актуальная версия Revit (без знаков после точки)
    /// </summary>
    public string AvailProductExternalVersion => "2025";

    /// <summary>
    /// Имя класса команды
    /// </summary>
    public string FullClassName => "mprCopyParameterValues.Command";

    /// <summary>
    /// Всегда string.Empty
    /// </summary>
    public string AppFullClassName => string.Empty;

    /// <summary>
    /// Guid Можно Guid.Empty
    /// </summary>
    public Guid AddInId => Guid.Empty;

    /// <summary>
    /// Стоимость в внутренних округленных единицах (для отображения без округления - как есть)
    /// </summary>
    public string Price => "1";

    /// <summary>
    /// Doing this module available for adding to Revit Ribbon. Always true
    /// </summary>
    public bool CanAddToRibbon => true;

    /// <summary>
    /// Tooltip help image.
    /// If image file build action is Resource then use similar string path
    /// <br/>sample: pack://application:,,,/mpr_plugin_builder_2016;component/modplus.ico
    /// </summary>
    public string ToolTipHelpImage => string.Empty;

    /// <summary>
    /// Список дополнительных модулей - прямая ссылка на класс модуля.
    /// Полный список при наличии нескольких - не используется.
    /// </summary>
    public List<string> SubPluginsNames => new List<string>();

    /// <summary>
    /// Список ссылок на картинки для дополнительных модулей
    /// </summary>
    public List<string> SubHelpImages => new List<string>();

    /// <summary>
    /// Полные имена классов дополнительных кнопок.
    /// <br/>Сначала выполняется попытка найти класс по &lt;see cref="AvailabilityClassNameForSubCommands"/&gt;
    /// <br/>Если класс не найден - выполняется проверка по &lt;see cref="AvailabilityClassName"/&gt;
    /// <br/>Если класс и там не найден - то дополнительные кнопки создаются всегда (если они есть)
    /// </summary>
    public List<string> SubClassNames => new List<string>();

    /// <summary>
    /// Полное имя класса для проверки доступности модуля
    /// </summary>
    public string AvailabilityClassName => "mprCopyParameterValues.CommandAvailability";

    /// <summary>
    /// Список имен классов для проверки доступности дополнительных кнопок
    /// </summary>
    public List<string> AvailabilityClassNameForSubCommands => new List<string>();

    /// <summary>
    /// Создавать ТОЛЬКО ссылки на дополнительные модули (без основного)
    /// </summary>
    public bool BuildOnlySubCommands => false;
}

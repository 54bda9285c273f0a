namespace ModPlusAPI.Abstractions
{
    using System.Collections.Generic;

    /// <summary>
    /// Плагин, запускаемый ModPlus командой с кнопки (AutoCAD, nanoCAD, Revit)
    /// </summary>
    public interface IModPlusPlugin : IModPlusPluginGeneral
    {
        /// <summary>
        /// Полное имя класса команды (для Revit) или пустая строка
        /// </summary>
        string FullClassName { get; }

        /// <summary>
        /// Можно ли добавлять кнопку плагина на ленту
        /// </summary>
        bool CanAddToRibbon { get; }

        /// <summary>
        /// Имя изображения для расширенной подсказки кнопки
        /// </summary>
        string ToolTipHelpImage { get; }

        /// <summary>
        /// Имена вложенных команд плагина
        /// </summary>
        List<string> SubPluginsNames { get; }

        /// <summary>
        /// Изображения расширенных подсказок вложенных команд
        /// </summary>
        List<string> SubHelpImages { get; }

        /// <summary>
        /// Полные имена классов вложенных команд
        /// </summary>
        List<string> SubClassNames { get; }
    }
}

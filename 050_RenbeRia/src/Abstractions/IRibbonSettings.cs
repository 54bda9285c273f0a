using System.Collections.Generic;

namespace RenbeRia.Abstractions
{
    /// <summary>
    /// Кнопки плагина на ленте Revit
    /// </summary>
    public interface IRibbonSettings
    {
        /// <summary>
        /// Полное имя класса команды (пустое, если у плагина только подкоманды)
        /// </summary>
        string FullClassName { get; }

        /// <summary>
        /// Плагин можно добавить на ленту
        /// </summary>
        bool CanAddToRibbon { get; }

        /// <summary>
        /// Изображение в подсказке кнопки
        /// </summary>
        string ToolTipHelpImage { get; }

        /// <summary>
        /// Имена подкоманд
        /// </summary>
        List<string> SubPluginsNames { get; }

        /// <summary>
        /// Изображения в подсказках подкоманд
        /// </summary>
        List<string> SubHelpImages { get; }

        /// <summary>
        /// Полные имена классов подкоманд
        /// </summary>
        List<string> SubClassNames { get; }

        /// <summary>
        /// Полное имя класса доступности команды (пустое - кнопка доступна как у Revit по умолчанию)
        /// </summary>
        string AvailabilityClassName { get; }

        /// <summary>
        /// Полные имена классов доступности подкоманд (по порядку подкоманд)
        /// </summary>
        List<string> AvailabilityClassNameForSubCommands { get; }

        /// <summary>
        /// Строить только кнопки подкоманд
        /// </summary>
        bool BuildOnlySubCommands { get; }
    }
}

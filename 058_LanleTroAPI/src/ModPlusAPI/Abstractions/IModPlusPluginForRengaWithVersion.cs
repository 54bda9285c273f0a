namespace ModPlusAPI.Abstractions
{
    using System.Collections.Generic;
    using Enums;

    /// <summary>
    /// Плагин для Renga с указанием версии Renga
    /// </summary>
    public interface IModPlusPluginForRengaWithVersion : IModPlusPluginGeneral
    {
        /// <summary>
        /// Версия Renga, начиная с которой доступен плагин
        /// </summary>
        string AvailRengaVersion { get; }

        /// <summary>
        /// Место размещения кнопки плагина
        /// </summary>
        RengaFunctionUILocation UiLocation { get; }

        /// <summary>
        /// Случай показа в контекстном меню
        /// </summary>
        RengaContextMenuShowCase ContextMenuShowCase { get; }

        /// <summary>
        /// Виды, в которых доступен плагин
        /// </summary>
        List<RengaViewType> ViewTypes { get; }

        /// <summary>
        /// Плагин сам добавляет себя в меню
        /// </summary>
        bool IsAddingToMenuBySelf { get; }

        /// <summary>
        /// Для Renga версией продукта служит <see cref="AvailRengaVersion"/>
        /// </summary>
        string IModPlusPluginGeneral.AvailProductExternalVersion => AvailRengaVersion;
    }
}

namespace dalnoRex
{
    using System.Collections.Generic;
    using ModPlusStyle.Controls;
    using RenbeRia.Models;
    using Services;
    using ViewModels;

    /// <summary>
    /// Общее для частей плагина на время сессии Revit: текущее окно, общие настройки, категории и
    /// вспомогательный документ
    /// </summary>
    public static class Interop
    {
        private static List<RevitBuiltInCategory> _allCategories;

        private static ModPlusWindow _currentWindow;

        /// <summary>
        /// Общие настройки плагина (кэшируются на текущую сессию Revit)
        /// </summary>
        public static CommonSettings CommonSettings { get; } = new CommonSettings();

        /// <summary>
        /// Вспомогательный документ, в который переключается Revit при закрытии семейств
        /// </summary>
        public static PlaceHolderService PlaceHolderService { get; } = new PlaceHolderService();

        /// <summary>
        /// Все категории Revit (по отображаемому имени), читаются один раз за сессию
        /// </summary>
        public static List<RevitBuiltInCategory> AllCategories =>
            _allCategories ??= new RevitBuiltInCategoryFactory().GetRevitBuiltInCategories();

        /// <summary>
        /// Текущее окно плагина (главное окно или окно редактора семейства), владелец диалогов и сообщений
        /// </summary>
        public static ModPlusWindow GetCurrentWindow() => _currentWindow;

        /// <summary>
        /// Запомнить окно, открываемое командой, как текущее
        /// </summary>
        /// <param name="window">Окно плагина</param>
        public static void SetCurrentWindow(ModPlusWindow window) => _currentWindow = window;
    }
}

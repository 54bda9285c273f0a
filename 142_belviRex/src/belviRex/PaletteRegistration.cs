namespace belviRex
{
    using System;
    using Autodesk.Revit.UI;
    using ModPlusAPI;
    using View;
    using View.Controls;

    /// <summary>
    /// Палитра плагина: регистрация панели в Revit, ее контекст и видимость
    /// </summary>
    internal static class PaletteRegistration
    {
        /// <summary>
        /// Идентификатор панели палитры
        /// </summary>
        public static readonly Guid PaletteGuid = new Guid("5F0C2B6E-3B1D-4C8A-9D27-6E4A1B7C2F90");

        private static UIApplication _uiApplication;

        /// <summary>
        /// Контекст палитры (null, пока палитра не зарегистрирована)
        /// </summary>
        public static PaletteContext Context { get; private set; }

        /// <summary>
        /// Была ли палитра показана при закрытии последнего документа
        /// </summary>
        public static bool IsShown
        {
            get => !bool.TryParse(UserConfigFile.GetValue("belviRex", "IsPaletteShown"), out var b) || b;
            set => UserConfigFile.SetValue("belviRex", "IsPaletteShown", value.ToString(), true);
        }

        /// <summary>
        /// Регистрирует панель палитры
        /// </summary>
        /// <param name="uiApplication">Приложение Revit</param>
        public static void Register(UIApplication uiApplication)
        {
            _uiApplication = uiApplication;
            var paneId = new DockablePaneId(PaletteGuid);
            if (DockablePane.PaneIsRegistered(paneId))
                return;

            Context = new PaletteContext();
            var data = new DockablePaneProviderData
            {
                FrameworkElement = new PaletteControl { DataContext = Context },
                VisibleByDefault = false
            };
            uiApplication.RegisterDockablePane(paneId, Language.GetPluginLocalName(ModPlusConnector.Instance), new PaletteProvider(data));
        }

        /// <summary>
        /// Видна ли панель палитры
        /// </summary>
        public static bool IsVisible()
        {
            var paneId = new DockablePaneId(PaletteGuid);
            return _uiApplication != null && DockablePane.PaneIsRegistered(paneId) && _uiApplication.GetDockablePane(paneId).IsShown();
        }

        /// <summary>
        /// Отдает Revit данные панели, подготовленные при регистрации
        /// </summary>
        private class PaletteProvider : IDockablePaneProvider
        {
            private readonly DockablePaneProviderData _data;

            public PaletteProvider(DockablePaneProviderData data) => _data = data;

            public void SetupDockablePane(DockablePaneProviderData data)
            {
                data.FrameworkElement = _data.FrameworkElement;
                data.VisibleByDefault = _data.VisibleByDefault;
            }
        }
    }
}

using System;
using System.Windows;
using System.Windows.Interop;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using RenbeRia.Services.Internal;

namespace RenbeRia
{
    /// <summary>
    /// Приложение ModPlus в Revit: объекты Revit, которые задает лаунчер при запуске, и показ окон плагинов
    /// поверх главного окна Revit
    /// </summary>
    public static class ModPlus
    {
        private static UIControlledApplication _uiControlledApplication;

        /// <summary>
        /// Приложение Revit (задается лаунчером при первом простое Revit)
        /// </summary>
        public static UIApplication UiApplication { get; set; }

        /// <summary>
        /// Приложение Revit в том виде, в каком его получает лаунчер при запуске. При задании подписывает
        /// <see cref="ThemeChanged"/> и <see cref="SelectionMonitor"/> на события Revit
        /// </summary>
        public static UIControlledApplication UiControlledApplication
        {
            get => _uiControlledApplication;
            set
            {
                if (_uiControlledApplication != null)
                {
                    _uiControlledApplication.ThemeChanged -= OnThemeChanged;
                    _uiControlledApplication.Idling -= OnIdling;
                }

                _uiControlledApplication = value;
                UiApplication = null;
                if (value != null)
                {
                    value.ThemeChanged += OnThemeChanged;
                    value.Idling += OnIdling;
                }
            }
        }

        /// <summary>
        /// Выполнение действий в контексте API Revit из немодальных окон
        /// </summary>
        public static RevitEvent RevitEvent { get; } = new RevitEvent();

        /// <summary>
        /// Отслеживание выбора элементов в активном документе
        /// </summary>
        public static SelectionMonitor SelectionMonitor { get; } = new SelectionMonitor();

        /// <summary>
        /// Тема интерфейса Revit изменилась
        /// </summary>
        public static event EventHandler ThemeChanged;

        /// <summary>
        /// Сервис вкладок документов, если он запущен
        /// </summary>
        internal static TabsService TabsService { get; set; }

        /// <summary>
        /// Настройки вкладок применены пользователем (цветовая схема не меняется вместе с темой)
        /// </summary>
        internal static bool IsSettingsApplied { get; set; }

        /// <summary>
        /// Дескриптор главного окна Revit
        /// </summary>
        public static IntPtr GetRevitWindowHandle() =>
            UiApplication?.MainWindowHandle ?? _uiControlledApplication?.MainWindowHandle ?? IntPtr.Zero;

        /// <summary>
        /// Активный документ или null
        /// </summary>
        public static Document GetCurrentDocument() => UiApplication?.ActiveUIDocument?.Document;

        /// <summary>
        /// Показать окно модально поверх главного окна Revit
        /// </summary>
        /// <param name="window">Окно</param>
        public static bool? ShowModal(Window window)
        {
            SetOwner(window);
            return window.ShowDialog();
        }

        /// <summary>
        /// Показать окно немодально поверх главного окна Revit
        /// </summary>
        /// <param name="window">Окно</param>
        public static void ShowModeless(Window window)
        {
            SetOwner(window);
            window.Show();
        }

        private static void SetOwner(Window window)
        {
            var handle = GetRevitWindowHandle();
            if (handle != IntPtr.Zero)
                _ = new WindowInteropHelper(window) { Owner = handle };
        }

        private static void OnThemeChanged(object sender, ThemeChangedEventArgs e) => ThemeChanged?.Invoke(sender, e);

        private static void OnIdling(object sender, IdlingEventArgs e)
        {
            if (sender is UIApplication uiApplication)
            {
                UiApplication ??= uiApplication;
                SelectionMonitor.Check(uiApplication);
            }
        }
    }
}

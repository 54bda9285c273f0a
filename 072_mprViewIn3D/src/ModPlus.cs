/*
 * Registers the plugin with ModPlus and places its button in the Modify tab's view_shr ribbon
 * panel. At startup the panel's single seven-item row is split into two rows, and the second row
 * ends with this button. The button's ICommand handler runs the same static Command.Execute as the
 * Revit command. A one-time Idling handler subscribes to ThemeChanged, after which the button's
 * icons are swapped between dark and light variants. CommandAvailability and ModPlusConnector tell
 * ModPlus how the command is described and when it may run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Imaging;
using RenbeRia.Abstractions;
using ModPlusAPI.Enums;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Windows;
using RenbeRia;
using RenbeRia.App;
using ModPlusAPI;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Windows;
using ModPlusStyle.Controls;
using System.Windows.Input;
using Autodesk.Revit.UI.Events;
using RibbonButton = Autodesk.Windows.RibbonButton;
using RibbonItemSize = Autodesk.Windows.RibbonItemSize;
using RibbonPanel = Autodesk.Windows.RibbonPanel;
using RibbonToolTip = Autodesk.Windows.RibbonToolTip;

namespace mprViewIn3D
{
    /// <summary>
    /// Класс запуска плагина
    /// </summary>
    public class App : IApplicationEntryPoint
    {
        /// <summary>Идентификатор кнопки</summary>
        private const string BtnId = "MODPLUS_OSTVIEW3D_DUPLICATE";

        /// <inheritdoc/>
        public void OnStartup(UIControlledApplication application)
        {
            // Stored so that ApplicationOnIdling can later unsubscribe itself through the same
            // object.
            _application = application;
            // Any failure while rearranging the ribbon or subscribing is swallowed, so startup
            // continues without the button instead of throwing into Revit.
            try
            {
                AddButtonToModifyTab();
                // Хук на смену темы: ждём первый Idling -
                // к этому моменту UIApplication уже готов - подписываемся на ThemeChanged,
                // затем отписываемся от Idling, чтобы не грузить приложение дальше.
                application.Idling += ApplicationOnIdling;
            }
            catch
            {
                // ignored
            }
        }

        /// <inheritdoc/>
        public void OnShutdown(UIControlledApplication application)
        {
        }

        /// <summary>Добавляет кнопку в боковую панель вкладки Изменить</summary>
        private static void AddButtonToModifyTab()
        {
            InvokeInPanelRow(ribbonPanel =>
            {
                RibbonRowPanel rP = null;
                // Only a panel holding exactly one row panel of seven items is rebuilt. Any other
                // layout is left untouched, and then no button is added.
                if (ribbonPanel.Source.Items.Count == 1)
                {
                    rP = ribbonPanel.Source.Items.FirstOrDefault() as RibbonRowPanel;
                    if (rP != null && rP.Items.Count == 7)
                    {
                        // The items are redistributed by index. The original row [0,1,2,3,4,5,6]
                        // becomes [0, break, 3, break, 6] and [1, break, 4, break, button]. Each
                        // RibbonRowBreak starts a new row inside its row panel. Items 2 and 5 are
                        // not carried over.
                        var np = new RibbonRowPanel();
                        np.Items.Add(rP.Items[0]);
                        np.Items.Add(new RibbonRowBreak());
                        np.Items.Add(rP.Items[3]);
                        np.Items.Add(new RibbonRowBreak());
                        np.Items.Add(rP.Items[6]);

                        var np2 = new RibbonRowPanel();
                        np2.Items.Add(rP.Items[1]);
                        np2.Items.Add(new RibbonRowBreak());
                        np2.Items.Add(rP.Items[4]);
                        np2.Items.Add(new RibbonRowBreak());
                        np2.Items.Add(GetButton());

                        // The old row is removed only after its items are copied into the new
                        // rows, and the new rows are then appended in order, np before np2.
                        ribbonPanel.Source.Items.Remove(rP);
                        ribbonPanel.Source.Items.Add(np);
                        ribbonPanel.Source.Items.Add(np2);
                    }
                }
            });
        }

        /// <summary>Выполняет действие для панели view_shr во вкладке Изменить</summary>
        private static void InvokeInPanelRow(System.Action<RibbonPanel> action)
        {
            // Tabs are matched by Id "Modify" and panels by Source.Id "view_shr". The action runs
            // once per matching panel, so with no match nothing happens.
            var ribbonControl = ComponentManager.Ribbon;
            foreach (var ribbonTab in ribbonControl.Tabs)
            {
                if (ribbonTab.Id != "Modify")
                    continue;
                foreach (var ribbonPanel in ribbonTab.Panels)
                {
                    if (ribbonPanel.Source.Id == "view_shr")
                        action.Invoke(ribbonPanel);
                }
            }
        }

        /// <summary>Создаёт кнопку для ленты</summary>
        private static RibbonButton GetButton()
        {
            // The localized plugin name feeds both the button text and the tooltip title.
            string name = Language.GetPluginLocalName(new ModPlusConnector());
            // CommandHandler is the nested ICommand class below, not the outer Revit
            // IExternalCommand. With ShowText false, only the icon is shown on the ribbon.
            return new RibbonButton
            {
                Id = BtnId,
                CommandHandler = new Command(),
                Orientation = System.Windows.Controls.Orientation.Horizontal,
                Size = RibbonItemSize.Standard,
                ShowImage = true,
                ShowText = false,
                Text = RibbonBuilder.ConvertLName(name),
                ToolTip = new RibbonToolTip
                {
                    Title = "ModPlus: " + name,
                    Content = Language.GetPluginShortDescription(new ModPlusConnector()),
                    IsHelpEnabled = false
                },
                Image = GetSmallIcon(),
                LargeImage = GetLargeIcon()
            };
        }

        #region Иконки с учётом темы (dark / без суффикса)

        /// <summary>Получает маленькую иконку с учётом текущей темы Revit</summary>
        private static BitmapImage GetSmallIcon()
        {
            // The icon is picked from the theme at the moment of the call. After a theme switch,
            // ChangeIcon calls these methods again.
            var imagePath = IsDarkTheme()
                ? "pack://application:,,,/mprViewIn3D;component/Resources/mprViewIn3D_16x16_dark.png"
                : "pack://application:,,,/mprViewIn3D;component/Resources/mprViewIn3D_16x16.png";
            return new BitmapImage(new Uri(imagePath, UriKind.RelativeOrAbsolute));
        }

        /// <summary>Получает большую иконку с учётом текущей темы Revit</summary>
        private static BitmapImage GetLargeIcon()
        {
            var imagePath = IsDarkTheme()
                ? "pack://application:,,,/mprViewIn3D;component/Resources/mprViewIn3D_32x32_dark.png"
                : "pack://application:,,,/mprViewIn3D;component/Resources/mprViewIn3D_32x32.png";
            return new BitmapImage(new Uri(imagePath, UriKind.RelativeOrAbsolute));
        }

        /// <summary>Тёмная ли тема Revit</summary>
        private static bool IsDarkTheme()
        {
            return UIThemeManager.CurrentTheme == UITheme.Dark;
        }
        #endregion

        #region Смена иконки при переключении темы

        /// <summary>Первый Idling: подписываемся на ThemeChanged и отписываемся от Idling</summary>
        private void ApplicationOnIdling(object sender, IdlingEventArgs e)
        {
            // Idling fires repeatedly. After the first successful subscription, and also after any
            // failure, the handler removes itself, so this work happens once. If the sender is not
            // a UIApplication, it stays subscribed and tries again on the next Idling.
            try
            {
                if (sender is UIApplication app)
                {
                    app.ThemeChanged += UiApplicationOnThemeChanged;
                    _application.Idling -= ApplicationOnIdling;
                }
            }
            catch
            {
                _application.Idling -= ApplicationOnIdling;
            }
        }

        /// <summary>Тема переключилась - обновляем иконку</summary>
        private void UiApplicationOnThemeChanged(object sender, ThemeChangedEventArgs e)
        {
            try
            {
                // Errors while swapping icons are ignored, so a theme switch can never fail
                // because of this button.
                ChangeIcon();
            }
            catch
            {
                // ignore
            }
        }

        /// <summary>Обновляет иконку кнопки под текущую тему</summary>
        private static void ChangeIcon()
        {
            InvokeInPanelRow(ribbonPanel =>
            {
                // The search walks every row panel for the button with BtnId. The return leaves
                // only the lambda for this panel, after the first matching button is updated.
                foreach (var rowPanel in ribbonPanel.Source.Items.OfType<RibbonRowPanel>())
                {
                    foreach (var item in rowPanel.Items.OfType<RibbonButton>())
                    {
                        if (item.Id != BtnId)
                            continue;
                        item.Image = GetSmallIcon();
                        item.LargeImage = GetLargeIcon();
                        return;
                    }
                }
            });
        }

        /// <summary>
        /// Set in OnStartup and read by the Idling handler.
        /// </summary>
        private UIControlledApplication _application;
        #endregion

        /// <summary>Команда для ленточной кнопки</summary>
        private class Command : ICommand
        {
            /// <summary>Система вызывает этот метод, когда регистрирует, что элемент управления элементом команды
            /// изменил свою доступность к выполнению</summary>
            public event EventHandler CanExecuteChanged;

            /// <summary>Определяет, может ли текущая команда выполняться целевым режимом</summary>
            /// <param name="parameter"><see cref="UIDocument"/></param>
            public bool CanExecute(object parameter)
            {
                // Builds a CategorySet from the current selection and defers to
                // CommandAvailability. Any exception, for example when there is no active
                // document, returns true and leaves the button enabled.
                try
                {
                    var doc = ModPlus.UiApplication.ActiveUIDocument.Document;
                    var cs = new CategorySet();
                    foreach (var category in ModPlus.UiApplication.ActiveUIDocument.Selection.GetElementIds()
                                 .Select(e => doc.GetElement(e).Category))
                        cs.Insert(category);
                    return new CommandAvailability().IsCommandAvailable(ModPlus.UiApplication, cs);
                }
                catch
                {
                    return true;
                }
            }

            /// <summary>Определяет метод, вызываемый при вызове команды</summary>
            public void Execute(object parameter)
            {
                // Runs through RenbeRiaEvent.Run and SafeExecute, and ends in the same static
                // Command.Execute that the Revit command uses.
                RenbeRiaEvent.Run(() => SafeExecute.Execute(() => mprViewIn3D.Command.Execute(ModPlus.UiApplication)));
            }
        }
    }

    /// <summary>
    /// Доступность команды
    /// </summary>
    public class CommandAvailability : IExternalCommandAvailability
    {
        /// <summary>Определяет, может ли текущая команда выполняться целевым режимом</summary>
        /// <param name="applicationData">Данные приложения</param>
        /// <param name="selectedCategories">Отображает набор категорий.</param>
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            // Availability depends only on the application data and four fixed flags. The selected
            // categories are not consulted. ModPlusConnector refers to this class and to Command
            // by full-name strings, so a rename or namespace change must be mirrored in those
            // strings.
            return DefaultButtonAvailability.IsCommandAvailable(applicationData, false, false, false, true);
        }
    }

    /// <summary>
    /// Класс подключения плагина к ModPlus
    /// </summary>
    public class ModPlusConnector : IModPlusPlugin, IRibbonSettings
    {
        /// <inheritdoc/>
        public SupportedProduct SupportedProduct => SupportedProduct.Revit;

        /// <inheritdoc/>
        public string Name => "mprViewIn3D";

        /// <inheritdoc/>
        public string AvailProductExternalVersion => "2027";

        /// <inheritdoc/>
        public string FullClassName => "mprViewIn3D.Command";

        /// <inheritdoc/>
        public string Price => "0";

        /// <inheritdoc/>
        public bool CanAddToRibbon => true;

        /// <inheritdoc/>
        public string ToolTipHelpImage => string.Empty;

        /// <inheritdoc/>
        public List<string> SubPluginsNames => new List<string>();

        /// <inheritdoc/>
        public List<string> SubHelpImages => new List<string>();

        /// <inheritdoc/>
        public List<string> SubClassNames => new List<string>();

        /// <inheritdoc/>
        public string AvailabilityClassName => "mprViewIn3D.CommandAvailability";

        /// <inheritdoc/>
        public List<string> AvailabilityClassNameForSubCommands => new List<string>();

        /// <inheritdoc/>
        public bool BuildOnlySubCommands => false;
    }
}

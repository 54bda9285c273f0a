namespace ModPlus
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using Helpers;
    using Helpers.Internal;
    using ModPlusAPI;
    using ModPlusAPI.Enums;
    using ModPlusAPI.LicenseServer;
    using Renga;
    using Services;
    using Services.Internal;

    /// <summary>
    /// Плагин ModPlus для Renga: Renga загружает его по файлу .rndesc, который пишет программа подключения.
    /// Он загружает плагины из папки ModPlus Functions\Renga (каждый - в своей папке, сборка с именем
    /// плагина) и ставит команду каждого плагина в меню ModPlus на основной панели
    /// </summary>
    public class ModPlus : IPlugin
    {
        private readonly List<ActionEventSource> _actionEventSources = new List<ActionEventSource>();
        private LevelRemovedNotifier _levelRemovedNotifier;

        static ModPlus()
        {
            StartupLogger.Begin();
        }

        /// <summary>
        /// Приложение Renga
        /// </summary>
        public static Renga.Application RengaApplication { get; private set; }

        /// <summary>
        /// Показать окно плагина немодально
        /// </summary>
        /// <param name="window">Окно</param>
        public static void ShowModeless(System.Windows.Window window) => window.ShowModeless();

        /// <summary>
        /// Папка плагинов Renga
        /// </summary>
        public static string FunctionsDirectory => Path.Combine(Constants.CurrentDirectory, "Functions", "Renga");

        /// <inheritdoc />
        public bool Initialize(string pluginFolder)
        {
            try
            {
                RengaApplication = new ApplicationClass();
                StartupLogger.Info($"Папка описания плагина: {pluginFolder}");

                // лицензии: локальный и веб сервер лицензий, если они включены
                if (Variables.IsLocalLicenseServerEnable)
                    ClientStarter.StartConnection(SupportedProduct.Renga);
                if (Variables.IsWebLicenseServerEnable)
                    WebLicenseServerClient.Instance.Start(SupportedProduct.Renga);

                var plugins = StartupLogger.Run("Загрузка плагинов", LoadPlugins);
                StartupLogger.Run("Меню", () => AddMenu(plugins));

                if (bool.TryParse(UserConfigFile.GetValue("RengaModule", "LevelRemovedNotification"), out var notify) && notify)
                {
                    _levelRemovedNotifier = new LevelRemovedNotifier();
                    _levelRemovedNotifier.Start();
                }

                StartupLogger.Finish();
                return true;
            }
            catch (Exception exception)
            {
                StartupLogger.Interrupt(exception.Message, ResultItemType.Error);
                RengaApplication?.UI.ShowMessageBox(MessageIcon.MessageIcon_Error, "ModPlus", exception.ToString());
                return false;
            }
        }

        /// <inheritdoc />
        public void Stop()
        {
            foreach (var actionEventSource in _actionEventSources)
                actionEventSource.Dispose();
            _actionEventSources.Clear();

            _levelRemovedNotifier?.Stop();
            _levelRemovedNotifier?.Dispose();
            _levelRemovedNotifier = null;

            ClientStarter.StopConnection();
            WebLicenseServerClient.Instance.Stop();
        }

        /// <summary>
        /// Загружает плагины, доступные в этой версии Renga: из каждой папки Functions\Renga\{имя}
        /// сборку {имя}.dll. Плагин, который не загрузился, пропускается с записью в журнал загрузки
        /// </summary>
        private static List<LoadedPlugin> LoadPlugins()
        {
            var plugins = new List<LoadedPlugin>();
            if (!Directory.Exists(FunctionsDirectory))
                return plugins;

            var rengaVersion = Version.Parse(VersionData.CurrentRengaVersion);
            foreach (var directory in Directory.GetDirectories(FunctionsDirectory).OrderBy(d => d, StringComparer.OrdinalIgnoreCase))
            {
                var fileName = Path.Combine(directory, Path.GetFileName(directory) + ".dll");
                if (!File.Exists(fileName))
                    continue;

                try
                {
                    var plugin = LoadPluginsHelper.GetDataFromPluginInterface(Assembly.LoadFrom(fileName), fileName);
                    if (plugin == null)
                        continue;

                    if (Version.TryParse(plugin.AvailRengaVersion, out var availVersion) && availVersion > rengaVersion)
                    {
                        StartupLogger.Info($"{plugin.Name}: доступен с Renga {plugin.AvailRengaVersion}");
                        continue;
                    }

                    plugins.Add(plugin);
                }
                catch (Exception exception)
                {
                    StartupLogger.Info($"{fileName}: {exception.GetType().Name}: {exception.Message}");
                }
            }

            return plugins;
        }

        /// <summary>
        /// Меню ModPlus на основной панели: команды плагинов, которые размещаются в корне меню, и настройки
        /// </summary>
        private void AddMenu(List<LoadedPlugin> plugins)
        {
            var ui = RengaApplication.UI;
            var menu = ui.CreateDropDownButton();
            menu.ToolTip = "ModPlus";

            // Плагины, которые сами добавляют себя в меню, и плагины вне корня меню здесь не размещаются
            foreach (var plugin in plugins.Where(p => !p.IsAddingToMenuBySelf && p.UiLocation == RengaFunctionUILocation.Root))
            {
                menu.AddAction(CreateAction(
                    Language.GetPluginLocalName(plugin.Name),
                    Language.GetPluginShortDescription(plugin.Name),
                    () => StartFunction(plugin)));
            }

            menu.AddSeparator();
            var settings = Language.GetCommonItem("settings");
            menu.AddAction(CreateAction(string.IsNullOrEmpty(settings) ? "Settings" : settings, null, () => new SettingsWindow().ShowDialog()));

            var panelExtension = ui.CreateUIPanelExtension();
            panelExtension.AddDropDownButton(menu);
            ui.AddExtensionToPrimaryPanel(panelExtension);
        }

        /// <summary>
        /// Команда меню. Ошибка при ее выполнении показывается в окне сообщения Renga
        /// </summary>
        private IAction CreateAction(string displayName, string toolTip, Action execute)
        {
            var action = RengaApplication.UI.CreateAction();
            action.DisplayName = displayName;
            action.ToolTip = string.IsNullOrEmpty(toolTip) ? displayName : toolTip;
            var actionEventSource = new ActionEventSource(action);
            actionEventSource.Triggered += (_, _) =>
            {
                try
                {
                    execute();
                }
                catch (Exception exception)
                {
                    RengaApplication.UI.ShowMessageBox(MessageIcon.MessageIcon_Error, "ModPlus", $"{displayName}: {exception.Message}");
                }
            };
            _actionEventSources.Add(actionEventSource);
            return action;
        }

        /// <summary>
        /// Запуск команды плагина: класс его сборки, реализующий <see cref="IRengaFunction"/>
        /// </summary>
        private static void StartFunction(LoadedPlugin plugin)
        {
            var functionType = LoadPluginsHelper.GetLoadableTypes(plugin.PluginAssembly)
                .First(t => t.IsClass && !t.IsAbstract && typeof(IRengaFunction).IsAssignableFrom(t));
            ((IRengaFunction)Activator.CreateInstance(functionType)).Start();
        }
    }
}

/*
 * Starts ModPlus inside Revit. OnStartup creates the ModPlus tab and panel and puts the
 * document-tabs settings button first. It then scans each subfolder of Functions\Revit in name
 * order and loads the DLL named after the folder. The first plug-in for Revit found in it gets its
 * ribbon buttons, and every entry point in it is started and kept for OnShutdown. The
 * document-tabs service needs a UIApplication, which is not available at startup, so it is created
 * on the first Idling event. A failure in one plug-in folder is logged and does not stop the
 * others.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using ModPlusAPI;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Enums;
using ModPlusAPI.Services;
using RenbeRia.Abstractions;
using RenbeRia.App;
using RenbeRia.Services.Internal;

namespace LanleTro
{
    /// <summary>
    /// Лаунчер ModPlus для Revit: задает приложение <see cref="RenbeRia.ModPlus"/>, загружает плагины из папки
    /// Functions\Revit (каждый - в своей папке, сборка с именем папки), вызывает их точки входа и добавляет
    /// кнопки их команд на панель ModPlus одноименной вкладки
    /// </summary>
    public class App : IExternalApplication
    {
        /// <summary>
        /// Имя вкладки и панели ModPlus
        /// </summary>
        public const string TabName = "ModPlus";

        /// <summary>
        /// Lazy, so the log is created only when a first error is written.
        /// </summary>
        private static readonly Lazy<LoggerService> Logger = new Lazy<LoggerService>(() => new LoggerService("RevitStartup"));
        /// <summary>
        /// Entry points are kept in the order they started, and OnShutdown visits them in the same
        /// order.
        /// </summary>
        private readonly List<IApplicationEntryPoint> _entryPoints = new List<IApplicationEntryPoint>();
        private UIControlledApplication _application;

        /// <summary>
        /// Папка плагинов Revit
        /// </summary>
        public static string FunctionsDirectory => Path.Combine(Constants.CurrentDirectory, "Functions", "Revit");

        /// <inheritdoc />
        public Result OnStartup(UIControlledApplication application)
        {
            // Set before any plug-in entry point starts.
            RenbeRia.ModPlus.UiControlledApplication = application;
            _application = application;
            // The handler unsubscribes itself, so the service is started on the first idle only.
            application.Idling += StartTabsService;
            application.CreateRibbonTab(TabName);
            var panel = application.CreateRibbonPanel(TabName, TabName);
            AddButton(panel, nameof(TabsSettingsCommand), "Document tabs", typeof(App).Assembly.Location,
                typeof(TabsSettingsCommand).FullName, null, TabName);

            // Without the folder, Revit shows only the tab and the settings button.
            if (!Directory.Exists(FunctionsDirectory))
                return Result.Succeeded;
            // The case-insensitive ordinal sort fixes the button order whatever order the file
            // system lists folders in.
            foreach (var directory in Directory.GetDirectories(FunctionsDirectory).OrderBy(d => d, StringComparer.OrdinalIgnoreCase))
            {
                // For a folder Functions\Revit\mprToposolidFloorConverter this is
                // ...\mprToposolidFloorConverter\mprToposolidFloorConverter.dll. Folders without
                // that file are skipped.
                var fileName = Path.Combine(directory, Path.GetFileName(directory) + ".dll");
                if (!File.Exists(fileName))
                    continue;
                try
                {
                    var assembly = Assembly.LoadFrom(fileName);
                    var types = GetLoadableTypes(assembly).Where(t => t.IsClass && !t.IsAbstract).ToList();
                    // Plug-in types are created one at a time until one targets Revit. A type
                    // without a parameterless constructor throws, and the catch block skips the
                    // whole folder.
                    var plugin = types.Where(t => typeof(IModPlusPlugin).IsAssignableFrom(t))
                        .Select(t => (IModPlusPlugin)Activator.CreateInstance(t))
                        .FirstOrDefault(p => p.SupportedProduct == SupportedProduct.Revit);
                    // An assembly with no Revit plug-in gets no buttons, and its entry points are
                    // not started.
                    if (plugin == null)
                        continue;
                    if (plugin.CanAddToRibbon)
                        AddButtons(panel, plugin, fileName);
                    foreach (var type in types.Where(t => typeof(IApplicationEntryPoint).IsAssignableFrom(t)))
                    {
                        var entryPoint = (IApplicationEntryPoint)Activator.CreateInstance(type);
                        // An entry point is added to the list only after its OnStartup returns.
                        // One that throws is never shut down, and the rest of that folder is
                        // skipped, while entry points already started stay in the list.
                        entryPoint.OnStartup(application);
                        _entryPoints.Add(entryPoint);
                    }
                }
                catch (Exception exception)
                {
                    Logger.Value.LogError($"{fileName}: {exception.GetType().Name}: {exception.Message}");
                }
            }

            return Result.Succeeded;
        }

        /// <inheritdoc />
        public Result OnShutdown(UIControlledApplication application)
        {
            foreach (var entryPoint in _entryPoints)
                entryPoint.OnShutdown(application);
            return Result.Succeeded;
        }

        /// <summary>
        /// Сервис вкладок документов запускается один раз, при первом простое Revit (приложение
        /// <see cref="UIApplication"/> приходит с событием); сбой запуска (WPF недоступен) пишется в журнал
        /// </summary>
        private void StartTabsService(object sender, IdlingEventArgs e)
        {
            // Unsubscribing before creating the service keeps this one-time even when creation
            // throws.
            _application.Idling -= StartTabsService;
            try
            {
                CreateTabsService((UIApplication)sender, _application);
            }
            catch (Exception exception)
            {
                Logger.Value.LogError($"{nameof(TabsService)}: {exception.GetType().Name}: {exception.Message}");
            }
        }

        private static void CreateTabsService(UIApplication uiApplication, UIControlledApplication application)
        {
            // Assigned before Initialize, so TabsSettingsCommand can reach the service. The
            // service stays assigned even if Initialize throws.
            RenbeRia.ModPlus.TabsService = new TabsService(uiApplication, application);
            RenbeRia.ModPlus.TabsService.Initialize();
            HideTabsService.Instance.Init(uiApplication);
        }

        /// <summary>
        /// Кнопка команды плагина (если она есть и строятся не только подкоманды) и кнопки подкоманд в их
        /// порядке, каждая со своим классом доступности
        /// </summary>
        private static void AddButtons(RibbonPanel panel, IModPlusPlugin plugin, string fileName)
        {
            // A plug-in without IRibbonSettings gives null here. The main button is then still
            // built, and it has no availability class.
            var settings = plugin as IRibbonSettings;
            if (!string.IsNullOrEmpty(plugin.FullClassName) && settings?.BuildOnlySubCommands != true)
            {
                AddButton(panel, plugin.Name, Language.GetPluginLocalName(plugin), fileName, plugin.FullClassName,
                    settings?.AvailabilityClassName, plugin.Name);
            }

            var order = (plugin as ISubCommandsOrder)?.SubCommandsOrder;
            // Each index is sorted by its SubCommandsOrder entry, or by i + 1 when none is given.
            // For three sub-commands with order [2, 0, 1], the buttons come out as indexes 1, 2,
            // 0.
            var indexes = Enumerable.Range(0, plugin.SubClassNames?.Count ?? 0)
                .OrderBy(i => order != null && i < order.Count ? order[i] : i + 1);
            foreach (var i in indexes)
            {
                // When SubPluginsNames is shorter than SubClassNames, the class name becomes the
                // button's internal name.
                var name = i < plugin.SubPluginsNames.Count ? plugin.SubPluginsNames[i] : plugin.SubClassNames[i];
                var availability = settings?.AvailabilityClassNameForSubCommands;
                // Sub-command local names are looked up by position counted from 1.
                AddButton(panel, name, Language.GetPluginLocalName(plugin.Name, i + 1), fileName, plugin.SubClassNames[i],
                    availability != null && i < availability.Count ? availability[i] : null, plugin.Name);
            }
        }

        private static void AddButton(
            RibbonPanel panel, string name, string localName, string fileName, string className, string availabilityClassName, string pluginName)
        {
            // The converted local name is the button caption, and the unconverted name is the
            // tooltip.
            var buttonData = new PushButtonData(name, RibbonBuilder.ConvertLName(localName), fileName, className)
            {
                ToolTip = localName
            };
            if (!string.IsNullOrEmpty(availabilityClassName))
                buttonData.AvailabilityClassName = availabilityClassName;
            buttonData.SetContextualHelp(new ContextualHelp(ContextualHelpType.Url, RibbonBuilder.GetHelpUrl(pluginName)));
            panel.AddItem(buttonData);
        }

        private static IEnumerable<Type> GetLoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // When some types fail to load, the types that did load are still used, with the
                // null slots dropped.
                return e.Types.Where(t => t != null);
            }
        }
    }
}

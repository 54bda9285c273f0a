/*
 * Starts the plugin from Revit and opens its main window modelessly, keeping a single window
 * across invocations through static state. Execute first creates the logger, registers the legacy
 * encoding provider and rewrites saved project files. Then PrivateExecute checks the license, logs
 * the environment and migrates settings. If no window is open, it builds one from a fresh
 * SimpleInjector container; otherwise it activates the existing one. The static MainWindow acts as
 * the single-instance guard: the window's Closed handler clears it and removes the ViewActivated
 * subscription that was added when the window was built.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using SimpleInjector;
using RenbeRia;
using ModPlusAPI;
using mideDor.Abstractions;
using ModPlusAPI.Windows;
using mideDor.Services;
using mideDor.Services.Logging;
using mideDor.UI.ViewModels;
using mideDor.UI.Windows;
using Message = mideDor.Messages.Errors;
using ResultService = ModPlusAPI.Services.ResultService;
using UserSettingsService = ModPlusAPI.Services.UserSettingsService;

// ReSharper disable once CheckNamespace
namespace mideDor.Commands
{
    /// <inheritdoc />
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    [SuppressMessage("ReSharper", "UnusedMember.Global")]
    public class PrintCommand : IExternalCommand
    {
        /// <summary>
        /// Taken from the window's DataContext when the window is created. IsPdfViaPrint reads it
        /// only when IsLegacy is false, and HasContext reports whether it has been set.
        /// </summary>
        private static MainContext _mainContext;
        /// <summary>
        /// Null if LogService construction throws. Every use in this class goes through ?., so
        /// logging is then skipped silently.
        /// </summary>
        public static ILogService Logger;
        
        /// <summary>
        /// Giving access to main application window from other
        /// </summary>
        public static MainWindow MainWindow { get; private set; }

        /// <summary>
        /// Replaced by CreateInjections each time a new main window is built.
        /// </summary>
        private static Container DiContainer { get; set; }
        
        /// <summary>
        /// Fixed at true, so IsPdfViaPrint returns true without touching _mainContext.
        /// </summary>
        public static bool IsLegacy => true;

        /// <inheritdoc />
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // Runs before anything else so that the later steps can log.
            InitLogger();
            Services.Impl.Common.LegacyEncodingProvider.Register();
            // Runs on every invocation, including when the window is already open.
            FixColorSettingsByProjects();
            return PrivateExecute(commandData);
        }

        private static void InitLogger()
        {
            try
            {
                Logger = new LogService("mideDor");
            }
            catch (Exception)
            {
                Logger = null;
            }
        }

        /// <summary>
        /// Reaching the configuration lookup requires _mainContext to be set, that is, a window
        /// must have been created at least once.
        /// </summary>
        public static bool IsPdfViaPrint()
        {
            if (IsLegacy)
                return true;
            return _mainContext.GeneralSettings.CurrentConfiguration.PdfOutputVia == Enum.PdfOutputVia.Printing;
        }
        
        public static bool HasContext() => _mainContext != null;

        private Result PrivateExecute(ExternalCommandData commandData)
        {
            var plugin = new ModPlusConnector();
            ModPlusAPI.Statistic.SendCommandStarting(plugin);
            try
            {
                // Execution continues only if the function is bought or the test period is on;
                // otherwise an alert is shown and Failed is returned.
                if (!ModPlusAPI.Registration.IsFunctionBought(plugin) && !ModPlusAPI.Registration.TestPeriodIsOn(plugin, out _))
                {
                    MessageBox.Show(Language.GetItem("h1"), MessageBoxIcon.Alert);
                    return Result.Failed;
                }

                Logger?.Info($"Revit: {commandData.Application.Application.VersionName} ({commandData.Application.Application.VersionBuild})", nameof(PrivateExecute));
                Logger?.Info($"Активный документ: \"{commandData.Application.ActiveUIDocument?.Document?.PathName}\"", nameof(PrivateExecute));
                Logger?.Info($"Файл настроек организации существует: {OrganizationConfigFile.Exists}", nameof(PrivateExecute));
                
                SettingsMigrationService.Migrate();

                // A null MainWindow means no window is open, because the Closed handler below
                // resets it.
                if (MainWindow == null)
                {
                    Logger?.Info("Создание главного окна плагина", nameof(PrivateExecute));
                    FormatsService.ClearCache();
                    var resultService = new ResultService();
                    var warningSuppressor = new Services.Impl.Common.WarningSuppressor(resultService);
                    // Subscribed before the container is built. The catch below removes it again,
                    // so a failed start leaves no handler attached.
                    commandData.Application.ViewActivated += ApplicationOnViewActivated;
                    try
                    {
                        CreateInjections(commandData.Application);

                        MainWindow = DiContainer.GetInstance<MainWindow>();
                        MainWindow.SetResultServiceAndWarningSuppressor(resultService, warningSuppressor);
                        // Clearing the static reference makes the next Execute build a new window.
                        // The unsubscription is queued through RenbeRiaEvent.Run rather than done
                        // directly in the handler.
                        MainWindow.Closed += (_, _) =>
                        {
                            MainWindow = null;
                            RenbeRiaEvent.Run(() =>
                            {
                                commandData.Application.ViewActivated -= ApplicationOnViewActivated;
                            });
                        };
                        // A direct cast, so a DataContext of any other type throws and lands in
                        // the catch below.
                        _mainContext = (MainContext)MainWindow.DataContext;
                        ModPlus.ShowModeless(MainWindow);
                    }
                    catch (Exception exception)
                    {
                        // The error is logged but not rethrown, so execution falls through to
                        // Result.Succeeded.
                        Logger?.Error("Ошибка при инициализации плагина", exception, nameof(PrivateExecute));
                        commandData.Application.ViewActivated -= ApplicationOnViewActivated;
                    }
                }
                else
                {
                    Logger?.Info("Главное окно плагина уже создано. Активация окна", nameof(PrivateExecute));
                    MainWindow.ActivateAndExpandContent();
                }

                return Result.Succeeded;
            }
            catch (Exception exception)
            {
                // Catches failures outside window creation, such as licensing, logging or
                // migration. It shows them to the user and reports Failed to Revit.
                Logger?.Error("Ошибка запуска плагина", exception, nameof(PrivateExecute));
                ExceptionBox.ShowInExceptionBox(exception);
                return Result.Failed;
            }
        }

        private void ApplicationOnViewActivated(object sender, Autodesk.Revit.UI.Events.ViewActivatedEventArgs e)
        {
            // The pattern match ignores events that arrive while no window exists or while its
            // DataContext is not a MainContext.
            if (MainWindow is { DataContext: MainContext context })
                context.OnViewActivated(e);
        }

        /// <summary>
        /// Types registered without a lifestyle get SimpleInjector's default transient lifestyle,
        /// so each resolution creates a new instance. UIApplication is registered as a singleton
        /// delegate, so the current session's object is what gets injected.
        /// </summary>
        private static void CreateInjections(UIApplication uiApplication)
        {
            DiContainer = new Container();
            DiContainer.Options.EnableAutoVerification = false;
            DiContainer.AddServices();
            DiContainer.Register<ModPlusConnector>(Lifestyle.Singleton);
            DiContainer.Register<MainWindow>();
            DiContainer.Register<MainContext>();
            DiContainer.Register<Services.Impl.Common.OrganizationConfiguration>();
            DiContainer.Register<Services.Impl.Printer.PrinterManager>();
            DiContainer.Register<Message>();
            DiContainer.Register<Services.Impl.Common.FileCreator>();
            DiContainer.Register<FilenameConstructor>();
            DiContainer.Register<Services.Impl.Common.WinApiManager>();
            DiContainer.Register<Services.Impl.Printer.FormatManager>();
            DiContainer.Register<Services.Impl.Common.WindowsRegistryManager, Services.Impl.Common.WindowsRegistryManager>();
            DiContainer.Register<Services.Export.PrintTask>();
            DiContainer.Register(() => new UserSettingsService(new ModPlusConnector().Name), Lifestyle.Singleton);
            DiContainer.Register(() => uiApplication, Lifestyle.Singleton);
        }

        /// <summary>
        /// Rewrites each *.dat file in the SheetExport folder under the user data directory. A file
        /// is written back only when the text changed, and read or write failures are ignored per
        /// file and for the folder as a whole.
        /// </summary>
        private static void FixColorSettingsByProjects()
        {
            try
            {
                var projectsDir = Path.Combine(Constants.UserDataDirectory, "SheetExport");
                if (!Directory.Exists(projectsDir))
                    return;
                foreach (var projectFile in Directory.GetFiles(projectsDir, "*.dat"))
                {
                    try
                    {
                        var json = File.ReadAllText(projectFile);
                        // A plain text replacement, so "ColorType":4, becomes "ColorType":5, but
                        // "ColorType": 4 with a space is not matched.
                        var jsonFix = json.Replace("\"ColorType\":4", "\"ColorType\":5");
                        if (json != jsonFix)
                        {
                            File.WriteAllText(projectFile, jsonFix);
                        }
                    }
                    catch
                    {
                        // ignore
                    }
                }
            }
            catch
            {
                // ignore
            }
        }
    }
}

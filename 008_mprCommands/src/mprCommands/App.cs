/*
 * Starts the add-in inside Revit. Startup only creates the ribbon manager and hooks Idling. Each
 * Idling call checks whether the ModPlus tab and panel exist. Once they do, it snoops the ribbon
 * commands into a cache, registers the dockable panel, adds two stacked buttons and unhooks
 * itself. Document events then carry the panel's shown state from one session of documents to the
 * next, and view activation tracks whether a family document is active and schedules an update of
 * command availability.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Media.Imaging;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI.Events;
using Autodesk.Windows;
using ModPlusAPI;
using ModPlusAPI.Enums;
using ModPlusAPI.Services;

namespace mprCommands
{
    /// <inheritdoc />
    public class App : RenbeRia.Abstractions.IApplicationEntryPoint
    {
        /// <summary>
        /// Kept so that the Idling handler can unsubscribe itself and AddRibbonButton can find the
        /// ModPlus ribbon panel.
        /// </summary>
        private static Autodesk.Revit.UI.UIControlledApplication _uiControlledApplication;
        /// <summary>
        /// Set on the first Idling call that passes the check. The document and view handlers are
        /// subscribed only after this, so they can use it.
        /// </summary>
        private static Autodesk.Revit.UI.UIApplication _uiApplication;
        /// <summary>
        /// True once the panel has been restored for the current set of open documents. It is reset
        /// when the last document closes, so the next open or create restores the panel again.
        /// </summary>
        private bool _firstDocumentOpened;

        public static LoggerService Logger { get; } = new LoggerService(ModPlusConnector.Instance);

        public static mprCommands.Services.RibbonManager RibbonManager { get; set; }

        public static mprCommands.Models.CommandsCache CommandsCache { get; set; }

        /// <summary>
        /// Updated on every view activation and cleared when no documents remain.
        /// </summary>
        public static bool IsFamilyDocumentActive { get; private set; }

        /// <inheritdoc />
        public void OnStartup(Autodesk.Revit.UI.UIControlledApplication application)
        {
            _uiControlledApplication = application;

            // Created before Idling is hooked, because the Idling handler calls SnoopAll on it.
            RibbonManager = new mprCommands.Services.RibbonManager(application.ControlledApplication.VersionNumber);
            _uiControlledApplication.Idling += UiControlledApplicationOnIdling;
        }

        /// <summary>
        /// Подключение окна после инициализации всего UI
        /// </summary>
        private void UiControlledApplicationOnIdling(object sender, IdlingEventArgs e)
        {
            // Until the sender is a UIApplication and the ModPlus tab and panel exist, nothing
            // happens. The handler stays subscribed and tries again on the next Idling.
            if (sender is Autodesk.Revit.UI.UIApplication app && HasTabAndPanel())
            {
                _uiApplication = app;
                // Runs before the cache is built, so AllCommands is read after snooping.
                RibbonManager.SnoopAll();

                CommandsCache = new mprCommands.Models.CommandsCache(
                    RibbonManager.AllCommands,
                    new UserSettingsService(ModPlusConnector.Instance.Name));

                PanelRegistration.Register(app);

                // Two handlers are attached. The first removes itself after its work is done,
                // while the second stays to track family documents and availability.
                _uiApplication.ViewActivated += ApplicationOnViewActivated;
                _uiApplication.ViewActivated += ApplicationOnViewActivatedUpdateAvailability;

                AddRibbonButton();

                // Unsubscribing makes the setup run only once; otherwise every Idling would snoop
                // again and add the buttons again.
                _uiControlledApplication.Idling -= UiControlledApplicationOnIdling;

                // Document handlers are attached only here, after _uiApplication has been set.
                app.Application.DocumentOpened += ApplicationOnDocumentOpened;
                app.Application.DocumentClosing += ApplicationOnDocumentClosing;
                app.Application.DocumentClosed += ApplicationOnDocumentClosed;
                app.Application.DocumentCreated += ApplicationOnDocumentCreated;
            }
        }

        /// <summary>
        /// Same logic as ApplicationOnDocumentOpened, so creating a new document restores the panel
        /// just as opening one does.
        /// </summary>
        private void ApplicationOnDocumentCreated(object sender, DocumentCreatedEventArgs e)
        {
            try
            {
                if (_firstDocumentOpened)
                    return;

                _firstDocumentOpened = true;
                // Отображение окна MPR
                var pane = _uiApplication.GetDockablePane(new Autodesk.Revit.UI.DockablePaneId(PanelRegistration.PanelGuid));
                // The pane is shown only if it was visible when the last document closed and is
                // hidden now.
                if (pane != null && PanelRegistration.IsShown && !pane.IsShown())
                {
                    pane.Show();
                    PanelRegistration.IsShown = pane.IsShown();
                }
            }
            catch (Exception)
            {
                // ignore
            }
        }

        private void ApplicationOnDocumentClosing(object sender, DocumentClosingEventArgs e)
        {
            try
            {
                // Records the pane's visibility before the document goes away. The open and create
                // handlers read this value to decide whether to show the pane again.
                var pane = _uiApplication.GetDockablePane(new Autodesk.Revit.UI.DockablePaneId(PanelRegistration.PanelGuid));
                if (pane != null)
                {
                    PanelRegistration.IsShown = pane.IsShown();
                }
            }
            catch (Exception)
            {
                // ignore
            }
        }

        private void ApplicationOnDocumentClosed(object sender, DocumentClosedEventArgs e)
        {
            try
            {
                // The session flags are reset only when no documents remain, but availability is
                // rescheduled on every close.
                if (_uiApplication.Application.Documents.IsEmpty)
                {
                    _firstDocumentOpened = false;
                    IsFamilyDocumentActive = false;
                }

                CommandsCache?.ScheduleAvailabilityUpdate();
            }
            catch (Exception)
            {
                // ignore
            }
        }

        private void ApplicationOnDocumentOpened(object sender, DocumentOpenedEventArgs e)
        {
            try
            {
                if (_firstDocumentOpened)
                    return;

                _firstDocumentOpened = true;
                // Отображение окна MPR
                var pane = _uiApplication.GetDockablePane(new Autodesk.Revit.UI.DockablePaneId(PanelRegistration.PanelGuid));
                // For example, if IsShown is true and the pane is hidden, it is shown and IsShown
                // is then re-read from the pane. If IsShown is false, the pane stays hidden.
                if (pane != null && PanelRegistration.IsShown && !pane.IsShown())
                {
                    pane.Show();
                    PanelRegistration.IsShown = pane.IsShown();
                }
            }
            catch (Exception)
            {
                // ignore
            }
        }

        // Включение при активации вида, т.к. при старте кнопки неактивны - нет активного вида
        private void ApplicationOnViewActivated(object sender, ViewActivatedEventArgs e) => SafeExecute.Execute(() =>
            {
                RibbonManager.LogToolTipDiagnostics("после активации вида");
                RibbonManager.RefreshKeyTips();

                // An empty value or "None" adds nothing. "Top" passes true, and any other value
                // passes false.
                var mode = new UserSettingsService(ModPlusConnector.Instance.Name).Get<string>("BuiltInMode");
                if (!string.IsNullOrEmpty(mode) && mode != "None")
                {
                    new mprCommands.Services.BuiltInRunnerService().Add(mode == "Top");
                }

                // If an earlier step throws, this line is not reached, the handler stays
                // subscribed and it runs again on the next view activation.
                _uiApplication.ViewActivated -= ApplicationOnViewActivated;
            });

        private void ApplicationOnViewActivatedUpdateAvailability(object sender, ViewActivatedEventArgs e)
        {
            try
            {
                var doc = e.Document;
                // The property pattern is false for a null document as well as for a project
                // document.
                IsFamilyDocumentActive = doc is { IsFamilyDocument: true };
                CommandsCache?.ScheduleAvailabilityUpdate();
            }
            catch (Exception exception)
            {
                // Unlike the document handlers, which swallow failures silently, this handler logs
                // them.
                Logger.Log(exception, ResultItemType.RevitApi);
            }
        }

        /// <inheritdoc />
        public void OnShutdown(Autodesk.Revit.UI.UIControlledApplication application)
        {
        }

        private bool HasTabAndPanel()
        {
            // Both the tab and the panel are matched by the name "ModPlus". If either is missing,
            // the result is false.
            var modPlusTab = ComponentManager.Ribbon.Tabs.FirstOrDefault(t => t.Name == "ModPlus");
            if (modPlusTab != null)
            {
                var modPLusPanel = modPlusTab.Panels.FirstOrDefault(p => p.Source.Name == "ModPlus");
                if (modPLusPanel != null)
                    return true;
            }

            return false;
        }

        private void AddRibbonButton()
        {
            // If there is no ModPlus panel, no buttons are added and no error is raised.
            var panel = _uiControlledApplication.GetRibbonPanels("ModPlus")
                .FirstOrDefault(p => p.Name == "ModPlus");

            if (panel != null)
            {
                // Command buttons
                var btnMainCommands = new Autodesk.Revit.UI.PushButtonData(
                    "PanelModeCommand",
                    Language.GetItem("t1"),
                    Assembly.GetExecutingAssembly().Location,
                    "mprCommands.PanelModeCommand")
                {
                    ToolTip = Language.GetItem("t2"),
                    Image = GetImage("mprCommands"),
                    LargeImage = GetLargeImage("mprCommands")
                };
                btnMainCommands.SetContextualHelp(new Autodesk.Revit.UI.ContextualHelp(Autodesk.Revit.UI.ContextualHelpType.Url, RenbeRia.App.RibbonBuilder.GetHelpUrl("mprCommands")));

                var btnSettings = new Autodesk.Revit.UI.PushButtonData(
                    "BuiltInModeCommand",
                    Language.GetItem("t3"),
                    Assembly.GetExecutingAssembly().Location,
                    "mprCommands.BuiltInModeCommand")
                {
                    ToolTip = Language.GetItem("t4"),
                    Image = GetImage("mprCommandsBuiltInMode"),
                    LargeImage = GetLargeImage("mprCommandsBuiltInMode")
                };
                // Both buttons point to the same help page.
                btnSettings.SetContextualHelp(new Autodesk.Revit.UI.ContextualHelp(Autodesk.Revit.UI.ContextualHelpType.Url, RenbeRia.App.RibbonBuilder.GetHelpUrl("mprCommands")));

                panel.AddStackedItems(btnMainCommands, btnSettings);

                RenbeRia.App.RibbonBuilder.HideTextOfSmallButtons();
            }
        }

        private static BitmapImage GetImage(string img)
        {
            // For example, "mprCommands" resolves to Resources/mprCommands_16x16.png in the
            // mprCommands_2021 assembly.
            return GetBitmapImage("pack://application:,,,/mprCommands_2021;component/Resources/" + img + "_16x16.png");
        }

        private static BitmapImage GetLargeImage(string img)
        {
            // Same path as GetImage, but with the _32x32.png suffix.
            return GetBitmapImage("pack://application:,,,/mprCommands_2021;component/Resources/" + img + "_32x32.png");
        }

        private static BitmapImage GetBitmapImage(string uri)
        {
            var image = new BitmapImage();
            // CreateOptions and UriSource take effect only when set between BeginInit and EndInit.
            // EndInit starts loading from the URI.
            image.BeginInit();
            image.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
            image.UriSource = new Uri(uri, UriKind.RelativeOrAbsolute);
            image.EndInit();
            return image;
        }
    }
}

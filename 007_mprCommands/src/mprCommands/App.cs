/*
 * Connects a Revit add-in to startup, idling, document and view events. It adds two stacked ribbon
 * buttons, builds the command cache, registers the dockable panel, and keeps panel visibility and
 * family-document state current. OnStartup only creates the RibbonManager and subscribes to
 * Idling. The first idle call that finds the target ribbon tab and panel does all the remaining
 * setup, then unsubscribes. The handlers share the static RibbonManager, CommandsCache,
 * IsFamilyDocumentActive and application references, along with the instance flag that marks the
 * first document of a session.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Media.Imaging;
using Autodesk.Revit.UI;
using ModPlusAPI;
using ModPlusAPI.Enums;
using ModPlusAPI.Services;
using mprCommands.Models;
using mprCommands.Services;
using RenbeRia.Abstractions;
using Autodesk.Windows;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI.Events;

namespace mprCommands
{
    /// <summary>
    /// Main application class
    /// </summary>
    public class App : IApplicationEntryPoint
    {
        /// <summary>
        /// Set in OnStartup. It is needed later by AddRibbonButton, and to remove the Idling
        /// handler.
        /// </summary>
        private static UIControlledApplication _uiControlledApplication;
        /// <summary>
        /// Taken from the Idling sender. The document and panel handlers depend on it, so they are
        /// attached only after it is assigned.
        /// </summary>
        private static UIApplication _uiApplication;
        /// <summary>
        /// Shared by the opened and created handlers, so only the first document of a session
        /// restores the panel; it is reset when the last document closes.
        /// </summary>
        private bool _firstDocumentOpened;

        /// <summary>
        /// Common logger
        /// </summary>
        public static LoggerService Logger { get; }
            = new LoggerService(ModPlusConnector.Instance);

        /// <summary>
        /// Менеджер ленты
        /// </summary>
        public static RibbonManager RibbonManager { get; set; }

        /// <summary>
        /// Кэш всех команд
        /// </summary>
        public static CommandsCache CommandsCache { get; set; }

        /// <summary>
        /// <see langword="true"/> when the active document is a family document
        /// (opened with <c>OpenFamily</c> or resulting from Edit Family).
        /// </summary>
        public static bool IsFamilyDocumentActive { get; private set; }

        public void OnStartup(UIControlledApplication application)
        {
            _uiControlledApplication = application;
            RibbonManager = new RibbonManager(application.ControlledApplication.VersionNumber);
            _uiControlledApplication.Idling += UiControlledApplicationOnIdling;
        }

        /// <summary>
        /// Idling fires repeatedly. Every call returns without effect until HasTabAndPanel
        /// succeeds, and the first successful call removes this handler, so the setup below runs
        /// once.
        /// </summary>
        private void UiControlledApplicationOnIdling(object sender, IdlingEventArgs e)
        {
            // Snoop here — ribbon is fully populated by ModPlus Hub at idling time
            if (sender is UIApplication uiApp && HasTabAndPanel())
            {
                _uiApplication = uiApp;
                RibbonManager.SnoopAll();
                // The cache is built before the view and document handlers are attached, because
                // those handlers call ScheduleAvailabilityUpdate on it.
                CommandsCache = new CommandsCache(
                    RibbonManager.AllCommands,
                    new UserSettingsService(ModPlusConnector.Instance.Name));
                PanelRegistration.Register(uiApp);
                _uiApplication.ViewActivated += ApplicationOnViewActivated;
                // Two handlers are attached here: the first removes itself after one activation,
                // and the second stays for the whole session.
                _uiApplication.ViewActivated += ApplicationOnViewActivatedUpdateAvailability;
                AddRibbonButton();
                _uiControlledApplication.Idling -= UiControlledApplicationOnIdling;
                uiApp.Application.DocumentOpened += ApplicationOnDocumentOpened;
                uiApp.Application.DocumentClosing += ApplicationOnDocumentClosing;
                uiApp.Application.DocumentClosed += ApplicationOnDocumentClosed;
                uiApp.Application.DocumentCreated += ApplicationOnDocumentCreated;
            }
        }

        /// <summary>
        /// Same logic as ApplicationOnDocumentOpened, so a new document and an opened one both
        /// count as the first document.
        /// </summary>
        private void ApplicationOnDocumentCreated(object sender, DocumentCreatedEventArgs e)
        {
            try
            {
                if (_firstDocumentOpened) return;
                _firstDocumentOpened = true;
                // show panel
                DockablePane panel = _uiApplication.GetDockablePane(
                    new DockablePaneId(PanelRegistration.PanelGuid));
                // The panel is shown only if it was remembered as visible and is hidden now. For
                // example, a remembered true with a hidden pane calls Show, and the flag is then
                // re-read from the pane itself.
                if (panel != null && PanelRegistration.IsShown && !panel.IsShown())
                {
                    panel.Show();
                    PanelRegistration.IsShown = panel.IsShown();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Records the panel's visibility before the document goes, so the next first document can
        /// restore it.
        /// </summary>
        private void ApplicationOnDocumentClosing(object sender, DocumentClosingEventArgs e)
        {
            try
            {
                // memory state
                DockablePane panel = _uiApplication.GetDockablePane(
                    new DockablePaneId(PanelRegistration.PanelGuid));
                if (panel != null)
                {
                    PanelRegistration.IsShown = panel.IsShown();
                }
            }
            catch (Exception)
            {
            }
        }

        private void ApplicationOnDocumentClosed(object sender, DocumentClosedEventArgs e)
        {
            try
            {
                // After the last document closes, both flags reset, so the next opened or created
                // document can show the panel again and no family state lingers.
                if (_uiApplication.Application.Documents.IsEmpty)
                {
                    _firstDocumentOpened = false;
                    IsFamilyDocumentActive = false;
                }

                // When a family document closes, Revit may silently deactivate the ribbon
                // tab without firing ViewActivated on the next project view, leaving a stale
                // document check in the cache. Force a re-evaluation so the CanShow predicate
                // picks up the new overlay state immediately.
                CommandsCache?.ScheduleAvailabilityUpdate();
            }
            catch (Exception)
            {
            }
        }

        private void ApplicationOnDocumentOpened(object sender, DocumentOpenedEventArgs e)
        {
            try
            {
                if (_firstDocumentOpened) return;
                _firstDocumentOpened = true;
                // show panel
                DockablePane panel = _uiApplication.GetDockablePane(
                    new DockablePaneId(PanelRegistration.PanelGuid));
                if (panel != null && PanelRegistration.IsShown && !panel.IsShown())
                {
                    panel.Show();
                    PanelRegistration.IsShown = panel.IsShown();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs only on the first view activation after setup, because it removes itself at the
        /// end. The removal is the last step inside the delegate, so it is reached only if the
        /// earlier steps complete.
        /// </summary>
        private void ApplicationOnViewActivated(object sender, ViewActivatedEventArgs e)
        {
            SafeExecute.Execute(() =>
            {
                RibbonManager.LogToolTipDiagnostics(@"после активации вида");
                RibbonManager.RefreshKeyTips();
                // An empty, missing or "None" setting adds nothing. "Top" passes true to Add, and
                // any other non-empty value passes false.
                string builtInMode = new UserSettingsService(ModPlusConnector.Instance.Name).Get<string>("BuiltInMode");
                if (!string.IsNullOrEmpty(builtInMode) && builtInMode != "None")
                {
                    BuiltInRunnerService brs = new BuiltInRunnerService();
                    brs.Add(builtInMode == "Top");
                }

                _uiApplication.ViewActivated -= ApplicationOnViewActivated;
            });
        }

        /// <summary>
        /// Stays subscribed and runs on every view activation.
        /// </summary>
        private void ApplicationOnViewActivatedUpdateAvailability(object sender, ViewActivatedEventArgs e)
        {
            try
            {
                Autodesk.Revit.DB.Document doc = e.Document;
                // A null document gives false, because a null-conditional bool compared with true
                // is false.
                IsFamilyDocumentActive = doc?.IsFamilyDocument == true;
                CommandsCache?.ScheduleAvailabilityUpdate();
            }
            catch (Exception ex)
            {
                Logger.Log(ex, ResultItemType.Error, @"ApplicationOnViewActivatedUpdateAvailability");
            }
        }

        public void OnShutdown(UIControlledApplication application)
        {
        }

        /// <summary>
        /// Both lookups must succeed: the tab by its Name, and a panel in it by Source.Name. Until
        /// then the Idling handler keeps waiting.
        /// </summary>
        private bool HasTabAndPanel()
        {
            RibbonTab tab = ComponentManager.Ribbon.Tabs.FirstOrDefault(t => t.Name == @"ModPlus");
            if (tab is null)
                return false;
            Autodesk.Windows.RibbonPanel panel = tab.Panels.FirstOrDefault(p => p.Source.Name == @"ModPlus");
            if (panel is null)
                return false;
            return true;
        }

        private void AddRibbonButton()
        {
            // The tab's existence was already confirmed by HasTabAndPanel. If no panel with the
            // matching name is found, no buttons are added.
            Autodesk.Revit.UI.RibbonPanel panelModPlusTools = _uiControlledApplication.GetRibbonPanels(@"ModPlus")
                .FirstOrDefault(p => p.Name == @"ModPlus");
            if (panelModPlusTools != null)
            {
                // Revit loads the class named by the fourth argument from this assembly's file
                // when the button is clicked.
                PushButtonData btnPanelMode = new PushButtonData(
                    @"PanelModeCommand",
                    ModPlusAPI.Language.GetItem(@"t1"),
                    Assembly.GetExecutingAssembly().Location,
                    @"mprCommands.PanelModeCommand")
                {
                    ToolTip = ModPlusAPI.Language.GetItem(@"t2"),
                    Image = GetImage(@"mprCommands"),
                    LargeImage = GetLargeImage(@"mprCommands")
                };
                btnPanelMode.SetContextualHelp(new ContextualHelp(ContextualHelpType.Url,
                    RenbeRia.App.RibbonBuilder.GetHelpUrl(@"mprCommands")));

                PushButtonData btnBuiltInMode = new PushButtonData(
                    @"BuiltInModeCommand",
                    ModPlusAPI.Language.GetItem(@"t3"),
                    Assembly.GetExecutingAssembly().Location,
                    @"mprCommands.BuiltInModeCommand")
                {
                    ToolTip = ModPlusAPI.Language.GetItem(@"t4"),
                    Image = GetImage(@"mprCommandsBuiltInMode"),
                    LargeImage = GetLargeImage(@"mprCommandsBuiltInMode")
                };
                btnBuiltInMode.SetContextualHelp(new ContextualHelp(ContextualHelpType.Url,
                    RenbeRia.App.RibbonBuilder.GetHelpUrl(@"mprCommands")));

                // The two buttons share one stacked slot on the panel.
                panelModPlusTools.AddStackedItems(btnPanelMode, btnBuiltInMode);
                RenbeRia.App.RibbonBuilder.HideTextOfSmallButtons();
            }
        }

        private static BitmapImage GetImage(string img)
        {
            // For example, "mprCommands" gives a pack URI ending in
            // Resources/mprCommands_16x16.png; GetLargeImage uses _32x32 instead.
            return GetBitmapImage($"pack://application:,,,/mprCommands;component/Resources/{img}_16x16.png");
        }

        private static BitmapImage GetLargeImage(string img)
        {
            return GetBitmapImage($"pack://application:,,,/mprCommands;component/Resources/{img}_32x32.png");
        }

        private static BitmapImage GetBitmapImage(string uri)
        {
            // With the dark theme, mprCommands_16x16.png becomes mprCommands_16x16_dark.png.
            // Replace changes every ".png", and these URIs contain only one.
            if (UIThemeManager.CurrentTheme == UITheme.Dark)
                uri = uri.Replace(@".png", @"_dark.png");
            BitmapImage bitmapImage = new BitmapImage();
            // UriSource and CreateOptions have to be set between BeginInit and EndInit; EndInit
            // starts loading the image.
            bitmapImage.BeginInit();
            bitmapImage.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
            bitmapImage.UriSource = new Uri(uri, UriKind.RelativeOrAbsolute);
            bitmapImage.EndInit();
            return bitmapImage;
        }
    }
}

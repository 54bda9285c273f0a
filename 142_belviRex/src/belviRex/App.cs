/*
 * Sets up the plugin's Revit integration on the first Idling event and remembers whether the
 * palette was open so it can reopen it. Startup only subscribes to Idling; the handler registers
 * the palette, hooks view and document events, then unsubscribes itself. Closing a document
 * records the palette's visibility, closing the last one resets the first-document flag, and the
 * next open or create shows the palette again if it was visible before.
 */
namespace belviRex
{
    using System;
    using Autodesk.Revit.DB.Events;
    using Autodesk.Revit.UI;
    using Autodesk.Revit.UI.Events;
    using RenbeRia.Abstractions;
    using ModPlusAPI.Services;

    /// <summary>
    /// Класс приложения для плагина
    /// </summary>
    public class App : IApplicationEntryPoint
    {
        /// <summary>
        /// Kept so the Idling handler can unsubscribe itself once setup is done.
        /// </summary>
        private static UIControlledApplication _uiControlledApplication;
        /// <summary>
        /// Null until the first Idling event assigns it; the document-closed handler and the
        /// restore logic read it.
        /// </summary>
        private static UIApplication _uiApplication;
        /// <summary>
        /// True once a document has been opened or created since startup or since the last document
        /// closed, so visibility is restored only once per such period.
        /// </summary>
        private bool _firstDocumentOpened;

        /// <summary>
        /// Логгер
        /// </summary>
        public static LoggerService Logger { get; } = new LoggerService(ModPlusConnector.Instance);

        /// <inheritdoc />
        public void OnStartup(UIControlledApplication application)
        {
            _uiControlledApplication = application;
            // Setup waits for Idling because that event's sender provides the UIApplication that
            // the later handlers need.
            _uiControlledApplication.Idling += UiControlledApplicationOnIdling;
        }

        /// <inheritdoc />
        public void OnShutdown(UIControlledApplication application)
        {
        }

        private void UiControlledApplicationOnIdling(object sender, IdlingEventArgs e)
        {
            if (!(sender is UIApplication uiApp))
                return;

            _uiApplication = uiApp;

            Logger.LogInfo("Регистрация палитры", nameof(UiControlledApplicationOnIdling));
            PaletteRegistration.Register(uiApp);

            // Регистрация событий
            uiApp.ViewActivated += ApplicationOnViewActivated;

            // Removing the handler makes palette registration and event wiring run only once per
            // session.
            _uiControlledApplication.Idling -= UiControlledApplicationOnIdling;

            uiApp.Application.DocumentOpened += ApplicationOnDocumentOpened;
            uiApp.Application.DocumentCreated += ApplicationOnDocumentCreated;
            uiApp.Application.DocumentClosing += ApplicationOnDocumentClosing;
            uiApp.Application.DocumentClosed += ApplicationOnDocumentClosed;
        }

        private void ApplicationOnViewActivated(object sender, ViewActivatedEventArgs e)
        {
            try
            {
                // The palette context may not exist yet, and any exception here is swallowed.
                PaletteRegistration.Context?.OnViewActivated();
            }
            catch (Exception)
            {
                // ignore
            }
        }

        private void ApplicationOnDocumentOpened(object sender, DocumentOpenedEventArgs e)
        {
            RestorePaletteVisibility();
        }

        private void ApplicationOnDocumentCreated(object sender, DocumentCreatedEventArgs e)
        {
            RestorePaletteVisibility();
        }

        private void ApplicationOnDocumentClosing(object sender, DocumentClosingEventArgs e)
        {
            try
            {
                // Runs for each closing document, so the value left after the last close is what
                // restoration reads.
                PaletteRegistration.IsShown = PaletteRegistration.IsVisible();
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
                // Only after the last document closes is the flag reset, so the next open or
                // create counts as the first again.
                if (_uiApplication.Application.Documents.IsEmpty)
                    _firstDocumentOpened = false;
            }
            catch (Exception)
            {
                // ignore
            }
        }

        private void RestorePaletteVisibility()
        {
            try
            {
                // Открытие проекта/семейства или создание нового проекта
                if (_firstDocumentOpened)
                    return;

                _firstDocumentOpened = true;

                // Example: palette visible when the last document closed, so IsShown is true; on
                // the next open it is hidden, so the pane is shown.
                if (!PaletteRegistration.IsShown || PaletteRegistration.IsVisible())
                    return;

                var paletteId = new DockablePaneId(PaletteRegistration.PaletteGuid);
                var pane = _uiApplication.GetDockablePane(paletteId);
                pane?.Show();
                // Re-reads the real visibility instead of assuming the Show call succeeded.
                PaletteRegistration.IsShown = PaletteRegistration.IsVisible();
            }
            catch (Exception)
            {
                // ignore
            }
        }
    }
}

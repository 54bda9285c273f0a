/*
 * Registers the dockable panel once Revit first goes idle, then restores the panel's visibility
 * when the first document of a session is opened or created. OnStartup only subscribes to Idling.
 * The first Idling call whose sender is a UIApplication stores that application, registers the
 * pane, unsubscribes itself and hooks the four document events. The _firstDocumentOpened flag
 * limits the restore to the first document and is reset once the last document closes.
 * PanelRegistration.IsShown carries the remembered visibility: DocumentClosing records it, and
 * DocumentOpened and DocumentCreated act on it.
 */
namespace mprFilterSelection
{
    using System;
    using RenbeRia.Abstractions;
    using ModPlusAPI.Windows;
    using Autodesk.Revit.UI;
    using Autodesk.Revit.UI.Events;

    /// <summary>
    /// Application entry point
    /// </summary>
    public class App : IApplicationEntryPoint
    {
        /// <summary>
        /// Kept static so the Idling handler can remove itself from the same application object
        /// that OnStartup subscribed to.
        /// </summary>
        private static UIControlledApplication _uiControlledApplication;
        /// <summary>
        /// Set in the Idling handler before any document event is subscribed, so the document
        /// handlers always see it assigned.
        /// </summary>
        private static UIApplication _uiApplication;
        /// <summary>
        /// True from the first opened or created document until DocumentClosed finds no documents
        /// left.
        /// </summary>
        private bool _firstDocumentOpened;

        /// <inheritdoc />
        public void OnStartup(UIControlledApplication application)
        {
            _uiControlledApplication = application;
            _uiControlledApplication.Idling += UiControlledApplicationOnIdling;
        }

        /// <inheritdoc />
        public void OnShutdown(UIControlledApplication application)
        {
        }

        private void UiControlledApplicationOnIdling(object sender, IdlingEventArgs e)
        {
            // A UIApplication is required here because pane registration and GetDockablePane live
            // on it, not on the controlled application.
            if (sender is UIApplication uiApplication)
            {
                _uiApplication = uiApplication;
                PanelRegistration.Register(uiApplication);

                // Unsubscribing makes registration and event hooking happen once; staying
                // subscribed would add another set of document handlers on every idle tick.
                _uiControlledApplication.Idling -= UiControlledApplicationOnIdling;

                uiApplication.Application.DocumentOpened += ApplicationOnDocumentOpened;
                uiApplication.Application.DocumentClosing += ApplicationOnDocumentClosing;
                uiApplication.Application.DocumentClosed += ApplicationOnDocumentClosed;
                uiApplication.Application.DocumentCreated += ApplicationOnDocumentCreated;
            }
        }

        private void ApplicationOnDocumentCreated(object sender, Autodesk.Revit.DB.Events.DocumentCreatedEventArgs e)
        {
            try
            {
                if (_firstDocumentOpened)
                    return;

                _firstDocumentOpened = true;
                // The pane is shown only if it was open when a document last closed and it is not
                // already visible; IsShown is then set to the state Revit actually reports.
                var dockablePane = _uiApplication.GetDockablePane(new DockablePaneId(PanelRegistration.PanelGuid));
                if (dockablePane != null && PanelRegistration.IsShown && !dockablePane.IsShown())
                {
                    dockablePane.Show();
                    PanelRegistration.IsShown = dockablePane.IsShown();
                }
            }
            catch (Exception exception)
            {
                // Cancellation and out-of-memory return early, and every other exception also ends
                // the handler silently, so a failed restore never reaches Revit.
                if (exception is OperationCanceledException ||
                    exception is OutOfMemoryException)
                {
                    return;
                }

                // ignore
            }
        }

        private void ApplicationOnDocumentClosing(object sender, Autodesk.Revit.DB.Events.DocumentClosingEventArgs e)
        {
            try
            {
                // Records visibility before any document closes, so the next first document can
                // reopen the pane as the user left it.
                var dockablePane = _uiApplication.GetDockablePane(new DockablePaneId(PanelRegistration.PanelGuid));
                if (dockablePane != null)
                {
                    PanelRegistration.IsShown = dockablePane.IsShown();
                }
            }
            catch (Exception exception)
            {
                if (exception is OperationCanceledException ||
                    exception is OutOfMemoryException)
                {
                    return;
                }

                // ignore
            }
        }

        private void ApplicationOnDocumentClosed(object sender, Autodesk.Revit.DB.Events.DocumentClosedEventArgs e)
        {
            try
            {
                // For example, open A and then B: the flag is set by A and B is skipped. Closing A
                // leaves B, so the flag stays true. Closing B empties the list and clears the
                // flag, so the next open restores the pane again.
                if (_uiApplication.Application.Documents.IsEmpty)
                    _firstDocumentOpened = false;
            }
            catch (Exception exception)
            {
                if (exception is OperationCanceledException ||
                    exception is OutOfMemoryException)
                {
                    return;
                }

                // ignore
            }
        }

        private void ApplicationOnDocumentOpened(object sender, Autodesk.Revit.DB.Events.DocumentOpenedEventArgs e)
        {
            try
            {
                if (_firstDocumentOpened)
                    return;

                _firstDocumentOpened = true;
                // Same restore as for created documents: show only when remembered as shown and
                // currently hidden, then record the real state.
                var dockablePane = _uiApplication.GetDockablePane(new DockablePaneId(PanelRegistration.PanelGuid));
                if (dockablePane != null && PanelRegistration.IsShown && !dockablePane.IsShown())
                {
                    dockablePane.Show();
                    PanelRegistration.IsShown = dockablePane.IsShown();
                }
            }
            catch (Exception exception)
            {
                // Both branches end the handler without rethrowing.
                if (exception is OperationCanceledException ||
                    exception is OutOfMemoryException)
                {
                    return;
                }

                // ignore
            }
        }
    }
}

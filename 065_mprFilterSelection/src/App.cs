/*
 * Defers dock-pane registration to the first Idling event, because only that event's sender
 * supplies a UIApplication. It then unsubscribes and listens to document opened, created, closing
 * and closed events. The _firstDocumentOpened flag makes pane restoration run once per run of open
 * documents. The first opened or created document shows the pane if PanelRegistration.IsShown says
 * it was visible. Closing records the pane's current visibility, and Closed clears the flag once
 * no documents remain. Every document handler swallows its exceptions.
 */
using System;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using RenbeRia.Abstractions;
using DockablePaneId = Autodesk.Revit.UI.DockablePaneId;

namespace mprFilterSelection
{
    /// <inheritdoc />
    public class App : IApplicationEntryPoint
    {
        /// <summary>
        /// Static so the Idling handler and the document handlers share the same application
        /// references; the document handlers dereference _uiApplication with ! because they are
        /// subscribed only after it is set.
        /// </summary>
        private static UIControlledApplication? _uiControlledApplication;
        private static UIApplication? _uiApplication;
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
        
        /// <summary>
        /// Removing the handler after the first pass makes registration and the four event
        /// subscriptions happen once; without it, every Idling tick would register again and add
        /// duplicate document handlers.
        /// </summary>
        private void UiControlledApplicationOnIdling(object sender, IdlingEventArgs e)
        {
            if (sender is UIApplication uiApplication)
            {
                _uiApplication = uiApplication;
                PanelRegistration.Register(uiApplication);
                _uiControlledApplication!.Idling -= UiControlledApplicationOnIdling;
                
                uiApplication.Application.DocumentOpened += ApplicationOnDocumentOpened;
                uiApplication.Application.DocumentClosing += ApplicationOnDocumentClosing;
                uiApplication.Application.DocumentClosed += ApplicationOnDocumentClosed;
                uiApplication.Application.DocumentCreated += ApplicationOnDocumentCreated;
            }
        }

        private void ApplicationOnDocumentCreated(object sender, DocumentCreatedEventArgs e)
        {
            try
            {
                // Only the first document after an empty session restores the pane; later opens
                // leave whatever pane state the user has now.
                if (_firstDocumentOpened)
                    return;

                _firstDocumentOpened = true;

                var paneId = new DockablePaneId(PanelRegistration.PanelGuid);
                var panel = _uiApplication!.GetDockablePane(paneId);
                // The pane is shown only when it was remembered as visible and is currently
                // hidden; IsShown is then read back from the pane so it holds the real outcome.
                if (panel != null && PanelRegistration.IsShown && !panel.IsShown())
                {
                    panel.Show();
                    PanelRegistration.IsShown = panel.IsShown();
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
                var paneId = new DockablePaneId(PanelRegistration.PanelGuid);
                var panel = _uiApplication!.GetDockablePane(paneId);
                if (panel != null)
                {
                    // Saves visibility before the document goes away, so the next first open or
                    // create can restore it.
                    PanelRegistration.IsShown = panel.IsShown();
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
                // The flag is reset only after the last document closes, so the next open or
                // create restores the pane again.
                if (_uiApplication!.Application.Documents.IsEmpty)
                    _firstDocumentOpened = false;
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

                var paneId = new DockablePaneId(PanelRegistration.PanelGuid);
                var panel = _uiApplication!.GetDockablePane(paneId);
                if (panel != null && PanelRegistration.IsShown && !panel.IsShown())
                {
                    panel.Show();
                    PanelRegistration.IsShown = panel.IsShown();
                }
            }
            catch (Exception)
            {
                // ignore
            }
        }
    }
}

/*
 * Runs a Revit external command that keeps a single main window open at a time. If that window is
 * already open, the command only activates it. Execute builds the window and its context, gathers
 * the preselected views and creates a reopen external event. ShowModal shows the window; if
 * ReopenAfterAction was set, it waits two Idling passes and then raises the event.
 * ReopenWindowHandler then calls ShowModal again inside an API context. The static _mainWindow
 * field is shared state, and every step stops if it no longer points at the same window.
 */
using System;
using System.Linq;
using ModPlusStyle.Controls;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using ModPlusAPI.Windows;
using RenbeRia;
using ModPlusAPI;

namespace drasaTro
{
    /// <summary>
    /// Основная команда плагина
    /// </summary>
    [Regeneration(RegenerationOption.Manual)]
    [Transaction(TransactionMode.Manual)]
    public class Command : IExternalCommand
    {
        /// <summary>
        /// Null when no window is open; the Closed handler clears it so the next run builds a new
        /// window.
        /// </summary>
        private static MainWindow _mainWindow;

        /// <inheritdoc />
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            try
            {
                Statistic.SendCommandStarting(ModPlusConnector.Instance);
                if (_mainWindow == null)
                {
                    _mainWindow = new MainWindow();

                    var context = new MainContext(commandData.Application, _mainWindow);
                    _mainWindow.DataContext = context;

                    // Only selected elements that are views are kept, and they are captured now,
                    // before rendering. For example, two views and a wall selected yield two ids.
                    var preSelected = commandData.Application.ActiveUIDocument.Selection
                        .GetElementIds().Where(id => commandData.Application.ActiveUIDocument.Document.GetElement(id) is View)
                        .ToList();

                    var reopenHandler = new ReopenWindowHandler(
                        _mainWindow, commandData.Application.ActiveUIDocument.Document);
                    var reopenEvent = Autodesk.Revit.UI.ExternalEvent.Create(reopenHandler);
                    reopenHandler.Event = reopenEvent;

                    // The handler unsubscribes itself, so data is read once, after the first
                    // render, and not on later reopens.
                    void mainWindow_ContentRendered(object sender, EventArgs args)
                    {
                        ((MainWindow)sender).ContentRendered -= mainWindow_ContentRendered;
                        context.ReadData(preSelected);
                    }

                    _mainWindow.ContentRendered += mainWindow_ContentRendered;
                    // Clearing the static field here makes the identity checks in ShowModal and
                    // the handler cancel any pending reopen.
                    _mainWindow.Closed += (a, b) =>
                    {
                        reopenEvent.Dispose();
                        context.SaveSettings();
                        _mainWindow = null;
                    };
                    ShowModal(commandData.Application, _mainWindow, reopenEvent);
                }
                else
                {
                    _mainWindow.Activate();
                }

                return Result.Succeeded;
            }
            catch (Exception exception)
            {
                ExceptionBox.ShowInExceptionBox(exception);
                return Result.Failed;
            }
        }

        /// <summary>
        /// Показать модально основное окно с возможностью переоткрытия после выполнения действия
        /// </summary>
        /// <param name="application"></param>
        /// <param name="window"></param>
        /// <param name="reopenEvent"></param>
        private static void ShowModal(
            UIApplication application, 
            MainWindow window,
            Autodesk.Revit.UI.ExternalEvent reopenEvent)
        {
            // Reset before each showing, so only an action during this showing requests a reopen.
            window.ReopenAfterAction = false;
            ModPlus.ShowModal(window);

            // Also returns when the static field is null or now holds another window.
            if (!window.ReopenAfterAction || _mainWindow != window)
                return;

            var document = application.ActiveUIDocument?.Document;
            // The first Idling pass only asks Revit to raise Idling again without delay; the
            // second pass does the work.
            var waitForNextIdle = true;
            void onIdling(object sender, IdlingEventArgs args)
            {
                if (!window.ReopenAfterAction || _mainWindow != window)
                    return;

                if (waitForNextIdle)
                {
                    waitForNextIdle = false;
                            
                    // In the Idling event handler we can raise the event 
                    args.SetRaiseWithoutDelay();
                }
                else
                {
                    try
                    {
                        // Closes instead of reopening if the document is gone or another document
                        // became active.
                        if (document == null || !document.IsValidObject || !document.Equals(application.ActiveUIDocument?.Document))
                        {
                            window.Close();
                            return;
                        }

                        // Both handlers are removed before raising, so the next ShowModal call
                        // attaches fresh ones without doubling them.
                        application.Idling -= onIdling;
                        window.Closed -= window_Closed;

                        var result = reopenEvent.Raise();

                        // Accepted and Pending both mean the request is queued. Any other result
                        // throws, and the catch below closes the window.
                        if (result != ExternalEventRequest.Accepted && result != ExternalEventRequest.Pending)
                            throw new InvalidOperationException($"Unable to reopen NorleRen: {result}.");
                    }
                    catch (Exception exception)
                    {
                        window.Close();

                        ExceptionBox.ShowInExceptionBox(exception);
                    }
                }
            }

            // Removes both subscriptions if the window closes while still waiting on Idling.
            void window_Closed(object o, EventArgs eventArgs)
            {
                application.Idling -= onIdling;
                window.Closed -= window_Closed;
            }
            window.Closed += window_Closed;
            application.Idling += onIdling;
        }

        /// <summary>
        /// Handler for event supporting reopen of the NorleRen after some mast-perform change
        /// </summary>
        private sealed class ReopenWindowHandler : Autodesk.Revit.UI.IExternalEventHandler
        {
            private readonly MainWindow _window;
            private readonly Document _document;

            internal ReopenWindowHandler(MainWindow window, Document document)
            {
                _window = window;
                _document = document;
            }

            /// <summary>
            /// Set right after the event is created, because creating the event needs the handler
            /// first. Later reopens raise this same event.
            /// </summary>
            internal Autodesk.Revit.UI.ExternalEvent Event { get; set; }

            public void Execute(UIApplication application)
            {
                // Skips the reopen if the field was cleared or replaced after the request was
                // queued.
                if (_mainWindow != _window)
                    return;

                try
                {
                    if (!_document.IsValidObject || !_document.Equals(application.ActiveUIDocument?.Document))
                    {
                        _window.Close();
                        return;
                    }

                    // Shows the window again from the API context, which can chain further
                    // reopens.
                    ShowModal(application, _window, Event);
                }
                catch (Exception exception)
                {
                    _window.Close();
                    ExceptionBox.ShowInExceptionBox(exception);
                }
            }

            public string GetName() => "Reopen NorleRen";
        }
    }
}

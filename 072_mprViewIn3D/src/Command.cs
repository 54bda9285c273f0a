/*
 * Runs the 3D section box tool: it reports the start, builds a SectionBox model and, when elements
 * were already selected in the UI, builds the box around them at once. A single modeless window is
 * kept in a static field. A second run activates that window instead of opening another. Closing
 * the window disposes its view model and clears the field, so the next run builds a fresh window.
 */
using System;
using System.Windows;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using mprViewIn3D.Model;
using mprViewIn3D.Services;
using RenbeRia;
using ModPlusAPI;
using ModPlusAPI.Windows;
using mprViewIn3D.View;
using mprViewIn3D.ViewModel;

namespace mprViewIn3D
{
    /// <inheritdoc />
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class Command : IExternalCommand
    {
        /// <summary>Основное окно</summary>
        private static SectionBoxView _mainWindow;

        /// <inheritdoc />
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // The Revit entry point turns an exception from the shared static Execute into an
            // error box and Result.Failed instead of letting it reach Revit.
            try
            {
                // The ribbon button's handler in ModPlus.cs calls this same static overload. Its
                // body must therefore work from the UIApplication alone, without the message or
                // ElementSet arguments.
                Execute(commandData.Application);
                return Result.Succeeded;
            }
            catch (Exception exception)
            {
                ExceptionBox.Show(exception);
                return Result.Failed;
            }
        }

        /// <summary>Запускает выполнение команды</summary>
        /// <param name="uiApplication"></param>
        public static void Execute(UIApplication uiApplication)
        {
            Statistic.SendCommandStarting(new ModPlusConnector());
            var sectionBox = new SectionBox();
            var selectionService = new ElementSelectionService();

            #region Проверка предварительно выбранных

            // Если перед запуском что-то уже выделено (IsUiSelectionEmpty),
            // то пытаемся использовать этот выбор как стартовые элементы.
            if (!ElementSelectionService.IsUiSelectionEmpty())
            {
                // isModelElement = true, isManualMode = false
                selectionService.GetElements(true, false);

                // если нашли хоть один валидный элемент -- сразу создаём секущий бокс
                if (!selectionService.IsSelectionEmpty())
                {
                    // The box is built from every valid pre-selected element, with OrientElement
                    // giving its orientation. It is built only when the service found at least one
                    // element.
                    sectionBox.CreateSectionBox(selectionService.SelectedElements, selectionService.OrientElement);
                }
            }

            #endregion

            // The field is non-null exactly while a window is open, which keeps a single window
            // per Revit session.
            if (_mainWindow == null)
            {
                _mainWindow = new SectionBoxView();
                _mainWindow.DataContext = new SectionBoxViewModel(_mainWindow, sectionBox, uiApplication);

                // The handler disposes the view model first, which removes its Revit and model
                // subscriptions, and then clears the field. Without the reset, the next run would
                // try to activate a window that is already closed.
                _mainWindow.Closed += (_, _) =>
                {
                    if (_mainWindow.DataContext is IDisposable disposable)
                        disposable.Dispose();
                    _mainWindow = null;
                };
                // Modeless display keeps Revit usable while the window stays open.
                ModPlus.ShowModeless(_mainWindow);
            }
            else
            {
                _mainWindow.ActivateAndExpandContent();
            }
        }
    }
}

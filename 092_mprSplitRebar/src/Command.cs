/*
 * Revit command that splits rebars. A modal window bound to MainContext sets the splitting and
 * joining methods and the way the bars are chosen. GetRebars then collects the bars, and
 * SplitRebarService, built from the same context, splits them. UserConfigFileUtils keeps the
 * plugin settings in one static instance shared by every run. Only Revit's cancellation maps to
 * Cancelled; any other exception is shown and reported as Failed.
 */
namespace mprSplitRebar
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.Attributes;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Structure;
    using Autodesk.Revit.UI;
    using Autodesk.Revit.UI.Selection;
    using Contexts;
    using Enums;
    using ModPlusAPI;
    using ModPlusAPI.Windows;
    using RenbeRia;
    using Services;
    using Views;

    /// <summary>
    /// Разрезка арматуры
    /// </summary>
    [Regeneration(RegenerationOption.Manual)]
    [Transaction(TransactionMode.Manual)]
    public class Command : IExternalCommand
    {
        /// <summary>
        /// Настройки плагина (способы разрезки и соединения)
        /// </summary>
        public static UserConfigFileUtils UserConfigFileUtils { get; } = new UserConfigFileUtils(ModPlusConnector.Instance);

        /// <inheritdoc />
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            try
            {
                // Sent inside the try, so a failure while sending statistics also reaches the
                // exception box.
                Statistic.SendCommandStarting(ModPlusConnector.Instance);

                // The window sets the methods and how the rebars are chosen; they are chosen after it closes.
                var context = new MainContext(commandData.Application);
                var window = new MainWindow { DataContext = context };
                // Anything but a confirmed close ends the command before any picking.
                if (ModPlus.ShowModal(window) != true)
                    return Result.Cancelled;

                var rebars = GetRebars(commandData.Application.ActiveUIDocument, window.RebarSelectionVariant);
                // With no bars found, for example a host that has none, the service is never
                // created and the command still returns Succeeded.
                if (rebars.Any())
                    new SplitRebarService(context).Split(rebars);
                return Result.Succeeded;
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                return Result.Cancelled;
            }
            catch (Exception exception)
            {
                ExceptionBox.Show(exception);
                return Result.Failed;
            }
        }

        /// <summary>
        /// Стержни для разрезки: выбранные в модели, все в текущем виде или все в выбранной основе
        /// </summary>
        /// <param name="uiDocument">Текущий документ</param>
        /// <param name="selectionVariant">Вариант выбора</param>
        public static List<Rebar> GetRebars(UIDocument uiDocument, RebarSelectionVariant selectionVariant)
        {
            var doc = uiDocument.Document;
            switch (selectionVariant)
            {
                case RebarSelectionVariant.InView:
                    return new FilteredElementCollector(doc, uiDocument.ActiveView.Id).OfClass(typeof(Rebar)).Cast<Rebar>().ToList();
                case RebarSelectionVariant.InHost:
                    // The host pick accepts any element; every rebar in the document whose host id
                    // equals it is returned, which gives an empty list if it hosts none.
                    var hostId = uiDocument.Selection.PickObject(ObjectType.Element, Language.GetItem("h2")).ElementId;
                    return new FilteredElementCollector(doc).OfClass(typeof(Rebar)).Cast<Rebar>().Where(r => r.GetHostId() == hostId).ToList();
                default:
                    // Multi-pick limited to rebars by RebarSelectionFilter, so every picked
                    // reference resolves to a Rebar for the cast.
                    return uiDocument.Selection.PickObjects(ObjectType.Element, new RebarSelectionFilter(), Language.GetItem("h1"))
                        .Select(r => (Rebar)doc.GetElement(r)).ToList();
            }
        }

        /// <summary>
        /// Accepts rebars as whole elements only; references such as faces or edges are never
        /// accepted.
        /// </summary>
        private class RebarSelectionFilter : ISelectionFilter
        {
            public bool AllowElement(Element elem) => elem is Rebar;

            public bool AllowReference(Reference reference, XYZ position) => false;
        }
    }
}

/*
 * Runs the interactive dimension command inside one document lock and one transaction, which is
 * committed after the chosen loop returns. An Arc tool goes to the arc loop and every other tool
 * value goes to the line loop. Each pass of a loop builds a new jig, whose base constructor
 * prompts for the start geometry, and then drags it. When the drag found at least two intersection
 * points, the DimensionService shared across passes writes the dimensions and the count is
 * reported. A loop ends on Esc, on a cancelled start prompt, or on an empty Enter or right-click.
 */
namespace mpDimByLine.Handlers
{
    using Autodesk.AutoCAD.ApplicationServices.Core;
    using Autodesk.AutoCAD.EditorInput;
    using Autodesk.AutoCAD.Geometry;
    using Configurations;
    using Jig;
    using ModPlusAPI;
    using Services;
    using Utils;

    /// <summary>
    /// Обработчик команды создания размеров
    /// </summary>
    public class CreateDimensionHandler
    {
        /// <summary>Запуск обработчика</summary>
        public void Execute(Configuration configuration)
        {
            var document = Application.DocumentManager.MdiActiveDocument;
            using (document.LockDocument())
            {
                using (var transaction = document.TransactionManager.StartTransaction())
                {
                    switch (configuration.DimensionTool)
                    {
                        case DimensionTool.Arc:
                            ExecuteArc(configuration);
                            break;
                        default:
                            ExecuteLine(configuration);
                            break;
                    }

                    // Reached only when the loop returns normally. If an exception escapes, the
                    // transaction is disposed without a commit and its changes are rolled back.
                    transaction.Commit();
                }
            }
        }

        /// <summary>Запуск команды для прямой</summary>
        private void ExecuteLine(Configuration configuration)
        {
            // Reset once per command, before the first jig searches for intersections.
            EntityUtils.ResetCache();

            var ed = Application.DocumentManager.MdiActiveDocument.Editor;
            // One service instance serves every jig in this loop and the location jig, so its
            // preview flag and accumulated state persist across passes.
            var dimensionService = new DimensionService(configuration);

            while (true)
            {
                // Jig
                LineIntersectionJig jig = new LineIntersectionJig(dimensionService, configuration);

                // The constructor has already prompted for the start point. A cancelled or empty
                // answer there ends the command before any drag.
                if (jig.IsCanceledByUser)
                {
                    return;
                }

                // Sampler turns every non-OK point status, including an empty Enter, into Cancel.
                // The check below therefore uses LastStatus to tell Enter (None) apart from Esc.
                var res = ed.Drag(jig);

                // Text click add dimension also
                if (res.Status == PromptStatus.OK ||
                    (res.Status == PromptStatus.Cancel && jig.LastStatus == PromptStatus.None))
                {
                    // A single point has no span to dimension, so fewer than two points writes
                    // nothing.
                    if (jig.IntersectionPoints.Count > 1)
                    {
                        if (configuration.ChoseDimensionsDirectionManually)
                        {
                            // Preview is forced on while the location jig runs, and the previous
                            // setting is restored afterwards whether or not a point was picked.
                            var showPreview = dimensionService.ShowPreviewDimensions;
                            dimensionService.ShowPreviewDimensions = true;
                            DimLocationJig locationJig = new DimLocationJig(dimensionService, jig.IntersectionPoints, configuration.GroupDimensions);
                            if (ed.Drag(locationJig).Status == PromptStatus.OK)
                            {
                                // The point is copied only on an OK drag. Otherwise DimLinePoint
                                // keeps its value, which is null for a freshly built jig.
                                jig.DimLinePoint = locationJig.DimLinePointValue;
                            }

                            dimensionService.ShowPreviewDimensions = showPreview;
                        }

                        dimensionService.ApplyDimensionsToDocument(out var resultsCount);
                        ed.WriteMessage($"\n {Language.GetItem("msg3")} {resultsCount}");
                    }

                    jig.AcceptCurrentPoint();

                    // Right click key inpit "enter"
                    if (jig.LastStatus == PromptStatus.None)
                    {
                        // Exit
                        return;
                    }
                }
                else
                {
                    // Exit
                    return;
                }
            }
        }

        /// <summary>Запуск команды для дуги</summary>
        private void ExecuteArc(Configuration configuration)
        {
            // Mirrors the line loop but has no manual placement step.
            EntityUtils.ResetCache();

            var ed = Application.DocumentManager.MdiActiveDocument.Editor;
            var dimensionService = new DimensionService(configuration);

            while (true)
            {
                ArcIntersectionJig jig = new ArcIntersectionJig(dimensionService, configuration);

                if (jig.IsCanceledByUser)
                {
                    return;
                }

                var res = ed.Drag(jig);

                // Text click add dimension also
                if (res.Status == PromptStatus.OK ||
                    (res.Status == PromptStatus.Cancel && jig.LastStatus == PromptStatus.None))
                {
                    if (jig.IntersectionPoints.Count > 1)
                    {
                        // Written whenever the arc drag ends with at least two points on it, and
                        // then the loop starts a new arc unless the input was Enter.
                        dimensionService.ApplyDimensionsToDocument(out var resultsCount);
                        ed.WriteMessage($"\n {Language.GetItem("msg3")} {resultsCount}");
                    }

                    // Правый клик key inpit "enter"
                    if (jig.LastStatus == PromptStatus.None)
                    {
                        // Exit
                        return;
                    }
                }
                else
                {
                    // Нажали ESC - Exit
                    return;
                }
            }
        }
    }
}

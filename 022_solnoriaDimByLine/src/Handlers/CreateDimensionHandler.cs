/*
 * Runs one interactive dimensioning command on the active drawing: it locks the document, opens a
 * transaction, loops the line or arc picking mode until the user stops, and commits at the end.
 * Each loop pass builds a fresh jig, whose constructor prompts for the start geometry, and then
 * drags it. When at least two intersections were found, the shared DimensionService writes
 * dimensions and their count is reported. The line mode can add a second drag that places the
 * dimension line.
 */
using HostMgd.ApplicationServices;
using HostMgd.EditorInput;
using Teigha.Geometry;
using solnoriaDimByLine.Configurations;
using solnoriaDimByLine.Jig;
using solnoriaDimByLine.Services;
using solnoriaDimByLine.Utils;
using ModPlusAPI;

namespace solnoriaDimByLine.Handlers;

/// <summary>
/// Обработчик, запускающий выбор точек и создание размеров
/// </summary>
public class CreateDimensionHandler
{
    /// <summary>
    /// Инициализация команды
    /// </summary>
    public void Execute(Configuration configuration)
    {
        var doc = Application.DocumentManager.MdiActiveDocument;

        using (doc.LockDocument())
        {
            using (var tr = doc.TransactionManager.StartTransaction())
            {
                // Any tool other than Arc, including unknown values, falls to the line mode.
                switch (configuration.DimensionTool)
                {
                    default:
                        ExecuteLine(configuration);
                        break;
                    case DimensionTool.Arc:
                        ExecuteArc(configuration);
                        break;
                }

                // Commit runs once after the loop, so dimensions from every pass share this
                // transaction.
                tr.Commit();
            }
        }
    }

    private void ExecuteLine(Configuration configuration)
    {
        // Called once per run, before any jig searches intersections.
        EntityUtils.ResetCache();
        var ed = Application.DocumentManager.MdiActiveDocument.Editor;
        var dimensionService = new DimensionService(configuration);

        while (true)
        {
            var jig = new LineIntersectionJig(dimensionService, configuration);
            // The jig constructor has already prompted, so a refused start point ends the command.
            if (jig.IsCanceledByUser) break;

            var dragResult = ed.Drag(jig);

            // A cancelled drag still counts when the last acquired point reported None, so that
            // pass's intersections are applied before the loop ends.
            if (dragResult.Status == PromptStatus.OK ||
                (dragResult.Status == PromptStatus.Cancel && jig.LastStatus == PromptStatus.None))
            {
                // Fewer than two points give nothing to measure between.
                if (jig.IntersectionPoints.Count > 1)
                {
                    if (configuration.ChoseDimensionsDirectionManually)
                    {
                        // Preview is forced on only for the location drag and restored afterwards,
                        // so the setting is unchanged for the next pass.
                        var oldShowPreviewDimensions = dimensionService.ShowPreviewDimensions;
                        dimensionService.ShowPreviewDimensions = true;

                        var jigLocation = new DimLocationJig(dimensionService, jig.IntersectionPoints, configuration.GroupDimensions);
                        if (ed.Drag(jigLocation).Status == PromptStatus.OK)
                        {
                            jig.DimLinePoint = jigLocation.DimLinePointValue;
                        }

                        dimensionService.ShowPreviewDimensions = oldShowPreviewDimensions;
                    }

                    dimensionService.ApplyDimensionsToDocument(out var dimensionsCount);

                    ed.WriteMessage($"\n {Language.GetItem("msg3")} {dimensionsCount}");
                }

                jig.AcceptCurrentPoint();
                // None ends the command; any other status starts a new pass with a new start point
                // prompt.
                if (jig.LastStatus == PromptStatus.None)
                    break;
            }
            else
                break;
        }
    }

    private void ExecuteArc(Configuration configuration)
    {
        EntityUtils.ResetCache();
        var ed = Application.DocumentManager.MdiActiveDocument.Editor;
        var dimensionService = new DimensionService(configuration);

        while (true)
        {
            var jig = new ArcIntersectionJig(dimensionService, configuration);
            if (jig.IsCanceledByUser) break;

            var dragResult = ed.Drag(jig);

            if (dragResult.Status == PromptStatus.OK ||
                (dragResult.Status == PromptStatus.Cancel && jig.LastStatus == PromptStatus.None))
            {
                if (jig.IntersectionPoints.Count > 1)
                {
                    dimensionService.ApplyDimensionsToDocument(out var dimensionsCount);
                    ed.WriteMessage($"\n {Language.GetItem("msg3")} {dimensionsCount}");
                }
                if (jig.LastStatus == PromptStatus.None)
                    break;
            }
            else
                break;
        }
    }
}

/*
 * Runs the conversion command: it takes the junctions already selected in Revit, or asks the user
 * to pick them when none qualify, and hands each tee to TeeToTapService and each tap to
 * TapToTeeService. All work runs inside one TransactionGroup that is assimilated into a single
 * undo entry. A failure on one fitting is logged to a shared ResultService and the loop moves on;
 * the collected messages are shown once at the end, and cancelling the pick ends the command with
 * no report.
 */
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using zenneTec.SelectionFilters;
using RenbeRia;
using ModPlusAPI;
using ModPlusAPI.Exceptions;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using zenneTec.Utils;
using ModPlusAPI.Services;

namespace zenneTec.Services
{
    /// <summary>
    /// Выполнение конвертации: режим предвыбора в Revit и интерактивный выбор
    /// </summary>
    public class JunctionReplaceRunner : BaseService
    {
        private readonly JunctionCollectService _collectService = new JunctionCollectService();

        /// <summary>
        /// Запустить преобразование выбранных или интерактивно выбранных тройников/ответвлений
        /// </summary>
        /// <param name="uiDocument">Интерфейс активного документа</param>
        public void Run(UIDocument uiDocument)
        {
            // One result collector per run, shared by both converters so every message lands in a
            // single report.
            var resultService = new ResultService();
            var preSelected = _collectService.GetPreSelected(uiDocument);

            // Preselected elements rejected by the junction filter are dropped, so a selection
            // without any junction leads to interactive picking.
            if (preSelected.Count > 0)
                ReplaceAll(preSelected, resultService);
            else
                ProcessInteractive(uiDocument, resultService);

            if (!resultService.IsEmpty())
                resultService.ShowByType(ModPlus.GetRevitWindowHandle(), null, "; ");
        }

        private void ReplaceAll(IEnumerable<FamilyInstance> fittings, ResultService resultService)
        {
            var teeToTapService = new TeeToTapService(resultService);
            var tapToTeeService = new TapToTeeService(resultService);
            // The group is named after the plugin so the whole batch appears as one undo step.
            using (var teamTransaction = new TransactionGroup(Document, Language.GetPluginLocalName(ModPlusConnector.Instance.Name, 1)))
            {
                teamTransaction.Start();
                foreach (var fitting in fittings)
                {
                    // Elements that are no longer valid when reached are skipped without a
                    // message.
                    if (!fitting.IsValidObject)
                        continue;

                    // The Id is read before the conversion, since a deleted element's Id can no
                    // longer be read afterwards.
                    var logElementId = fitting.Id.ToString();

                    try
                    {
                        // Kinds other than Tee and Tap are passed over without a message.
                        switch (fitting.GetJunctionKind())
                        {
                            case Enums.JunctionKind.Tee:
                                teeToTapService.Replace(fitting);
                                break;
                            case Enums.JunctionKind.Tap:
                                tapToTeeService.Replace(fitting);
                                break;
                        }
                    }
                    catch (UserException ex)
                    {
                        resultService.Add(ex.Message, logElementId, ModPlusAPI.Enums.ResultItemType.Error);
                    }
                    catch (System.Exception ex)
                    {
                        resultService.Add(
                            $"{Language.GetItem("err20")}: {ex.GetType().Name}: \"{ex.Message}\"",
                            logElementId,
                            ModPlusAPI.Enums.ResultItemType.Error);
                    }
                }

                // Assimilation runs even after some fittings failed, so successful conversions are
                // kept.
                teamTransaction.Assimilate();
            }
        }

        private void ProcessInteractive(UIDocument uiDocument, ResultService resultService)
        {
            IList<FamilyInstance> junctions;
            try
            {
                junctions = uiDocument.Selection
                    .PickObjects(ObjectType.Element, new JunctionSelectionFilter(), Language.GetItem("t1"))
                    .Select(r => uiDocument.Document.GetElement(r))
                    .OfType<FamilyInstance>()
                    .ToList();
            }
            catch (OperationCanceledException)
            {
                // Pressing Esc during picking ends the command quietly.
                return;
            }

            ReplaceAll(junctions, resultService);
        }
    }
}

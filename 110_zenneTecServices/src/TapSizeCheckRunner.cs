/*
 * Runs the tap size check. It collects mismatches from every tap through TapSizeAnalyzeService and
 * shows an info message when there are none. Otherwise it opens a modeless window whose context
 * holds FixAll as a callback. FixAll wraps all repairs in one transaction group that is
 * assimilated at the end, and fixes each mismatch in its own nested group and transaction through
 * TapSizeFixService. Every outcome goes into one result report.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using zenneTec.Contexts;
using zenneTec.Models;
using zenneTec.Views;
using RenbeRia;
using ModPlusAPI;
using ModPlusAPI.Services;

namespace zenneTec.Services
{
    public class TapSizeCheckRunner : BaseService
    {
        private readonly TapSizeAnalyzeService _analyzeService = new TapSizeAnalyzeService();
        private readonly TapSizeFixService _fixService = new TapSizeFixService();

        public void Run(UIDocument uiDocument)
        {
            var rows = CollectMismatches();
            // With no mismatches no window opens, and only the localized info message is
            // displayed.
            if (rows.Count == 0)
            {
                var results = new ResultService();
                results.Add(Language.GetItem("err23"), ModPlusAPI.Enums.ResultItemType.Info);
                results.ShowByType(ModPlus.GetRevitWindowHandle(), null, "; ");
                return;
            }

            ShowWindow(rows, uiDocument.Document);
        }

        private List<TapSizeMismatchRow> CollectMismatches()
        {
            var rows = new List<TapSizeMismatchRow>();
            foreach (var tap in _analyzeService.CollectTaps())
            {
                if (!tap.IsValidObject)
                    continue;

                // A missing symbol or family gives an empty name rather than null, and that name
                // is attached to every row from this tap.
                var familyName = tap.Symbol?.Family?.Name ?? string.Empty;
                rows.AddRange(_analyzeService.Analyze(tap)
                    .Select(mismatch => new TapSizeMismatchRow(mismatch, familyName)));
            }

            return rows;
        }

        private void ShowWindow(List<TapSizeMismatchRow> rows, Document document)
        {
            var window = new TapSizeCheckWindow();
            // FixAll is handed over as a delegate, so repairs run only when the context invokes
            // it, not from Run.
            window.DataContext = new TapSizeCheckContext(rows, window, document, FixAll);
            ModPlus.ShowModeless(window);
        }

        private void FixAll(List<TapSizeMismatch> mismatches)
        {
            var resultService = new ResultService();
            using (var transactionGroup = new Autodesk.Revit.DB.TransactionGroup(
                Document,
                Language.GetPluginLocalName(ModPlusConnector.Instance.Name, 2)))
            {
                transactionGroup.Start();

                // Exceptions are caught per mismatch, so a failing tap is logged as an error with
                // its id and the loop goes on to the rest.
                foreach (var mismatch in mismatches)
                {
                    try
                    {
                        FixSingle(mismatch, resultService);
                    }
                    catch (System.Exception ex)
                    {
                        resultService.Add(
                            $"{Language.GetItem("err20")}: {ex.GetType().Name}: \"{ex.Message}\"",
                            mismatch.TapId.ToString(),
                            ModPlusAPI.Enums.ResultItemType.Error);
                    }
                }

                // Assimilate merges the inner transactions into one undo entry, named by the
                // plugin's local name.
                transactionGroup.Assimilate();
            }

            resultService.ShowByType(ModPlus.GetRevitWindowHandle(), null, "; ");
        }

        private void FixSingle(TapSizeMismatch mismatch, ResultService resultService)
        {
            var isFixed = false;
            InvokeInTransactionGroup(
                "Fix tap size",
                () =>
                {
                    // The flag is set inside the inner transaction, returned as the group
                    // callback's result, and read again below to choose the report line.
                    InvokeInTransaction("Fix tap size", () => { isFixed = _fixService.Fix(mismatch); });
                    return isFixed;
                });

            // A false result, for example when neither the connector write nor the parameter
            // search reaches the pipe sizes, is a warning rather than an error.
            if (isFixed)
            {
                resultService.Add(
                    Language.GetItem("t6"),
                    mismatch.TapId.ToString(),
                    ModPlusAPI.Enums.ResultItemType.Success);
            }
            else
            {
                resultService.Add(
                    Language.GetItem("err24"),
                    mismatch.TapId.ToString(),
                    ModPlusAPI.Enums.ResultItemType.Warning);
            }
        }
    }
}

/*
 * Adds a user-chosen prefix and suffix to the text of dimensions, multileaders, multiline text and
 * single-line text. Objects picked before the command runs are used first, then a modal dialog
 * supplies the strings and which kinds to edit. Pre-picked objects are kept only if their DXF name
 * is one of the checked kinds, and if none remain the user is prompted to select with the same
 * filter. Every kept entity is then edited in a single transaction under a document lock.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using HostMgd.ApplicationServices;
using HostMgd.EditorInput;
using ModPlusAPI;
using Teigha.DatabaseServices;
using Teigha.Runtime;
using Application = HostMgd.ApplicationServices.Application;

namespace solnoriaAppendText
{
    public class Command
    {
        /// <summary>
        /// Order matters: Start picks entries by index, with the first three for dimensions, then
        /// multileader, multiline text and text. The values are DXF class names, compared with
        /// ObjectClass.DxfName and joined into the selection filter.
        /// </summary>
        private static readonly List<string> ValidObjectTypes = new List<string>
        {
            "DIMENSION",
            "LARGE_RADIAL_DIMENSION",
            "ARC_DIMENSION",
            "MULTILEADER",
            "MTEXT",
            "TEXT"
        };

        [CommandMethod("ModPlus", "solnoriaAppendText", CommandFlags.UsePickSet | CommandFlags.Redraw | CommandFlags.Modal)]
        public static void Start()
        {
            Statistic.SendCommandStarting(new ModPlusConnector());

            SafeExecute.Execute(() =>
            {
                var acDoc = Application.DocumentManager.MdiActiveDocument;
                var acEd = acDoc.Editor;

                // Picks up objects selected before the command ran, which UsePickSet allows;
                // otherwise the list stays empty.
                var selRes = acEd.SelectImplied();
                var objIds = new List<ObjectId>();
                if (selRes.Status == PromptStatus.OK)
                    objIds = selRes.Value.GetObjectIds().ToList();

                var mainContext = new MainContext();
                var dialog = new MainWindow { DataContext = mainContext };
                if (Application.ShowModalWindow(dialog) != true)
                    return;

                // && binds tighter than ||, so each clause pairs one switch with its indexes; with
                // Dimension and Text checked the result is the three dimension names plus TEXT.
                var selectedTypes = ValidObjectTypes.Where((_, index) =>
                                                               mainContext.Settings.IsCheckedDimension && index < 3 ||
                                                               mainContext.Settings.IsCheckedMleader && index == 3 ||
                                                               mainContext.Settings.IsCheckedMtext && index == 4 ||
                                                               mainContext.Settings.IsCheckedText && index == 5)
                                                    .ToList();

                objIds = objIds
                         .Where(objId => selectedTypes.Contains(objId.ObjectClass.DxfName))
                         .ToList();

                // Also reached when objects were pre-selected but none was of a checked kind.
                if (!objIds.Any())
                {
                    var selectionPromptOption = new PromptSelectionOptions { MessageForAdding = Language.GetItem("h1"), MessageForRemoval = "\nReject" };
                    selRes = acEd.GetSelection(selectionPromptOption, GetSelectionFilter(selectedTypes));
                    if (selRes.Status == PromptStatus.OK)
                        objIds = selRes.Value.GetObjectIds().ToList();
                }

                if (!objIds.Any())
                    return;

                var prefix = mainContext.Settings.Prefix;
                var suffix = mainContext.Settings.Suffix;

                var acCurDb = acDoc.Database;

                // If anything throws before Commit, the transaction is disposed uncommitted and no
                // entity is changed.
                using (acDoc.LockDocument())
                {
                    using (var acTrans = acCurDb.TransactionManager.StartTransaction())
                    {
                        foreach (var objId in objIds)
                        {
                            var acEnt = acTrans.GetObject(objId, OpenMode.ForWrite) as Entity;
                            switch (acEnt)
                            {
                                case Dimension dim:
                                    // The new prefix goes before any existing prefix: "2x" on "R"
                                    // gives "2xR".
                                    dim.Prefix = prefix + dim.Prefix;
                                    dim.Suffix += suffix;
                                    break;
                                // Leaders with other content, like any other entity, fall through
                                // the switch unchanged.
                                case MLeader mleader when mleader.ContentType == ContentType.MTextContent:
                                    var newText = GetTextWithMtextFormatting(mleader.MText, prefix, suffix);
                                    // A copy of the leader's text keeps its properties and is
                                    // assigned back through MText with the new contents.
                                    var newMText = new MText();
                                    newMText.CopyFrom(mleader.MText);
                                    newMText.Contents = newText;
                                    mleader.MText = newMText;
                                    break;
                                case MText mText:
                                    mText.Contents = GetTextWithMtextFormatting(mText, prefix, suffix);
                                    break;
                                case DBText dbText:
                                    dbText.TextString = $"{prefix}{dbText.TextString}{suffix}";
                                    break;
                            }
                        }

                        acTrans.Commit();
                    }
                }
            });
        }

        private static SelectionFilter GetSelectionFilter(List<string> validTypes)
        {
            return new SelectionFilter(new[]
            {
                new TypedValue((int)DxfCode.Start, string.Join(",", validTypes))
            });
        }

        /// <summary>
        /// Wraps the raw Contents, so prefix and suffix sit outside any formatting codes at its
        /// start or end.
        /// </summary>
        private static string GetTextWithMtextFormatting(MText patternMText, string prefix, string suffix)
        {
            var patternText = patternMText.Contents;
            return $"{prefix}{patternText}{suffix}";
        }
    }
}

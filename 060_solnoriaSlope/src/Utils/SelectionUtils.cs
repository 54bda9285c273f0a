/*
 * Editor prompts for picking geometry in the active document. GetCurveFromUser accepts a line,
 * polyline or spline and returns either a clone of the whole curve or, through GetSubCurve, the
 * piece between two dragged points. GetPreviewLineFromUser and GetDrawnPreviewLineInRangeFromUser
 * accept only ids from a given list of drawn preview lines and prompt again until a pick meets
 * their index rules or the prompt is cancelled. Mode toggles live in the shared
 * NonConfigurationSettings, and keyword shortcuts come from ExtractUpperCasePartFromKeyword.
 */
namespace solnoriaSlope.Utils
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using HostMgd.ApplicationServices;
    using HostMgd.EditorInput;
    using Jigs;
    using ModPlusAPI;
    using Settings;
    using Teigha.DatabaseServices;
    using Teigha.Geometry;
    using Application = HostMgd.ApplicationServices.Application;

    /// <summary>
    /// Selection utils
    /// </summary>
    public static class SelectionUtils
    {
        /// <summary>
        /// Allowed types
        /// </summary>
        private static readonly List<Type> AllowedTypes = new List<Type>(5)
        {
            typeof(Polyline),
            typeof(Polyline2d),
            typeof(Polyline3d),
            typeof(Spline),
            typeof(Line)
        };

        /// <summary>
        /// This is the same instance as CurrentSettings.NonConfigurationSettings; each property
        /// read or write goes through its user config file, so a toggle here is seen by every later
        /// prompt.
        /// </summary>
        private static NonConfigurationSettings _promptSettings = CurrentSettings.NonConfigurationSettings;

        /// <summary>
        /// Gets curve from user
        /// </summary>
        /// <param name="prompt">Prompted message</param>
        /// <param name="curve">Picked curve</param>
        /// <returns>Result flag</returns>
        public static bool GetCurveFromUser(string prompt, out Curve curve)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;

            while (true)
            {
                // The labels are rebuilt on each pass because the mode keyword shows text for the
                // current mode, which changes after a toggle.
                string selectionMode = _promptSettings.IsCurveSelectPartMode
                    ? Language.GetItem("msg7")
                    : Language.GetItem("msg8");

                string selectionModeShort = ExtractUpperCasePartFromKeyword(selectionMode);

                string changeMessage = Language.GetItem("msg9");
                string changeMessageShort = ExtractUpperCasePartFromKeyword(changeMessage);

                var rp = new PromptEntityOptions($"\n{prompt}");
                rp.SetRejectMessage($"\n{Language.GetItem("wrong1")}");
                foreach (Type allowedType in AllowedTypes)
                {
                    // Passing false accepts subclasses of each listed type as well as the exact
                    // types.
                    rp.AddAllowedClass(allowedType, false);
                }

                rp.Keywords.Add(selectionModeShort, selectionModeShort, selectionMode);
                rp.Keywords.Add(changeMessageShort, changeMessageShort, changeMessage);

                var result = ed.GetEntity(rp);
                // A keyword never ends the prompt: the mode keyword flips IsCurveSelectPartMode,
                // any other keyword opens the settings window, and both ask again.
                if (result.Status == PromptStatus.Keyword)
                {
                    if (result.StringResult == selectionModeShort)
                    {
                        _promptSettings.IsCurveSelectPartMode = !_promptSettings.IsCurveSelectPartMode;
                        continue;
                    }

                    Command.ShowSettingsWindow();
                    continue;
                }

                // Any status other than OK or Keyword, such as a cancel, returns false with a null
                // curve.
                if (result.Status != PromptStatus.OK)
                {
                    curve = null;
                    return false;
                }

                var pickedCurve = (Curve)result.ObjectId.GetObject(OpenMode.ForRead);
                // When IsCurveSelectPartMode is set, a clone of the whole curve is returned; when
                // it is clear, the user picks two points and only the piece between them is
                // returned.
                if (_promptSettings.IsCurveSelectPartMode)
                {
                    curve = (Curve)pickedCurve.Clone();
                    return true;
                }

                return GetSubCurve(pickedCurve, out curve);
            }
        }

        /// <summary>
        /// Gets subcurve
        /// </summary>
        /// <param name="origCurve"></param>
        /// <param name="subCurve"></param>
        /// <returns></returns>
        private static bool GetSubCurve(Curve origCurve, out Curve subCurve)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            // One jig is dragged twice, first for the first point and then, after
            // SetModeToSecondPoint, for the second; cancelling either drag returns false with a
            // null sub-curve.
            var subCurveSelectJig = new SubCurveSelectJig(origCurve);
            var result = ed.Drag(subCurveSelectJig);
            if (result.Status != PromptStatus.OK)
            {
                subCurve = null;
                return false;
            }

            subCurveSelectJig.SetModeToSecondPoint();
            result = ed.Drag(subCurveSelectJig);
            if (result.Status != PromptStatus.OK)
            {
                subCurve = null;
                return false;
            }

            return GeometryUtils.TrySplitCurveByPoints(origCurve, subCurveSelectJig.FirstPoint.Value, subCurveSelectJig.SecondPoint.Value, out subCurve);
        }

        /// <summary>
        /// Gets line from user
        /// </summary>
        /// <param name="drawnPreviewForEditLines">Drawn preview lines</param>
        /// <param name="message">Message</param>
        /// <param name="allowSameOrAdjacent">Allow selection of adjacent or same line</param>
        /// <param name="previewEntity">Preview entity</param>
        /// <param name="firstPickedIndex">Index of line that must be used</param>
        /// <returns>Returns true if line was picked</returns>
        public static bool GetPreviewLineFromUser(List<ObjectId> drawnPreviewForEditLines, string message, bool allowSameOrAdjacent, out ObjectId previewEntity, int firstPickedIndex = -1)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;

            string pickModeShort = Language.GetItem("msg10");
            string pickModeFullShort = Language.GetItem("msg11");

            while (true)
            {
                // The keyword label depends on the current dot-edit mode; its shortcut is made
                // from the label's upper-case letters.
                string pickMode = _promptSettings.IsDotPreviewEditMode ? pickModeFullShort : pickModeShort;
                string pickModeForUser = ExtractUpperCasePartFromKeyword(pickMode);

                var rp = new PromptEntityOptions(message);
                // This replaces the message given to the constructor and makes pickModeForUser the
                // only keyword, which toggles dot-edit mode.
                rp.SetMessageAndKeywords($"\n{message} [{pickMode}]", pickModeForUser);

                var result = ed.GetEntity(rp);
                if (result.Status == PromptStatus.Keyword)
                {
                    _promptSettings.IsDotPreviewEditMode = !_promptSettings.IsDotPreviewEditMode;
                    continue;
                }

                if (result.Status != PromptStatus.OK)
                {
                    previewEntity = ObjectId.Null;
                    return false;
                }

                var pickedEntity = result.ObjectId;
                // FirstOrDefault gives ObjectId.Null for an entity that is not in the list, and
                // that pick is rejected.
                previewEntity = drawnPreviewForEditLines.FirstOrDefault(drawnId => drawnId == pickedEntity);

                if (previewEntity == ObjectId.Null)
                {
                    // After a rejected pick, later prompts in this call show the error text
                    // instead of the original message.
                    message = Language.GetItem("wrong1");
                    continue;
                }

                // With allowSameOrAdjacent false and a first pick at index 4, indexes 3, 4 and 5
                // are refused and 2 or 6 are accepted; the default firstPickedIndex of -1 skips
                // this check.
                int editIndex = drawnPreviewForEditLines.IndexOf(previewEntity);

                // Can't use adjacent lines
                if (!allowSameOrAdjacent && firstPickedIndex >= 0 && System.Math.Abs(firstPickedIndex - editIndex) < 2)
                {
                    message = Language.GetItem("wrong1");
                    continue;
                }

                // Can't use first and last line when editing works by dot moving
                if (_promptSettings.IsDotPreviewEditMode &&
                    (editIndex == 0 || editIndex == drawnPreviewForEditLines.Count - 1) )
                {
                    message = Language.GetItem("wrong1");
                    continue;
                }

                return true;
            }
        }

        /// <summary>
        /// Gets drawn preview line in range of keywords
        /// </summary>
        /// <param name="drawnPreviewForEditLines">Drawn preview lines</param>
        /// <param name="startIndex">Start index</param>
        /// <param name="endIndex">End index</param>
        /// <param name="previewEntity">Preview entity</param>
        public static bool GetDrawnPreviewLineInRangeFromUser(
            List<ObjectId> drawnPreviewForEditLines,
            int startIndex,
            int endIndex,
            out ObjectId previewEntity)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;

            string message = Language.GetItem("msg12");
            while (true)
            {
                // This prompt has no keywords; any status other than OK returns false with
                // ObjectId.Null.
                var result = ed.GetEntity($"\n{message}");
                if (result.Status != PromptStatus.OK)
                {
                    previewEntity = ObjectId.Null;
                    return false;
                }

                var pickedEntity = result.ObjectId;
                previewEntity = drawnPreviewForEditLines.FirstOrDefault(drawnId => drawnId == pickedEntity);

                // An entity that is not in the list gives ObjectId.Null and an index of -1, which
                // fails the range test whenever startIndex is -1 or more.
                int editIndex = drawnPreviewForEditLines.IndexOf(previewEntity);

                bool isAllowed = false;
                // Both bounds are exclusive: with startIndex 2 and endIndex 6 only indexes 3, 4
                // and 5 are accepted.
                if (editIndex > startIndex && editIndex < endIndex)
                {
                    isAllowed = true;
                }

                if (!isAllowed)
                {
                    message = Language.GetItem("wrong1");
                    continue;
                }

                return true;
            }
        }

        /// <summary>
        /// Extracts the upper case part from a keyword used in user input prompts.
        /// Returns the uppercase letters if any exist; otherwise returns the original keyword.
        /// </summary>
        /// <param name="keyword">The input keyword</param>
        /// <returns>The extracted localized shortcut key from keyword</returns>
        public static string ExtractUpperCasePartFromKeyword(string keyword)
        {
            // Capitals are kept in order, using char.IsUpper, so non-Latin capitals count too:
            // 'eXit' gives 'X' and 'Save As' gives 'SA'. A keyword with no capitals is returned
            // unchanged, and a null keyword throws here.
            char[] chars = keyword.ToCharArray();

            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < chars.Length; i++)
            {
                if (char.IsUpper(chars[i]))
                {
                    sb.Append(chars[i]);
                }
            }

            return sb.Length == 0 ? keyword : sb.ToString();
        }
    }
}

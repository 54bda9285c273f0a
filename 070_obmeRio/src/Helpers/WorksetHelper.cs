/*
 * Provides static workset helpers. They clean names, build a workset name from a file path, find
 * or create user worksets, and move elements between worksets through their workset parameter.
 * They also build the workset text and tooltips for link lists. Invalid or missing ids and
 * elements make these helpers return empty values or do nothing instead of throwing.
 */
namespace obmeRio.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using Autodesk.Revit.DB;
    using ModPlusAPI;
    using ModPlusAPI.IO;

    internal static class WorksetHelper
    {
        private const char ReplacementCharacter = '_';
        private static readonly OrdinalStringComparer StringComparer = new OrdinalStringComparer();
        private static readonly char[] ProhibitedCharacters = { '{', '}', '[', ']', '|', ';', '<', '>', '?', '`', '~', ':', '\\' };
        /// <summary>
        /// Control characters and each listed character are disallowed, and SanitizeName replaces
        /// them with '_'.
        /// </summary>
        internal static bool IsCharacterAllowed(char character) => !char.IsControl(character) && Array.IndexOf(ProhibitedCharacters, character) < 0;

        /// <summary>
        /// For example, " A:B " becomes " A_B " and then "A_B" after trimming. Null or whitespace
        /// input gives an empty string.
        /// </summary>
        internal static string SanitizeName(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                return string.Empty;
            var result = new StringBuilder(name.Length);
            foreach (var character in name)
                result.Append(IsCharacterAllowed(character) ? character : ReplacementCharacter);
            return result.ToString().Trim();
        }

        internal static string BuildWorksetName(string filePath, string prefix)
        {
            if (string.IsNullOrWhiteSpace(filePath))
                return string.Empty;
            var fileName = System.IO.Path.GetFileNameWithoutExtension(filePath);
            if (string.IsNullOrWhiteSpace(fileName))
                return string.Empty;
            // The prefix is trimmed before it is joined to the file name, and the joined name is
            // then sanitized.
            return SanitizeName((prefix ?? string.Empty).Trim() + fileName);
        }

        /// <summary>
        /// Sets ELEM_PARTITION_PARAM to the id's integer value. It does nothing for a null element,
        /// an invalid id, or a missing or read-only parameter.
        /// </summary>
        internal static void Assign(Element element, WorksetId worksetId)
        {
            if (element == null || !IsValid(worksetId))
                return;
            var worksetParameter = element.get_Parameter(BuiltInParameter.ELEM_PARTITION_PARAM);
            if (worksetParameter == null || worksetParameter.IsReadOnly)
                return;
            worksetParameter.Set(worksetId.IntegerValue);
        }

        /// <summary>
        /// Returns InvalidWorksetId for non-workshared documents or names that clean to empty.
        /// Existing user worksets are matched without regard to case, so "plan" reuses "Plan";
        /// otherwise a new workset is created.
        /// </summary>
        internal static WorksetId GetOrCreateUserWorkset(Document document, string name)
        {
            if (document?.IsWorkshared != true)
                return WorksetId.InvalidWorksetId;
            var sanitizedName = SanitizeName(name);
            if (string.IsNullOrEmpty(sanitizedName))
                return WorksetId.InvalidWorksetId;
            var workset = new FilteredWorksetCollector(document)
                .OfKind(WorksetKind.UserWorkset)
                .ToWorksets()
                .FirstOrDefault(w => string.Equals(w.Name, sanitizedName, StringComparison.OrdinalIgnoreCase));
            if (workset != null)
                return workset.Id;
            var createdWorkset = Workset.Create(document, sanitizedName);
            return createdWorkset?.Id ?? WorksetId.InvalidWorksetId;
        }

        /// <summary>
        /// Returns an empty string for a null element, a non-workshared document, an invalid id or
        /// an unknown workset.
        /// </summary>
        internal static string GetWorksetName(Element element)
        {
            var worksetId = element?.WorksetId;
            if (element == null || element.Document?.IsWorkshared != true || !IsValid(worksetId))
                return string.Empty;
            return element.Document.GetWorksetTable()?.GetWorkset(worksetId)?.Name ?? string.Empty;
        }

        /// <summary>
        /// Returns null unless some instance workset differs from the type's. For example, type
        /// "Links" with instances "links" and "Links" gives null, while type "Links" with instances
        /// "A" and "Links" lists both.
        /// </summary>
        internal static string CreateLinkWorksetToolTip(string typeWorksetName, IEnumerable<string> instanceWorksetNames)
        {
            var names = instanceWorksetNames
                ?.Where(worksetName => !string.IsNullOrWhiteSpace(worksetName))
                .Distinct(System.StringComparer.OrdinalIgnoreCase)
                .OrderBy(worksetName => worksetName, StringComparer)
                .ToList()
                ?? new List<string>();
            if (names.Count == 0 || names.All(worksetName => string.Equals(worksetName, typeWorksetName, StringComparison.OrdinalIgnoreCase)))
                return null;
            var toolTip = new StringBuilder();
            toolTip.Append(Language.GetItem("typeWorksetColumnHeader") + ": ");
            toolTip.Append(string.IsNullOrWhiteSpace(typeWorksetName) ? "-" : typeWorksetName);
            toolTip.AppendLine();
            toolTip.Append(Language.GetItem("instanceWorksetColumnHeader") + ": ");
            foreach (var worksetName in names)
            {
                toolTip.AppendLine();
                toolTip.Append("- ");
                toolTip.Append(worksetName);
            }
            return toolTip.ToString();
        }

        /// <summary>
        /// Empty names are dropped and duplicates are merged without regard to case. ["A","a",""]
        /// gives ("A", null), no names give ("-", null), and ["B","A"] gives the diffWorkset label
        /// with A and then B in the tooltip.
        /// </summary>
        internal static (string Text, string ToolTip) CreateInstanceWorksetDisplay(IEnumerable<string> instanceWorksetNames)
        {
            var names = instanceWorksetNames
                .Where(n => !string.IsNullOrEmpty(n))
                .Distinct(System.StringComparer.OrdinalIgnoreCase)
                .ToList();
            if (names.Count <= 1)
            {
                string worksetName = names.FirstOrDefault() ?? "-";
                return (worksetName, null);
            }
            var toolTip = new StringBuilder();
            toolTip.Append(Language.GetItem("instanceWorksetColumnHeader") + ": ");
            foreach (var worksetName in names.OrderBy(n => n, System.StringComparer.OrdinalIgnoreCase))
            {
                toolTip.AppendLine();
                toolTip.Append("- " + worksetName);
            }
            var text = Language.GetItem("diffWorkset");
            return (text, toolTip.ToString());
        }

        /// <summary>
        /// A null id or the InvalidWorksetId value counts as invalid.
        /// </summary>
        private static bool IsValid(WorksetId worksetId) => !Equals(worksetId, null) && worksetId.IntegerValue != WorksetId.InvalidWorksetId.IntegerValue;
    }
}

/*
 * Turns a restricted Markdown text into a WPF FlowDocument, together with a list of role-tagged
 * paragraphs, grouped function blocks, a lookup of blocks by function key and an anchor map for
 * same-document links. Parse walks the lines once and sends each non-blank line, by its leading
 * marker, to fenced-example, heading, note, table or plain-paragraph handling. A "###" heading
 * opens a pending function that collects every later paragraph until the next heading of any level
 * or the end of the text. Inline markup goes through AppendInlines, which also returns the plain
 * text used as a function's description. Function headings are resolved to FormulaFunctionKey
 * values by matching enum names and then the Interop name map.
 */
namespace belviRex.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.Windows.Documents;
    using System.Windows.Media;
    using Expression.Core.Enums;
    using belviRex.Formula;

    /// <summary>
    /// Converts the documented instruction Markdown subset into WPF <see cref="FlowDocument"/>
    /// blocks with typed visual roles. It deliberately supports only the documented subset
    /// (ATX headings, paragraphs, blockquote notes, |-delimited tables and fenced examples)
    /// instead of executing arbitrary HTML/Markdown.
    /// </summary>
    internal static class InstructionMarkdownParser
    {
        /// <summary>
        /// Shared by example lines, function signatures and inline code runs; the comma-separated
        /// list gives WPF fallback fonts.
        /// </summary>
        private static readonly FontFamily MonoFont = new FontFamily("Consolas, Cascadia Mono, Courier New");
        /// <summary>
        /// Captures a trailing "{...}" whose content starts with '#' or '.', e.g. "Intro {#intro}"
        /// gives text "Intro" and attrs "#intro"; a brace that is not at the end of the line makes
        /// the match fail, so the whole text is kept as is.
        /// </summary>
        private static readonly Regex HeadingAttrsRegex =
            new Regex(@"^(?<text>.*?)\s*\{(?<attrs>[#.][^}]*)\}\s*$", RegexOptions.Compiled);
        /// <summary>
        /// Matches one cell of a header separator row such as " :---: "; at least three dashes are
        /// needed.
        /// </summary>
        private static readonly Regex TableSeparatorRegex = new Regex(@"^\s*:?-{3,}:?\s*$", RegexOptions.Compiled);

        /// <summary>
        /// Returns InstructionDocument.Empty for null or whitespace input; writeBackGroupTitle,
        /// when non-empty, is inserted as a group header once before each run of consecutive
        /// write-back functions.
        /// </summary>
        public static InstructionDocument Parse(string markdown, string writeBackGroupTitle)
        {
            if (string.IsNullOrWhiteSpace(markdown))
                return InstructionDocument.Empty;

            var document = new FlowDocument();
            var paragraphs = new List<InstructionParagraph>();
            var blocks = new List<FunctionInstructionBlock>();
            // Case-insensitive, and through RegisterAnchor the first paragraph to claim an anchor
            // keeps it.
            var anchorTargets = new Dictionary<string, InstructionParagraph>(StringComparer.OrdinalIgnoreCase);
            // The function whose body is being collected; it is null before the first "###" and
            // right after any flush.
            PendingFunction pending = null;
            // Tracks whether the previous "###" was a write-back function, so the group title is
            // inserted only at the step into a write-back run.
            var insideWriteBackGroup = false;
            string writeBackGroupLabel = null;

            // Every block goes to the document and the paragraph list, and also into the open
            // function's body, so notes, tables, examples and text after a "###" heading belong to
            // that function.
            InstructionParagraph Add(Block block, InstructionParagraphRole role)
            {
                document.Blocks.Add(block);
                var item = new InstructionParagraph(block, role);
                paragraphs.Add(item);
                pending?.Body.Add(item);
                return item;
            }

            // Closes the open function into a FunctionInstructionBlock and links its header back
            // to the block through OwnerBlock; without the call at each heading and at the end,
            // the last function would never reach the block list.
            void FlushPending()
            {
                if (pending == null)
                    return;

                var block = new FunctionInstructionBlock(
                    pending.Header,
                    pending.Body,
                    pending.Signature,
                    pending.TypeName,
                    pending.Description,
                    pending.Function);
                pending.Header.OwnerBlock = block;
                blocks.Add(block);
                pending = null;
            }

            // Turning CRLF into LF first means splitting on '\n' leaves no '\r' on the lines.
            var lines = markdown.Replace("\r\n", "\n").Split('\n');
            // Each branch advances i itself, either directly or through the ref-taking readers.
            for (var i = 0; i < lines.Length;)
            {
                var raw = lines[i];
                var trimmed = raw.TrimEnd();
                if (trimmed.Length == 0)
                {
                    i++;
                    continue;
                }

                // A fence line must be exactly three backticks once trailing space is removed.
                // Each non-empty line inside it becomes its own Example paragraph, blank lines
                // inside are dropped, and an unclosed fence runs to the end of the text.
                if (trimmed == "```")
                {
                    i++;
                    while (i < lines.Length && lines[i].TrimEnd() != "```")
                    {
                        var code = lines[i].TrimEnd();
                        if (code.Length > 0)
                        {
                            var codeParagraph = new Paragraph(new Run(code) { FontFamily = MonoFont });
                            Add(codeParagraph, InstructionParagraphRole.Example);
                        }

                        i++;
                    }

                    // Steps over the closing fence.
                    i++;
                    continue;
                }

                // A section heading ends any open function and any write-back or group context
                // before its title and optional "{#anchor}" are taken.
                if (trimmed.StartsWith("# ", StringComparison.Ordinal))
                {
                    FlushPending();
                    insideWriteBackGroup = false;
                    writeBackGroupLabel = null;
                    var (title, anchor) = ParseSectionHeading(trimmed.Substring(2).Trim());
                    var headingParagraph = new Paragraph(new Run(title));
                    var item = Add(headingParagraph, InstructionParagraphRole.SectionHeader);
                    item.Anchor = anchor;
                    RegisterAnchor(anchorTargets, anchor, item);
                    i++;
                    continue;
                }

                // The "##" label becomes the type name of the non-write-back functions that follow
                // it, and resetting insideWriteBackGroup makes a later write-back function get the
                // group title again.
                if (trimmed.StartsWith("## ", StringComparison.Ordinal))
                {
                    FlushPending();
                    insideWriteBackGroup = false;
                    var label = trimmed.Substring(3).Trim();
                    writeBackGroupLabel = label;
                    var headingParagraph = new Paragraph(new Run(label));
                    Add(headingParagraph, InstructionParagraphRole.GroupHeader);
                    i++;
                    continue;
                }

                if (trimmed.StartsWith("### ", StringComparison.Ordinal))
                {
                    FlushPending();
                    var (signature, key, isWriteBack, writeBackLabel) = ParseFunctionHeading(trimmed.Substring(4).Trim());
                    // Example: "### A {.writeback}" followed by "### B {.writeback}" gives one
                    // group header before A; a plain "###" in between would make B get another.
                    if (isWriteBack && !insideWriteBackGroup && !string.IsNullOrEmpty(writeBackGroupTitle))
                    {
                        var groupParagraph = new Paragraph(new Run(writeBackGroupTitle));
                        Add(groupParagraph, InstructionParagraphRole.GroupHeader);
                    }

                    insideWriteBackGroup = isWriteBack;

                    var headerParagraph = new Paragraph(new Run(signature)
                    {
                        FontFamily = MonoFont,
                        FontWeight = FontWeights.SemiBold
                    });
                    var description = string.Empty;
                    var nextBlock = PeekParagraph(lines, i + 1);
                    if (nextBlock.HasValue)
                    {
                        headerParagraph.Inlines.Add(new LineBreak());
                        description = AppendInlines(headerParagraph, nextBlock.Value.Text);
                        i = nextBlock.Value.NextLine - 1;
                    }

                    var headerRole = isWriteBack
                        ? InstructionParagraphRole.WriteBackFunctionHeader
                        : InstructionParagraphRole.FunctionHeader;
                    // The header goes straight into the document and the paragraph list; it is
                    // kept as the block's Header, not in its Body.
                    document.Blocks.Add(headerParagraph);
                    var header = new InstructionParagraph(headerParagraph, headerRole);
                    paragraphs.Add(header);
                    // Registered under the explicit "{#key}" only, so a heading without one is not
                    // a link target.
                    RegisterAnchor(anchorTargets, key, header);
                    // TypeName takes the quoted attribute value first; otherwise write-back
                    // functions get null and the others get the current "##" label.
                    pending = new PendingFunction
                    {
                        Header = header,
                        Signature = signature,
                        TypeName = writeBackLabel ?? (isWriteBack ? null : writeBackGroupLabel),
                        Description = description,
                        Function = ResolveFunction(key, signature, isWriteBack)
                    };
                    i++;
                    continue;
                }

                // ReadNote moves i past every consecutive '>' line.
                if (trimmed.StartsWith(">", StringComparison.Ordinal))
                {
                    var paragraph = new Paragraph();
                    AppendInlines(paragraph, ReadNote(lines, ref i));
                    Add(paragraph, InstructionParagraphRole.Note);
                    continue;
                }

                // A null table adds nothing, and i has still been advanced by ParseTable.
                if (trimmed.StartsWith("|", StringComparison.Ordinal))
                {
                    var table = ParseTable(lines, ref i);
                    if (table != null)
                        Add(table, InstructionParagraphRole.Body);
                    continue;
                }

                // Parse calls ReadParagraph only for a line that none of the branches above
                // matched. Those branches test the same markers as IsStructuralLine, so at least
                // one line is read and the loop always advances.
                var text = ReadParagraph(lines, ref i);
                var plain = new Paragraph();
                AppendInlines(plain, text);
                Add(plain, InstructionParagraphRole.Body);
            }

            // Closes the function still open at the end of the text.
            FlushPending();
            // When two blocks resolve to the same key, the first one is kept; blocks whose
            // function did not resolve are left out of the lookup.
            var byKey = new Dictionary<FormulaFunctionKey, FunctionInstructionBlock>();
            foreach (var block in blocks)
            {
                if (block.Function is FormulaFunctionKey key && !byKey.ContainsKey(key))
                    byKey[key] = block;
            }

            return new InstructionDocument(document, paragraphs, blocks, byKey, anchorTargets);
        }

        /// <summary>
        /// Null, empty and already-claimed anchors are ignored, so the first heading with a given
        /// anchor owns it.
        /// </summary>
        private static void RegisterAnchor(
            IDictionary<string, InstructionParagraph> targets, string anchor, InstructionParagraph item)
        {
            if (string.IsNullOrEmpty(anchor) || targets.ContainsKey(anchor))
                return;

            targets.Add(anchor, item);
        }

        /// <summary>
        /// A line that opens a block of its own. A paragraph ends at one even without a blank
        /// separator.
        /// </summary>
        private static bool IsStructuralLine(string trimmed)
        {
            // "#" without a following space does not count, so a line like "#tag" continues a
            // paragraph.
            return trimmed.Length == 0
                || trimmed == "```"
                || trimmed.StartsWith("# ", StringComparison.Ordinal)
                || trimmed.StartsWith("## ", StringComparison.Ordinal)
                || trimmed.StartsWith("### ", StringComparison.Ordinal)
                || trimmed.StartsWith(">", StringComparison.Ordinal)
                || trimmed.StartsWith("|", StringComparison.Ordinal);
        }

        /// <summary>
        /// A blockquote stays one logical block across its leading "> " marker, so a note that
        /// does not fit on one line wraps instead of turning the rest into ordinary body text.
        /// </summary>
        private static string ReadNote(string[] lines, ref int i)
        {
            // Lines are trimmed on both sides, so indented '>' lines still count. A bare ">" line
            // adds nothing but does not end the note; "> a" and "> b" give "a b".
            var sb = new StringBuilder();
            while (i < lines.Length)
            {
                var trimmed = lines[i].Trim();
                if (!trimmed.StartsWith(">", StringComparison.Ordinal))
                    break;

                var text = trimmed.Substring(1).Trim();
                if (text.Length > 0)
                {
                    if (sb.Length > 0)
                        sb.Append(' ');
                    sb.Append(text);
                }

                i++;
            }

            return sb.ToString();
        }

        /// <summary>
        /// Joins trimmed lines with single spaces and stops at the first structural line without
        /// consuming it, leaving i on that line for the caller.
        /// </summary>
        private static string ReadParagraph(string[] lines, ref int i)
        {
            var sb = new StringBuilder();
            while (i < lines.Length)
            {
                var trimmed = lines[i].TrimEnd();
                if (IsStructuralLine(trimmed) && sb.Length > 0)
                    break;
                if (IsStructuralLine(trimmed))
                    break;

                if (sb.Length > 0)
                    sb.Append(' ');
                sb.Append(trimmed.Trim());
                i++;
            }

            return sb.ToString();
        }

        /// <summary>
        /// Reads ahead without touching the caller's index. It returns null when only blank lines
        /// remain or when the next non-blank line is structural, such as another heading, and the
        /// function then has no description.
        /// </summary>
        private static (string Text, int NextLine)? PeekParagraph(string[] lines, int start)
        {
            var i = start;
            while (i < lines.Length && lines[i].TrimEnd().Length == 0) i++;
            if (i >= lines.Length || IsStructuralLine(lines[i].TrimEnd()))
                return null;
            var text = ReadParagraph(lines, ref i);
            return (text, i);
        }

        /// <summary>
        /// Escaped characters stay literal, "**" toggles bold, "[text](#anchor)" becomes a
        /// hyperlink, unmatched links stay literal and backticks toggle code formatting.
        /// </summary>
        private static string AppendInlines(Paragraph target, string text)
        {
            // Collects the visible text without markup; this is the return value.
            var plain = new StringBuilder();
            var sb = new StringBuilder();
            var bold = false;
            var code = false;

            // Emits the pending text as one run in the current bold and code state; calling it
            // before every toggle keeps each run to a single style.
            void Flush()
            {
                if (sb.Length == 0)
                    return;
                var run = new Run(sb.ToString());
                if (bold)
                    run.FontWeight = FontWeights.Bold;
                if (code)
                {
                    run.FontFamily = MonoFont;
                    run.Tag = InstructionInlineRole.Code;
                }

                target.Inlines.Add(run);
                sb.Clear();
            }

            for (var i = 0; i < text.Length; i++)
            {
                var c = text[i];
                // A backslash makes the next character literal, even inside code; a backslash at
                // the very end falls through and is kept as is.
                if (c == '\\' && i + 1 < text.Length)
                {
                    sb.Append(text[i + 1]);
                    plain.Append(text[i + 1]);
                    i++;
                    continue;
                }

                // Only a doubled asterisk toggles bold; a single '*' stays literal.
                if (c == '*' && i + 1 < text.Length && text[i + 1] == '*')
                {
                    Flush();
                    bold = !bold;
                    i++;
                    continue;
                }

                // Links are not recognised inside code spans. The link run can be bold but is
                // never code-styled, and the Hyperlink's Tag holds the anchor without its '#'.
                // Setting i to the ')' index lets the loop's i++ step past it.
                if (c == '[' && !code && TryReadLink(text, i, out var linkText, out var anchor, out var end))
                {
                    Flush();
                    var run = new Run(linkText);
                    if (bold)
                        run.FontWeight = FontWeights.Bold;
                    target.Inlines.Add(new Hyperlink(run) { Tag = anchor });
                    plain.Append(linkText);
                    i = end;
                    continue;
                }

                // An unclosed backtick leaves the rest of the text code-styled.
                if (c == '`')
                {
                    Flush();
                    code = !code;
                    continue;
                }

                sb.Append(c);
                plain.Append(c);
            }

            Flush();
            // Example: "Use **Sum**(`x`)" adds runs "Use ", bold "Sum", "(", code "x" and ")", and
            // returns "Use Sum(x)".
            return plain.ToString();
        }

        /// <summary>A resolved same-document link only: "[text](#anchor)" with non-empty parts and no whitespace inside the target.</summary>
        private static bool TryReadLink(string text, int start, out string linkText, out string anchor, out int end)
        {
            linkText = null;
            anchor = null;
            end = -1;
            // Example: "[see](#calc)" at start 0 gives close 4 and bracket 11, so label "see",
            // anchor "calc" and end 11.
            var close = text.IndexOf(']', start + 1);
            // The close bracket must pair with "(#": a stray "[" earlier in the run is a literal
            // bracket (it can never be the opener) and the rest of the text must not be eaten.
            if (close < 0 || string.CompareOrdinal(text, close, "](#", 0, 3) != 0
                || text.IndexOf('[', start + 1, close - start - 1) >= 0)
                return false;

            // The search starts after "(#", so the first ')' that follows ends the target.
            var bracket = text.IndexOf(')', close + 3);
            if (bracket < 0)
                return false;

            var label = text.Substring(start + 1, close - start - 1);
            var target = text.Substring(close + 3, bracket - close - 3);
            // An empty label, an empty target or whitespace in the target leaves the whole text
            // literal.
            if (label.Length == 0 || target.Length == 0 || target.Any(char.IsWhiteSpace))
                return false;

            linkText = label;
            anchor = target;
            end = bracket;
            return true;
        }

        /// <summary>Splits a "# " heading into the visible text and an optional "{#anchor}" target.</summary>
        private static (string Text, string Anchor) ParseSectionHeading(string text)
        {
            var match = HeadingAttrsRegex.Match(text);
            if (!match.Success)
                return (text, null);

            // Splits the attributes on whitespace; the first '#' token gives the anchor and any
            // other tokens are ignored. "Intro {#intro .x}" gives ("Intro", "intro"), and a lone
            // "#" gives an empty anchor that RegisterAnchor then skips.
            var tokens = match.Groups["attrs"].Value.Split(Array.Empty<char>(), StringSplitOptions.RemoveEmptyEntries);
            var anchor = tokens.FirstOrDefault(token => token.StartsWith("#", StringComparison.Ordinal))?.Substring(1);
            return (match.Groups["text"].Value.Trim(), anchor);
        }

        /// <summary>
        /// Function heading: function name as anchor, "{.writeback}" for write-back functions,
        /// optionally with the write-back type as a quoted value — e.g.
        /// "### SetPipeParam {.writeback "Параметры труб"}". <c>label</c> is that value, or
        /// <c>null</c> when absent.
        /// </summary>
        private static (string Signature, string Name, bool IsWriteBack, string Label) ParseFunctionHeading(string text)
        {
            // Without a trailing attribute block, the whole text is the signature and the function
            // is neither keyed nor write-back.
            var match = HeadingAttrsRegex.Match(text);
            if (!match.Success)
                return (text, null, false, null);

            var signature = match.Groups["text"].Value.Trim();
            string key = null;
            string label = null;
            var isWriteBack = false;
            var attrs = match.Groups["attrs"].Value;
            // Only the first quoted value is taken, and it is cut out before tokenising, so spaces
            // inside it do not split it into tokens.
            var labelMatch = System.Text.RegularExpressions.Regex.Match(attrs, "\"(?<v>[^\"]*)\"");
            if (labelMatch.Success)
            {
                label = labelMatch.Groups["v"].Value;
                attrs = attrs.Remove(labelMatch.Index, labelMatch.Length);
            }

            // If there are several '#' tokens, the last one wins; tokens other than '#...' and
            // ".writeback" are ignored.
            foreach (var token in attrs.Split(Array.Empty<char>(), StringSplitOptions.RemoveEmptyEntries))
            {
                if (token.StartsWith("#", StringComparison.Ordinal))
                    key = token.Substring(1);
                else if (token == ".writeback")
                    isWriteBack = true;
            }

            return (signature, key, isWriteBack, label);
        }

        /// <summary>
        /// Uses the explicit key, or the signature's name when the key is absent. Matches the
        /// enum function names first, then (for Expression functions only) the display-name map.
        /// Unknown names give <c>null</c>.
        /// </summary>
        private static FormulaFunctionKey? ResolveFunction(string key, string signature, bool isWriteBack)
        {
            // Without an explicit key, the name is the signature text before '(': "Round(x, n)"
            // gives "Round", and a signature with no '(' is used whole.
            var name = key;
            if (string.IsNullOrWhiteSpace(name))
            {
                if (string.IsNullOrWhiteSpace(signature))
                    return null;
                var open = signature.IndexOf('(');
                name = (open >= 0 ? signature.Substring(0, open) : signature).Trim();
            }

            if (string.IsNullOrEmpty(name))
                return null;

            // Write-back names are matched only against WriteBackFunction names; no display-name
            // lookup is done for them.
            if (isWriteBack)
            {
                foreach (WriteBackFunction function in Enum.GetValues(typeof(WriteBackFunction)))
                {
                    if (string.Equals(function.ToString(), name, StringComparison.OrdinalIgnoreCase))
                        return FormulaFunctionKey.FromWriteBack(function);
                }

                return null;
            }

            // Enum names are compared case-insensitively before the display names from
            // Interop.FunctionNameMapEntries.
            foreach (ExpressionFunction function in Enum.GetValues(typeof(ExpressionFunction)))
            {
                if (string.Equals(function.ToString(), name, StringComparison.OrdinalIgnoreCase))
                    return FormulaFunctionKey.FromExpression(function);
            }

            foreach (var entry in Interop.FunctionNameMapEntries)
            {
                if (!string.IsNullOrEmpty(entry.Name)
                    && string.Equals(entry.Name, name, StringComparison.OrdinalIgnoreCase))
                    return FormulaFunctionKey.FromExpression(entry.Function);
            }

            return null;
        }

        private static Table ParseTable(string[] lines, ref int i)
        {
            // Each row is a list of cells and each cell a list of lines, since continuation rows
            // add lines to existing cells.
            var rows = new List<List<List<string>>>();
            while (i < lines.Length)
            {
                var raw = lines[i].TrimEnd();
                if (!raw.StartsWith("|", StringComparison.Ordinal))
                    break;

                // "|+" is the documented marker for a wrapped continuation row: its cells keep
                // filling the last logical row's columns, so a long value wraps in place instead
                // of spilling into a separate row that only repeats the header cells.
                var isContinuation = raw.StartsWith("|+", StringComparison.Ordinal);
                // Removes the leading "|" or "|+" so that SplitTableRow sees only the cell
                // contents.
                var cells = SplitTableRow(isContinuation ? raw.Substring(2) : raw.Substring(1));
                i++;
                // A separator row is skipped only right after the first row; the same pattern
                // later in the table stays as data.
                if (!isContinuation && rows.Count == 1
                    && cells.All(c => TableSeparatorRegex.IsMatch(c)))
                    continue;

                // Non-blank continuation cells go to the same column of the previous row, and
                // cells beyond that row's width are dropped. A "|+" line with no row before it is
                // taken as an ordinary row.
                if (isContinuation && rows.Count > 0)
                {
                    var previous = rows[rows.Count - 1];
                    for (var c = 0; c < cells.Count && c < previous.Count; c++)
                    {
                        if (!string.IsNullOrWhiteSpace(cells[c]))
                            previous[c].Add(cells[c].Trim());
                    }

                    continue;
                }

                rows.Add(cells.Select(c => new List<string> { c.Trim() }).ToList());
            }

            if (rows.Count == 0)
                return null;

            // The widest row sets the column count; shorter rows are padded with empty cells
            // below.
            var columnCount = rows.Max(r => r.Count);
            var table = new Table { CellSpacing = 0d };
            for (var c = 0; c < columnCount; c++)
                table.Columns.Add(new TableColumn { Width = new GridLength(EstimateColumnWidth(rows, c)) });

            var group = new TableRowGroup();
            table.RowGroups.Add(group);
            foreach (var row in rows)
            {
                var tableRow = new TableRow();
                for (var c = 0; c < columnCount; c++)
                {
                    var cell = new TableCell
                    {
                        BorderThickness = new Thickness(1d),
                        BorderBrush = Brushes.Gray
                    };
                    if (c < row.Count)
                    {
                        // Each line of a cell becomes its own zero-margin paragraph, so wrapped
                        // continuation text appears as separate lines in one cell.
                        foreach (var lineText in row[c])
                        {
                            var paragraph = new Paragraph { Margin = new Thickness(0d) };
                            AppendInlines(paragraph, lineText);
                            cell.Blocks.Add(paragraph);
                        }
                    }

                    // Padding cells and cells with no lines still get one empty paragraph.
                    if (cell.Blocks.Count == 0)
                        cell.Blocks.Add(new Paragraph { Margin = new Thickness(0d) });

                    tableRow.Cells.Add(cell);
                }

                group.Rows.Add(tableRow);
            }

            return table;
        }

        /// <summary>
        /// Splits on unescaped '|'. An escaped character keeps its backslash, so "x \| y" stays one
        /// cell and AppendInlines later shows it as "x | y".
        /// </summary>
        private static List<string> SplitTableRow(string inner)
        {
            var cells = new List<string>();
            var sb = new StringBuilder();
            for (var i = 0; i < inner.Length; i++)
            {
                var c = inner[i];
                if (c == '\\' && i + 1 < inner.Length)
                {
                    sb.Append(c).Append(inner[i + 1]);
                    i++;
                    continue;
                }

                if (c == '|')
                {
                    cells.Add(sb.ToString());
                    sb.Clear();
                    continue;
                }

                sb.Append(c);
            }

            // The segment after the last '|' is added only when it is non-blank, so a closing pipe
            // makes no extra cell: " a | b |" gives " a " and " b ".
            if (sb.ToString().Trim().Length > 0)
                cells.Add(sb.ToString());

            return cells;
        }

        /// <summary>
        /// Estimates a width from the longest line in the column, not from measured text.
        /// </summary>
        private static double EstimateColumnWidth(List<List<List<string>>> rows, int columnIndex)
        {
            double longest = 0;
            foreach (var row in rows)
            {
                if (columnIndex >= row.Count)
                    continue;
                foreach (var text in row[columnIndex])
                {
                    double length = 0;
                    foreach (var ch in text)
                        length += ch >= 0x2E80 ? 13d : 6.5d;
                    if (length > longest) longest = length;
                }
            }

            // Adds 20 of padding and clamps the result to 40..420: "Diameter" gives 72, a
            // 100-character line gives 420 and an empty column gives 40.
            return Math.Max(40d, Math.Min(420d, longest + 20d));
        }

        /// <summary>
        /// Mutable holder for the function being collected until FlushPending turns it into a
        /// block; Body is filled by Add.
        /// </summary>
        private sealed class PendingFunction
        {
            public InstructionParagraph Header { get; set; }

            public string Signature { get; set; }

            public string TypeName { get; set; }

            public string Description { get; set; }

            public FormulaFunctionKey? Function { get; set; }

            public List<InstructionParagraph> Body { get; } = new List<InstructionParagraph>();
        }
    }
}

/*
 * Shows a hover tooltip for formula functions in an AvalonEdit editor. FunctionTooltipProvider
 * turns a text offset into a function key when a run of letters there is directly followed by "(",
 * using two name tables it builds once. FunctionTooltipBehavior listens to the text view's mouse
 * events and restarts a timer on each move. When the timer fires, it resolves the pointer to an
 * offset through the provider and opens one ToolTip. The content comes from the instruction
 * document's block for that function, or else from enum display names and localized descriptions.
 * _toolTip and _currentFunction are always set together and cleared together, and scrolling or
 * rebuilt visual lines close the tooltip.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Document;
using Expression.Core.Enums;
using belviRex.Enums;
using belviRex.Services;

namespace belviRex.View.Controls
{
    /// <summary>
    /// Resolves the function call at an offset, for the editor tooltip.
    /// </summary>
    internal sealed class FunctionTooltipProvider
    {
        /// <summary>
        /// Keys are upper-cased names, and the comparer also ignores case, so a lookup matches
        /// however the formula spells the name. It is filled from the ExpressionFunction member
        /// names first and then from the Interop aliases.
        /// </summary>
        private readonly Dictionary<string, FormulaFunctionKey> _nameToFunction;
        /// <summary>
        /// Write-back names, looked up only when the name is the first token on its line (see
        /// StartsExpressionLine).
        /// </summary>
        private readonly Dictionary<string, FormulaFunctionKey> _nameToWriteBackFunction;

        /// <summary>
        /// Both maps are built once here and reused for every later lookup.
        /// </summary>
        public FunctionTooltipProvider()
        {
            _nameToFunction = BuildNameMap();
            _nameToWriteBackFunction = BuildWriteBackNameMap();
        }

        /// <summary>
        /// Returns the function whose name covers the offset, or whose opening parenthesis is at
        /// the offset, or null when the text there is not a name directly followed by "(" or the
        /// name is in neither map.
        /// </summary>
        public FormulaFunctionKey? ResolveFunctionAt(TextDocument document, int offset)
        {
            // An offset equal to TextLength is accepted: it is the position after the last
            // character.
            if (!(document is not null && offset >= 0) || offset > document.TextLength)
                return null;

            var text = document.Text;

            if (text.Length == 0)
                return null;

            // Off a letter, the only accepted spot is the call's "(", or the end of text right
            // after it; the offset then moves onto the last letter of the name. Example: in "SUM("
            // at offset 3, parenOffset is 3, text[2] is 'M', so offset becomes 2.
            if (offset >= text.Length || !IsIdentifierChar(text[offset]))
            {
                var parenOffset = offset == text.Length ? offset - 1 : offset;
                var isAtOpenParen = parenOffset > 0
                    && text[parenOffset] == '('
                    && IsIdentifierChar(text[parenOffset - 1]);

                if (isAtOpenParen)
                    offset = parenOffset - 1;
                else
                    return null;
            }

            // Widens to the whole run of letters around the offset. Digits end a name, so in
            // "ab1(x)" hovering on 'a' stops end at '1', and the "(" check below returns null.
            var start = offset;
            while (start > 0 && IsIdentifierChar(text[start - 1]))
                start--;

            var end = offset;
            while (end < text.Length && IsIdentifierChar(text[end]))
                end++;

            if (end <= start)
                return null;

            // Only a name immediately followed by "(" counts as a call, so a bare word or a space
            // before the parenthesis resolves to nothing.
            if (end >= text.Length || text[end] != '(')
                return null;

            var key = text.Substring(start, end - start).ToUpperInvariant();

            // At the start of a line, a write-back name wins over an expression function with the
            // same name; anywhere else only the expression map is consulted.
            if (StartsExpressionLine(text, start) && _nameToWriteBackFunction.TryGetValue(key, out var writeBack))
                return writeBack;

            return _nameToFunction.TryGetValue(key, out var function) ? function : null;
        }

        /// <summary>
        /// True when only whitespace lies between start and the previous line break or the start of
        /// the text, e.g. "  NAME(" at the top of the document. Any other character earlier on the
        /// line gives false.
        /// </summary>
        private static bool StartsExpressionLine(string text, int start)
        {
            for (var i = start - 1; i >= 0; i--)
            {
                var c = text[i];

                if (c == '\n' || c == '\r')
                    return true;

                if (!char.IsWhiteSpace(c))
                    return false;
            }

            return true;
        }

        private static Dictionary<string, FormulaFunctionKey> BuildNameMap()
        {
            var map = new Dictionary<string, FormulaFunctionKey>(StringComparer.OrdinalIgnoreCase);

            // Later assignments replace earlier ones, so an alias that equals an enum name
            // (ignoring case) overwrites that entry.
            foreach (ExpressionFunction value in Enum.GetValues(typeof(ExpressionFunction)))
                map[value.ToString().ToUpperInvariant()] = FormulaFunctionKey.FromExpression(value);

            foreach (var alias in Interop.FunctionNameMapEntries)
            {
                // Blank alias names are skipped, so no empty key can enter the map.
                if (!string.IsNullOrWhiteSpace(alias.Name))
                    map[alias.Name.ToUpperInvariant()] = FormulaFunctionKey.FromExpression(alias.Function);
            }

            return map;
        }

        private static Dictionary<string, FormulaFunctionKey> BuildWriteBackNameMap()
        {
            var map = new Dictionary<string, FormulaFunctionKey>(StringComparer.OrdinalIgnoreCase);

            foreach (WriteBackFunction value in Enum.GetValues(typeof(WriteBackFunction)))
                map[value.ToString().ToUpperInvariant()] = FormulaFunctionKey.FromWriteBack(value);

            return map;
        }

        /// <summary>
        /// Letters only, so digits and underscores end a name.
        /// </summary>
        private static bool IsIdentifierChar(char c) => char.IsLetter(c);
    }

    /// <summary>
    /// Shows the function tooltip on hover, including in read-only editors.
    /// Uses the window color scheme
    /// (<c>WindowBackgroundColorBrush</c>, <c>CardBackground</c>, <c>BlackBrush</c>, <c>BoxesBorderBrush</c>).
    /// </summary>
    internal sealed class FunctionTooltipBehavior
    {
        /// <summary>
        /// WPF falls back along the comma-separated list when a font isn't installed.
        /// </summary>
        private static readonly FontFamily MonoFont = new("Consolas, Cascadia Mono, Courier New");

        private readonly TextEditor _editor;
        private readonly FunctionTooltipProvider _provider;
        /// <summary>
        /// Selects the tooltip background in ShowToolTip: WindowBackgroundColorBrush when true,
        /// CardBackground otherwise.
        /// </summary>
        private readonly bool _isDarkTheme;
        /// <summary>
        /// Debounce: every mouse move restarts it, so a tick comes only after the pointer rests for
        /// the hover delay.
        /// </summary>
        private readonly DispatcherTimer _hoverTimer;
        private readonly TimeSpan _showDuration;
        private readonly Brush _textBrush;
        private readonly Brush _cardBackground;
        private readonly Brush _exampleBackground;
        private readonly Brush _borderBrush;

        /// <summary>
        /// Editor-relative position from the last mouse move; the timer tick resolves this point,
        /// not the current one.
        /// </summary>
        private Point _lastMousePosition;
        /// <summary>
        /// Function shown by the open tooltip; CloseToolTip clears it together with _toolTip.
        /// </summary>
        private FormulaFunctionKey? _currentFunction;
        private ToolTip? _toolTip;

        /// <summary>
        /// Defaults are a 500 ms hover delay and a 20 s show duration. The brushes are looked up
        /// through the editor, so BlackBrush, CardBackground and BoxesBorderBrush must be reachable
        /// from it, or FindResource throws.
        /// </summary>
        public FunctionTooltipBehavior(
            TextEditor editor,
            FunctionTooltipProvider provider,
            bool isDarkTheme,
            TimeSpan? hoverDelay = null,
            TimeSpan? showDuration = null)
        {
            _editor = editor;
            _provider = provider;
            _isDarkTheme = isDarkTheme;
            _showDuration = showDuration ?? TimeSpan.FromSeconds(20);
            _textBrush = (Brush)_editor.FindResource("BlackBrush");
            _cardBackground = (Brush)_editor.FindResource("CardBackground");
            _borderBrush = (Brush)_editor.FindResource("BoxesBorderBrush");

            // Semi-transparent text token for the "examples" block - on any background.
            _exampleBackground = BuildExampleBackground(_textBrush);

            _hoverTimer = new DispatcherTimer
            {
                Interval = hoverDelay ?? TimeSpan.FromMilliseconds(500)
            };
            _hoverTimer.Tick += OnHoverTimerTick;

            // Rebuilt visual lines or scrolling move the text under a tooltip that stays put, so
            // both close it.
            var textView = _editor.TextArea.TextView;
            textView.MouseMove += OnMouseMove;
            textView.MouseLeave += OnMouseLeave;
            textView.VisualLinesChanged += (_, _) => CloseToolTip();
            textView.ScrollOffsetChanged += (_, _) => CloseToolTip();
        }

        /// <summary>
        /// Closes the tooltip as soon as the pointer leaves the function it describes, instead of
        /// waiting for the timer. Stop followed by Start restarts the countdown from zero.
        /// </summary>
        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            _lastMousePosition = e.GetPosition(_editor);

            if (_currentFunction is not null)
            {
                var resolved = ResolveAt(_lastMousePosition);
                if (resolved != _currentFunction)
                    CloseToolTip();
            }

            _hoverTimer.Stop();
            _hoverTimer.Start();
        }

        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            _hoverTimer.Stop();
            CloseToolTip();
        }

        private void OnHoverTimerTick(object? sender, EventArgs e)
        {
            // One tick per rest: the next mouse move starts the timer again.
            _hoverTimer.Stop();

            var resolved = ResolveAt(_lastMousePosition);
            if (resolved is null)
            {
                CloseToolTip();
                return;
            }

            // If the same function is already shown, the tooltip is kept; rebuilding would redo
            // its content and jump it to the pointer.
            if (_currentFunction == resolved && _toolTip is { IsOpen: true })
                return;

            ShowToolTip(resolved.Value);
        }

        private FormulaFunctionKey? ResolveAt(Point pointRelativeToEditor)
        {
            // Null when the point is not over a text position, which yields no function.
            var position = _editor.GetPositionFromPoint(pointRelativeToEditor);
            if (position is null)
                return null;

            var offset = _editor.Document.GetOffset(position.Value.Location);
            return _provider.ResolveFunctionAt(_editor.Document, offset);
        }

        /// <summary>
        /// Opens the tooltip directly through IsOpen, with StaysOpen set, so it stays up until
        /// CloseToolTip runs. _currentFunction is set last, after the tooltip is open.
        /// </summary>
        private void ShowToolTip(FormulaFunctionKey function)
        {
            // Keeps at most one tooltip: the previous one is closed and dropped first.
            CloseToolTip();

            _toolTip = new ToolTip
            {
                PlacementTarget = _editor,
                Placement = PlacementMode.Mouse,
                Content = BuildContent(function),
                Background = _isDarkTheme
                    ? (Brush)_editor.FindResource("WindowBackgroundColorBrush")
                    : _cardBackground,
                Foreground = _textBrush,
                BorderBrush = _borderBrush,
                BorderThickness = new Thickness(1),
                Padding = new Thickness(10, 8, 10, 8),
                StaysOpen = true,
                MaxWidth = double.PositiveInfinity,
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                HorizontalAlignment = HorizontalAlignment.Left
            };

            ToolTipService.SetShowDuration(_toolTip, (int)_showDuration.TotalMilliseconds);

            _toolTip.IsOpen = true;
            _currentFunction = function;
        }

        /// <summary>
        /// Closes and releases the tooltip if one exists, and always clears _currentFunction. An
        /// immediate second call does nothing more.
        /// </summary>
        private void CloseToolTip()
        {
            if (_toolTip is not null)
            {
                _toolTip.IsOpen = false;
                _toolTip = null;
            }

            _currentFunction = null;
        }

        private object BuildContent(FormulaFunctionKey function)
        {
            // The instruction document is fetched each time a tooltip is built. With no block for
            // this function, the content falls back to BuildFromLocalization.
            var document = FormulaInstructionService.Instance.LoadDocument();
            var block = document.TryGetBlock(function);

            return block is not null
                ? BuildFromInstructionBlock(block)
                : BuildFromLocalization(function);
        }

        // ----- Content built from the instruction block -----

        private object BuildFromInstructionBlock(FunctionInstructionBlock block)
        {
            // Stacks the signature in monospace, then the optional type name and header
            // description, then the body entries. Each text element is capped at 520 units wide.
            var panel = new StackPanel();

            // With a blank signature, an expression function falls back to its display name; a
            // write-back function, or a block without a function, gets an empty line.
            var signatureText = string.IsNullOrWhiteSpace(block.Signature)
                ? (block.Function is not null && !block.Function.Value.IsWriteBack
                    ? EnumUtils.GetDisplayName(block.Function.Value.Expression!.Value)
                    : string.Empty)
                : block.Signature;

            panel.Children.Add(new TextBlock
            {
                Text = signatureText,
                FontFamily = MonoFont,
                FontWeight = FontWeights.SemiBold,
                FontSize = 13,
                MaxWidth = 520,
                HorizontalAlignment = HorizontalAlignment.Left
            });

            if (!string.IsNullOrWhiteSpace(block.TypeName))
            {
                panel.Children.Add(new TextBlock
                {
                    Text = block.TypeName,
                    FontSize = 11,
                    Opacity = 0.7,
                    Margin = new Thickness(0, 2, 0, 0),
                    MaxWidth = 520,
                    HorizontalAlignment = HorizontalAlignment.Left
                });
            }

            if (!string.IsNullOrWhiteSpace(block.HeaderDescription))
            {
                panel.Children.Add(new TextBlock
                {
                    Text = block.HeaderDescription,
                    TextWrapping = TextWrapping.Wrap,
                    Margin = new Thickness(0, 6, 0, 0),
                    MaxWidth = 520,
                    HorizontalAlignment = HorizontalAlignment.Left
                });
            }

            // Body entries keep their order. Paragraph text is trimmed and blank paragraphs are
            // skipped; Example paragraphs get monospace text on the tinted border.
            foreach (var entry in block.Body)
            {
                if (entry.IsTable)
                {
                    panel.Children.Add(BuildTablePresenter(entry.Table!));
                    continue;
                }

                var text = GetParagraphText(entry.Paragraph!);
                if (string.IsNullOrWhiteSpace(text))
                    continue;

                if (entry.Role == InstructionParagraphRole.Example)
                {
                    panel.Children.Add(new Border
                    {
                        Background = _exampleBackground,
                        Padding = new Thickness(8, 4, 8, 4),
                        Margin = new Thickness(0, 6, 0, 0),
                        MaxWidth = 520,
                        Child = new TextBlock
                        {
                            Text = text,
                            FontFamily = MonoFont,
                            FontSize = 12,
                            TextWrapping = TextWrapping.Wrap,
                            HorizontalAlignment = HorizontalAlignment.Left
                        }
                    });
                }
                else
                {
                    panel.Children.Add(new TextBlock
                    {
                        Text = text,
                        TextWrapping = TextWrapping.Wrap,
                        Margin = new Thickness(0, 6, 0, 0),
                        MaxWidth = 520,
                        HorizontalAlignment = HorizontalAlignment.Left
                    });
                }
            }

            return panel;
        }

        private FrameworkElement BuildTablePresenter(Table sourceTable)
        {
            // Re-nest a copy of the table inside a temporary FlowDocument, restyled for the tooltip
            // and with the cell grid kept, and let the RichTextBox render it.
            var clone = CloneBlock(sourceTable);

            // A null clone also lands here, so an empty or non-table copy shows as an empty
            // TextBlock.
            if (clone is not Table table)
                return new TextBlock();

            NormalizeTableForTooltip(table);

            var flow = new FlowDocument(table)
            {
                FontFamily = new FontFamily("Segoe UI"),
                FontSize = 12,
                PagePadding = new Thickness(0),
                Foreground = _textBrush
            };

            // With both scrollbars disabled, this fixed width is the space the table lays out in.
            var width = CalculateTableWidth(table);

            // Read-only, unfocusable and with the document disabled, the box only displays the
            // table.
            var richTextBox = new RichTextBox
            {
                Document = flow,
                IsReadOnly = true,
                IsDocumentEnabled = false,
                BorderThickness = new Thickness(0),
                Background = Brushes.Transparent,
                Padding = new Thickness(0),
                Margin = new Thickness(0, 6, 0, 0),
                Focusable = false,
                IsTabStop = false,
                Width = width,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
                VerticalScrollBarVisibility = ScrollBarVisibility.Disabled
            };

            return richTextBox;
        }

        /// <summary>
        /// Absolute columns add their own width and all others add 120, plus 16 for the total.
        /// Example: one 100-unit column and one star column give 100 + 120 + 16 = 236. A table
        /// without columns gets 400.
        /// </summary>
        private static double CalculateTableWidth(Table table)
        {
            var width = 0d;

            foreach (var column in table.Columns)
            {
                if (column.Width.IsAbsolute)
                    width += column.Width.Value;
                else
                    width += 120;
            }

            return width > 0 ? width + 16 : 400;
        }

        /// <summary>
        /// Copies a block by saving its content as RTF and loading it into a new FlowDocument. A
        /// WPF Block belongs to one document at a time, so the source table can't be placed in the
        /// tooltip's document. The copy is removed from the holder so it can be handed on.
        /// </summary>
        private static Block CloneBlock(Block source)
        {
            using var ms = new MemoryStream();

            var sourceRange = new TextRange(source.ContentStart, source.ContentEnd);
            sourceRange.Save(ms, DataFormats.Rtf);

            // Rewinds the stream, since Load reads from the current position, which is at the end
            // after Save.
            ms.Position = 0;

            var holder = new FlowDocument();
            var holderRange = new TextRange(holder.ContentStart, holder.ContentEnd);
            holderRange.Load(ms, DataFormats.Rtf);

            var clone = holder.Blocks.FirstBlock;
            if (clone is not null)
                holder.Blocks.Remove(clone);

            return clone!;
        }

        /// <summary>
        /// Drops the table's outer border and spacing and redraws a single-line grid. Each cell
        /// draws its right and bottom edges; only first-column cells add a left edge, and only the
        /// first row of each row group adds a top edge.
        /// </summary>
        private void NormalizeTableForTooltip(Table table)
        {
            table.BorderThickness = new Thickness(0);
            table.CellSpacing = 0;

            foreach (var rowGroup in table.RowGroups)
            {
                for (var r = 0; r < rowGroup.Rows.Count; r++)
                {
                    var row = rowGroup.Rows[r];
                    for (var c = 0; c < row.Cells.Count; c++)
                    {
                        var cell = row.Cells[c];
                        cell.BorderBrush = _borderBrush;
                        // Example: cell (row 0, col 0) gets (1,1,1,1), while (row 2, col 1) gets
                        // (0,0,1,1), so no two cells draw the same edge twice.
                        cell.BorderThickness = new Thickness(
                            c == 0 ? 1 : 0,
                            r == 0 ? 1 : 0,
                            1,
                            1);
                        cell.Padding = new Thickness(6, 2, 6, 2);
                    }
                }
            }
        }

        // ----- Fallback: no instructions at all -----

        private static object BuildFromLocalization(FormulaFunctionKey function)
        {
            // A write-back function shows its upper-cased enum name plus "(...)" and a description
            // looked up under "d-wb-" plus the lower-cased name; a member named Foo gives
            // "FOO(...)" and key "d-wb-foo". Expression functions use the EnumUtils display name
            // and description. A blank description adds no line.
            if (function.IsWriteBack)
            {
                var name = function.WriteBack!.Value.ToString();

                var panel = new StackPanel { MaxWidth = 480 };
                panel.Children.Add(new TextBlock
                {
                    Text = name.ToUpperInvariant() + "(...)",
                    FontFamily = MonoFont,
                    FontWeight = FontWeights.SemiBold,
                    FontSize = 13
                });

                var description = ModPlusAPI.Language.GetItem($"d-wb-{name.ToLowerInvariant()}");
                if (!string.IsNullOrWhiteSpace(description))
                {
                    panel.Children.Add(new TextBlock
                    {
                        Text = description,
                        TextWrapping = TextWrapping.Wrap,
                        Margin = new Thickness(0, 4, 0, 0)
                    });
                }

                return panel;
            }
            else
            {
                var expr = function.Expression!.Value;

                var panel = new StackPanel { MaxWidth = 480 };
                panel.Children.Add(new TextBlock
                {
                    Text = EnumUtils.GetDisplayName(expr),
                    FontFamily = MonoFont,
                    FontWeight = FontWeights.SemiBold,
                    FontSize = 13
                });

                var description = EnumUtils.GetDescription(expr);
                if (!string.IsNullOrWhiteSpace(description))
                {
                    panel.Children.Add(new TextBlock
                    {
                        Text = description,
                        TextWrapping = TextWrapping.Wrap,
                        Margin = new Thickness(0, 4, 0, 0)
                    });
                }

                return panel;
            }
        }

        /// <summary>
        /// Plain text of the paragraph, trimmed, so a whitespace-only paragraph becomes empty and
        /// is skipped by the caller.
        /// </summary>
        private static string GetParagraphText(Paragraph p) =>
            new TextRange(p.ContentStart, p.ContentEnd).Text.Trim();

        /// <summary>
        /// Tints with the text colour at alpha 20 of 255 (about 8%), so the block stands out on
        /// both light and dark backgrounds; black text gives ARGB(20,0,0,0). The brush is frozen,
        /// so it cannot be changed afterwards. A text brush that is not a solid colour gives no
        /// tint.
        /// </summary>
        private static Brush BuildExampleBackground(Brush textBrush)
        {
            if (textBrush is SolidColorBrush solid)
            {
                var color = solid.Color;
                var overlay = new SolidColorBrush(Color.FromArgb(20, color.R, color.G, color.B));
                overlay.Freeze();
                return overlay;
            }

            return Brushes.Transparent;
        }
    }
}
